/*
 * Signs a user in through an OAuth 2.0 authorization-code exchange with an IOP server whose
 * endpoint templates, app ID and secret come from a UUIDConfig_Set. UsOAuth20_GetUserInfo
 * exchanges the code for a token with UsOAuth20_One_AccessToken, fetches the user with
 * UsOAuth20_One_GetUserDeviceInfo and reshapes the result. UsOAuth20_CheckUserRoleID then hands
 * that user to the inherited KIOP_SSO_UserAuto_Login. Several methods read and overwrite the
 * inherited apiResult member instead of a local result, so calls on one instance share that object
 * and must not overlap. Errors travel as a nonzero APIResult.result with a message carrying the
 * request URL.
 */
using System;
using System.Net.NetworkInformation;
using Us.Core.Entity;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Resources;
using Us.Core.FrameWork.UsOBasic;
using Us.Core.FrameWork.UsTools;
using Us.Standard.UsTools;

namespace Us.Standard.Ext.uuid;

public class KIOPOAuth20_Service : UUIDBaseService
{
        /// <summary>
        /// OAuth20 获取用户信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public APIResult UsOAuth20_GetUserInfo(UUIDConfig_Set entity, string code)
        {

            apiResult.result = 0;
            // The redirect URI sent with the code is entity.otherstr, not a URL from the current
            // request; after this assignment apiResult is the object UsOAuth20_One_AccessToken
            // created.
            apiResult = UsOAuth20_One_AccessToken(entity, entity.otherstr, code);
            if (apiResult.result != 0)
            {
                return apiResult;
            }
            else
            {
                OAuth20_AccessTokenResponse atr = (OAuth20_AccessTokenResponse)apiResult.data;
                // UsOAuth20_One_GetUserDeviceInfo writes into apiResult, which is still the
                // token-step object, so on failure its data still holds the token response.
                apiResult = UsOAuth20_One_GetUserDeviceInfo(entity, atr.access_token);
                if (apiResult.result != 0)
                {
                    return apiResult;
                }
                else
                {
                    OAuth20_Basic_UserInfo uin = (OAuth20_Basic_UserInfo)apiResult.data;

                    // Copies the fields into a new object, keeps the original in addinfo and takes
                    // ssouserid from loginid. usersex becomes "0" only for "boy" and "1" for any
                    // other value, including null; GetUserDeviceInfo never sets usersex, so it is
                    // whatever a new OAuth20_Basic_UserInfo holds.
                    OAuth20_Basic_UserInfo uok = new OAuth20_Basic_UserInfo()
                    {
                        loginid = uin.loginid,
                        ssouserid = uin.loginid,
                        username = uin.username,
                        usertel = uin.usertel,
                        useremail = uin.useremail,
                        userpic = uin.userpic,
                        usersex = uin.usersex == "boy" ? "0" : "1",
                        roleid = uin.roleid,
                        addinfo=uin
                    };

                    apiResult.data = uok;
                    return apiResult;
                }

            }

        }


        /// <summary>
        /// 远程登录涉及到的
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sLocalURL"></param>
        /// <returns></returns>
        public string UsOAuth20_RedirectURL(UUIDConfig_Set entity, string sLocalURL)
        {
            string _URL = "";
            // url_basic plus url_login is used as a composite format string: {0} receives appid,
            // {1} the encoded local URL and {2} statecode.
            string ssourl = entity.url_basic + entity.url_login;

            // Runs before encoding so that the changed URL, not the original, is what gets encoded
            // and embedded.
            sLocalURL = UsOAuth20_URL_Change(entity, sLocalURL);

            //用标准化的URL转换 否则出错
            sLocalURL = UsURLTools.UsURLEncode(sLocalURL);

            _URL = string.Format(ssourl, entity.appid, sLocalURL, entity.statecode);

            // The encoded local URL is passed through as the last argument, and whatever
            // UsSendMsgAgentCheck returns replaces the built URL.
            _URL = UsHTTPAgentTools.UsSendMsgAgentCheck(entity, _URL, UsHTTPMethod.Bank, sLocalURL);

            return _URL;
        }

        /// <summary>
        /// 远程登录涉及到的
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sLocalURL"></param>
        /// <returns></returns>
        public APIResult UsOAuth20_ScanConfig(UUIDConfig_Set entity, string sLocalURL)
        {
            sLocalURL = UsOAuth20_URL_Change(entity, sLocalURL);
            // UsOAuth20_One_JSAPI returns null, so callers of UsOAuth20_ScanConfig receive null
            // rather than an APIResult.
            return UsOAuth20_One_JSAPI(entity, sLocalURL);
        }

