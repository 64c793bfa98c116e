// Stand-in for the maker's framework (Us.Core.*), which we do not have: only the members this
// service calls, written from its callers. The sign-in (UUIDBaseService) is a plain stand-in.
using System;
using Us.Core.Entity;
using Us.Standard.UsTools;
using Us.Standard.UsTools.UsFile;

namespace Us.Core.FrameWork
{
    public class APIResult
    {
        public int result { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public bool isSuccess { get; set; }
    }

    public class KAPIResult
    {
        public int result { get; set; }
        public string msg { get; set; }
    }
}

namespace Us.Core.FrameWork.Resources
{
    public static class KRF_Tools
    {
        public static string UsTools_SystemName = "管理系统";
        public static string UsTools_SaveConfigSuccess = "保存配置成功";
        public static string UsTools_ConfigNotFound = "没有找到配置";
    }
}

namespace Us.Core.FrameWork.Utils
{
    public static class UsKConfigTools
    {
        /// <summary>对象以 JSON 保存到站点路径（如 /usconfig/x.json）</summary>
        public static void UsK_SaveConfig(object config, string sitePath)
        {
            UsKFileTools.UsWriteText(UsKMapPath.UsPath(sitePath), UsKJSONTools.SerializeObject(config, true));
        }
    }
}

namespace Us.Core.BLL
{
    /// <summary>每个配置键一个 JSON 文件：usconfig/{key}.json</summary>
    public static class UsKSysConfigAddTools
    {
        public static T GetConfig<T>(string key) where T : class
        {
            string text = UsKFileTools.UsReadText(UsKMapPath.UsPath($"/usconfig/{key}.json"));
            return text == null ? null : UsKJSONTools.DeserializeObject<T>(text);
        }

        public static int SetConfig(string key, object value)
        {
            Us.Core.FrameWork.Utils.UsKConfigTools.UsK_SaveConfig(value, $"/usconfig/{key}.json");
            return 1;
        }
    }
}

namespace Us.Core.FrameWork.UsTools
{
    public static class UsURLTools
    {
        public static string UsURLEncode(string url) => Uri.EscapeDataString(url ?? "");
    }

    public static class UsHTTPAgentTools
    {
        /// <summary>框架的代理转发：这里没有代理，地址原样返回</summary>
        public static string UsSendMsgAgentCheck(UUIDConfig_Set entity, string url, UsHTTPMethod method, string data) => url;
    }
}

namespace Us.Core.FrameWork.UsOBasic
{
    /// <summary>Plain stand-in for the framework's sign-in base: binds nothing, signs in any user with a login id.</summary>
    public class UUIDBaseService
    {
        public Us.Core.FrameWork.APIResult apiResult = new Us.Core.FrameWork.APIResult();

        public string UsOAuth20_URL_Change(UUIDConfig_Set entity, string url) => url;

        public Us.Core.FrameWork.APIResult KIOP_SSO_UserAuto_Login(OAuth20_Basic_UserInfo userinfo, ref string goUrl, ENUM_UserInfoBind bind)
        {
            bool ok = !string.IsNullOrEmpty(userinfo?.loginid);
            return new Us.Core.FrameWork.APIResult { result = ok ? 0 : -1, isSuccess = ok, data = ok ? userinfo : null };
        }
    }
}

namespace Us.Core.Entity
{
    public enum ENUM_UserInfoBind { WiseIOP }

    public class UUIDConfig_Set
    {
        public string appid { get; set; }
        public string appsecret { get; set; }
        public string url_basic { get; set; }
        public string url_login { get; set; }
        public string url_code { get; set; }
        public string url_accesstoken { get; set; }
        public string statecode { get; set; }
        public string otherstr { get; set; }
    }

    public class OAuth20_AccessTokenRequest
    {
        public string appid { get; set; }
        public string appsecret { get; set; }
        public string code { get; set; }
        public string grant_type { get; set; }
        public string redirect_uri { get; set; }
    }

    public class OAuth20_AccessTokenResponse
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public string access_token { get; set; }
    }

    public class OAuth20_AccessToken_HT : OAuth20_AccessTokenResponse
    {
        public int expires_in { get; set; }
    }

    public class OAuth20_AccessToken_Cache
    {
        public string access_token { get; set; }
        public DateTime dend { get; set; }
    }

    public class OAuth20_UserInfoResponse
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public string loginid { get; set; }
        public string username { get; set; }
        public string roleid { get; set; }
        public string useremail { get; set; }
        public string userpic { get; set; }
        public string usertel { get; set; }
    }

    public class OAuth20_Basic_UserInfo
    {
        public string loginid { get; set; }
        public string ssouserid { get; set; }
        public string username { get; set; }
        public string usertel { get; set; }
        public string useremail { get; set; }
        public string userpic { get; set; }
        public string usersex { get; set; }
        public string roleid { get; set; }
        public string userinfo { get; set; }
        public object addinfo { get; set; }
    }
}