        /// <summary>
        /// 验证用户类型ID
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="userinfo"></param>
        /// <returns></returns>
        public APIResult UsOAuth20_CheckUserRoleID(UUIDConfig_Set entity, ref OAuth20_Basic_UserInfo userinfo,ref string _GoURL)
        {
            //读取科大的用户编号
            //用户类型沿用 IOP 返回的 roleid
            KIOP_CheckUserRoleID(ref userinfo, entity);

            // _GoURL is passed by ref, so the login step can set where the caller redirects next;
            // UsOAuth20_Type tags the binding as WiseIOP.
            apiResult = KIOP_SSO_UserAuto_Login(userinfo, ref _GoURL, UsOAuth20_Type());
            if (apiResult.result == 0)
            {
                apiResult.result = 0;
            }
            else
            {
                // Any nonzero login result collapses to -1 and its message is replaced, so the
                // specific failure code from the login step is not returned.
                apiResult.result = -1;
                apiResult.msg = userinfo.username + "您的身份已经识别，但是没有登录成功，请联系管理员;";
                apiResult.data = null;
            }
            return apiResult;
        }



        #region 第一段code 换取获得 AccessToken
        /// <summary>
        /// 获取访问码AppKey 主要用于交换AccessToken
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public APIResult UsOAuth20_AccessToken(UUIDConfig_Set entity)
        {
            APIResult re = new APIResult();
            re.result = 0;

            string appid = entity.appid;

            // Tokens are cached per appid, so two configurations with the same appid share one
            // cached token.
            OAuth20_AccessToken_Cache _Acs = UsKCacheTools.UsGetCache<OAuth20_AccessToken_Cache>(appid);

            bool bref = true;


            //缓存有数据
            if (_Acs != null)
            {
                //判断有没有超过10分钟
                if (!string.IsNullOrEmpty(_Acs.access_token))
                {
                    // Reuses the cached token only while more than 10 minutes remain. With 15
                    // minutes left, now plus 10 is before dend and the cache is used; with 8
                    // minutes left, or an empty token, a new one is fetched.
                    if (UsKDateTools.Now().AddMinutes(10d) < _Acs.dend)
                    {
                        re.data = _Acs.access_token;
                        bref = false;
                    }
                }
            }

            //更新数据
            if (bref)
            {
                try
                {
                    string _URL = entity.url_basic + entity.url_code;

                    // url_basic plus url_code is a format string taking appid as {0} and appsecret
                    // as {1}; the request is a GET through UsKHttpToolsV2 after the agent check.
                    _URL = string.Format(_URL, entity.appid, entity.appsecret);
                    _URL = UsHTTPAgentTools.UsSendMsgAgentCheck(entity, _URL, UsHTTPMethod.Get, "");
                    KAPIResult k = UsKHttpToolsV2.UsHTTPSend(_URL, "", UsHTTPMethod.Get);

                    if (k.result == 0)
                    {
                        string ss = k.msg;
                        OAuth20_AccessToken_HT _Ht = UsKJSONTools.DeserializeObject<OAuth20_AccessToken_HT>(ss);
                        // If deserialization yields null, reading errcode throws, and the catch
                        // below reports -1 with the exception as data.
                        if (_Ht.errcode == 0)
                        {
                            _Acs = new OAuth20_AccessToken_Cache();
                            _Acs.access_token = _Ht.access_token;

                            // Returns the token string in data, whereas UsOAuth20_One_AccessToken
                            // returns the whole response object.
                            re.data = _Acs.access_token;
                            // Expiry comes from the response's expires_in seconds, so 7200 puts
                            // dend two hours ahead; the 120 passed to UsSetCache is a separate
                            // cache lifetime.
                            _Acs.dend = UsKDateTools.Now().AddSeconds(_Ht.expires_in);
                            UsKCacheTools.UsSetCache(appid, _Acs, 120);

                        }
                        else
                        {
                            re.result = _Ht.errcode;
                            re.msg = "请求地址:" + _URL + ",返回错误:" + _Ht.errmsg.Ext_IsDBNull();

                        }
                    }
                    else
                    {
                        re.result = k.result;
                        re.msg = "请求地址:" + _URL + ",返回错误:" + k.msg;
                    }

                }
                catch (Exception e)
                {
                    re.result = -1;
                    re.msg = e.Message;
                    re.data = e;
                }

            }

            return re;

        }
        /// <summary>
        /// 第一段code 换取获得 AccessToken
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public APIResult UsOAuth20_One_AccessToken(UUIDConfig_Set entity, string sLocalURL, string code)
        {
            APIResult re = new APIResult();
            re.result = 0;
            try
            {
                // Unlike the GET variant above, this posts a JSON body with the code and grant
                // type to url_basic plus url_code without formatting or the agent check, and
                // caches nothing.
                string _URL = entity.url_basic + entity.url_code;

                OAuth20_AccessTokenRequest _AcsSe = new OAuth20_AccessTokenRequest();
                _AcsSe.appid = entity.appid;
                _AcsSe.appsecret = entity.appsecret;
                _AcsSe.code = code;
                _AcsSe.grant_type = "authorization_code";
                _AcsSe.redirect_uri = sLocalURL;
                string _JSON = UsKJSONTools.SerializeObject(_AcsSe, true);

                KAPIResult k = UsKHttpTools.UsHTTPSend_In(_URL, _JSON, UsHTTPMethod.Post);
                // Logged after the call, so the URL is recorded whether the request succeeded or
                // not.
                UsKLogTools.D("IOP:" + _URL);
                if (k.result == 0)
                {
                    string ss = k.msg;
                    OAuth20_AccessTokenResponse _AcsHTResolve = UsKJSONTools.DeserializeObject<OAuth20_AccessTokenResponse>(ss);
                    if (_AcsHTResolve.errcode == 0)
                    {
                        // Stores the full response, which UsOAuth20_GetUserInfo casts back to read
                        // access_token.
                        re.data = _AcsHTResolve;
                        re.result = 0;
                    }
                    else
                    {
                        re.result = _AcsHTResolve.errcode;
                        re.msg = "请求地址:" + _URL + ",返回错误:" + _AcsHTResolve.errmsg.Ext_IsDBNull();

                    }
                }
                else
                {
                    re.result = k.result;
                    re.msg = "请求地址:" + _URL + ",返回错误:" + k.msg;
                }

            }
            catch (Exception e)
            {
                re.result = -1;
                re.msg = e.Message;
                re.data = e;
            }

            return re;

        }

        /// <summary>
        /// Identifies this provider's binding type; UsOAuth20_CheckUserRoleID passes it to the
        /// login step.
        /// </summary>
        public ENUM_UserInfoBind UsOAuth20_Type()
        {
            return ENUM_UserInfoBind.WiseIOP;
        }




        #endregion


        #region 第二 根据AccessToken 获得用户信息等


        /// <summary>
        /// 第二 根据AccessToken 获得用户信息等
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="AccessToken"></param>
        /// <returns></returns>
        private APIResult UsOAuth20_One_GetUserDeviceInfo(UUIDConfig_Set entity,string AccessToken)
        {
            // Has no try/catch, so an exception from the HTTP helper or from deserialization
            // propagates through UsOAuth20_GetUserInfo to its caller.
            apiResult.result = 0;
            string _URL = entity.url_basic + entity.url_accesstoken;
            // url_basic plus url_accesstoken is a format string that takes the token as {0}.
            _URL = string.Format(_URL, AccessToken);

            _URL = UsHTTPAgentTools.UsSendMsgAgentCheck(entity, _URL, UsHTTPMethod.Post,"");

            KAPIResult k = UsKHttpTools.UsHTTPSend_In(_URL, "", UsHTTPMethod.Get);
            // Logs the template without the token substituted, while the error messages below
            // include the formatted URL.
            UsKLogTools.D("IOP:" + entity.url_basic + entity.url_accesstoken);
            if (k.result == 0)
            {
                string ss = k.msg;
                UsKLogTools.D("IOP:" + ss);
                OAuth20_UserInfoResponse _UifResolve = UsKJSONTools.DeserializeObject<OAuth20_UserInfoResponse>(ss);
                if (_UifResolve.errcode == 0)
                {
                    //解析数据
                    OAuth20_Basic_UserInfo uif = new OAuth20_Basic_UserInfo();
                    uif.loginid = _UifResolve.loginid;
                    uif.username = _UifResolve.username;
                    uif.roleid = _UifResolve.roleid;
                    uif.userinfo = ss;
                    uif.useremail = _UifResolve.useremail;
                    uif.userpic = _UifResolve.userpic;
                    uif.usertel = _UifResolve.usertel;

                    // Clears the raw response stored in userinfo just above, so the returned
                    // object does not carry the JSON body.
                    uif.userinfo = "";
                    // ssouserid mirrors loginid, the same rule UsOAuth20_GetUserInfo applies again
                    // when it reshapes the result.
                    uif.ssouserid = uif.loginid;
                    apiResult.data = uif;

                    apiResult.result = 0;
                }
                else
                {
                    apiResult.result = _UifResolve.errcode;
                    apiResult.msg = "请求地址:" + _URL + ",返回错误:" + _UifResolve.errmsg.Ext_IsDBNull();

                }
            }
            else
            {
                apiResult.result = k.result;
                apiResult.msg = "请求地址:" + _URL + ",返回错误:" + k.msg;
            }

            return apiResult;
        }

        #region JSAPI

        /// <summary>
        /// 啥系统都支持
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sLocalURL"></param>
        /// <returns></returns>
        private APIResult UsOAuth20_One_JSAPI(UUIDConfig_Set entity, string sLocalURL)
        {
            return null;
        }

        /// <summary>
        /// 啥系统都支持
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="AccessToken"></param>
        /// <returns></returns>
        private APIResult UsOAuth20_One_JSAPI_Ticket(UUIDConfig_Set entity, string AccessToken)
        {

            return null;
        }

        /// <summary>
        /// 获取部门 好像必须企业微信   钉钉就不支持 
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private APIResult UsOAuth20_One_GetDepartment(UUIDConfig_Set entity, string AccessToken)
        {
           
            return null;
        }






        #endregion

        #endregion

        #region IOP 自己的部分

        /// <summary>
        /// 科大自己的判断权限规则
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private void KIOP_CheckUserRoleID(ref OAuth20_Basic_UserInfo userinfo,UUIDConfig_Set entity)
        {
            // 用户类型以 IOP 返回的 roleid 为准，不再一律设为管理员
            
        }



        #endregion






    }
