/*
 * Reads and writes typed configuration objects stored by UsKSysConfigAddTools under fixed string
 * keys, with one getter and one Save method per key. Getters deserialize through GetConfig<T>. The
 * KVCS getters replace a missing entry with a new default object, which is returned but not saved.
 * Each Save passes the object back under the same key and returns SetConfig's integer result.
 */
using System.Net.Http.Headers;
using Us.Core.FrameWork.UsOBasic;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;
using Us.Standard.Ext.uuid;
using Us.Core.Entity;
using Us.Standard.UsTools;
using Us.Core.FrameWork.UsTools;
using Us.Core.FrameWork.Resources;
using Us.Core.BLL;
using Us.Standard.UsTools.UsFile;

namespace Us.Standard.Ext;

public class ExtConfigTools
    {
        #region 科大讯飞 会话服务 配置

        /// <summary>
        /// 科大讯飞 会话服务 配置
        /// </summary>
        /// <returns></returns>
        public static UUIDConfig_Set KIOP_Config_WiseIOP_Config()
        {
            // Has no null fallback, unlike the KVCS getters below, so a caller can receive null
            // when nothing is stored under KIOP_Config_WiseIOP.
            UUIDConfig_Set cnf = UsKSysConfigAddTools.GetConfig<UUIDConfig_Set>(IOPConst.IOPConst_UUID.KIOP_Config_WiseIOP);
            return cnf;
        }

        /// <summary>
        /// 科大讯飞 会话服务 配置
        /// </summary>
        /// <returns></returns>
        public static int KIOP_Config_WiseIOP_Config_Save(UUIDConfig_Set cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig(IOPConst.IOPConst_UUID.KIOP_Config_WiseIOP, cnf);
        }
        #endregion



        #region 获取KVCS开头的配置
        /// <summary>
        /// 获取录播服务器空间信息
        /// </summary>
        /// <returns></returns>
        public static KNCrp_SpaceInfo KVCS_Config_SpaceInfo()
        {
            // The key is a literal string here and in KVCS_Config_SpaceInfo_Save, and both must
            // stay identical or saved data is not read back; the same pairing applies to every
            // KVCS getter and Save in this class.
            KNCrp_SpaceInfo cnf = UsKSysConfigAddTools.GetConfig<KNCrp_SpaceInfo>("KVCS_Config_SpaceInfo");
            if (cnf == null)
            {
                cnf = new KNCrp_SpaceInfo();
                cnf.disk_totalspace = 100; //总容量
                cnf.freespace = 0d; //剩余容量
                // 1073741824 is 2^30, so this default is 107,374,182,400, set alongside
                // disk_totalspace of 100.
                cnf.totalspace = 1073741824d * 100; //总容量
                cnf.lastdaygrow = 0d; //每日增长
                cnf.usedspace = 0d; //已用容量
                // An empty string rather than null, so code reading last_delete_day from the
                // default object gets "".
                cnf.last_delete_day = ""; //上次删除日期
            }
            // The defaults are not written back: until KVCS_Config_SpaceInfo_Save is called, each
            // call builds a fresh default object, and changes made to it are lost unless saved.
            return cnf;
        }
        /// <summary>
        /// 保存录播服务器空间信息
        /// </summary>
        /// <param name="cnf"></param>
        /// <returns></returns>
        public static int KVCS_Config_SpaceInfo_Save(KNCrp_SpaceInfo cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig("KVCS_Config_SpaceInfo", cnf);

        }



        /// <summary>
        /// 获取录播服务器执行结束后通知地址
        /// </summary>
        /// <returns></returns>
        public static KN_K_Crp_Config KVCS_Config_Basic()
        {
            KN_K_Crp_Config cnf = UsKSysConfigAddTools.GetConfig<KN_K_Crp_Config>("KVCS_Config_Basic");
            if (cnf == null)
            {
                // A new KN_K_Crp_Config with its own default field values; as with every fallback
                // here, it is not persisted.
                cnf = new KN_K_Crp_Config();
            }
            return cnf;
        }
        /// <summary>
        /// 保存录播执行结束后通知地址
        /// </summary>
        /// <param name="cnf"></param>
        /// <returns></returns>
        public static int KVCS_Config_Basic_Save(KN_K_Crp_Config cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig("KVCS_Config_Basic", cnf);

        }


        /// <summary>
        /// 获取KCrp执行结束后通知地址
        /// </summary>
        /// <returns></returns>
        public static KNCrp_Config KVCS_Config_KCrp()
        {
            KNCrp_Config cnf = UsKSysConfigAddTools.GetConfig<KNCrp_Config>("KVCS_Config_KCrp");
            if (cnf == null)
            {
                cnf = new KNCrp_Config();
            }
            return cnf;
        }
        /// <summary>
        /// 保存KCrp执行结束后通知地址
        /// </summary>
        /// <param name="cnf"></param>
        /// <returns></returns>
        public static int KVCS_Config_KCrp_Save(KNCrp_Config cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig("KVCS_Config_KCrp", cnf);

        }


        /// <summary>
        /// 获取服务器执行结束后通知地址
        /// </summary>
        /// <returns></returns>
        public static KACS_ServerConfig KVCS_Config_KAcs()
        {
            KACS_ServerConfig cnf = UsKSysConfigAddTools.GetConfig<KACS_ServerConfig>("KVCS_Config_KAcs");
            if (cnf == null)
            {
                // Same fallback pattern, so callers never get null from this getter, only a stored
                // or default object.
                cnf = new KACS_ServerConfig();
            }
            return cnf;
        }
        /// <summary>
        /// 保存服务器执行结束后通知地址
        /// </summary>
        /// <param name="cnf"></param>
        /// <returns></returns>
        public static int KVCS_Config_KAcs_Save(KACS_ServerConfig cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig("KVCS_Config_KAcs", cnf);

        }


        /// <summary>
        /// 获取视频代理服务器执行结束后通知地址
        /// </summary>
        /// <returns></returns>
        public static KRtspServerConfig KVCS_Config_KVCS()
        {
            // The key ends in KVcs with mixed case, unlike the method name; the Save method uses
            // the same spelling, so the two stay matched.
            KRtspServerConfig cnf = UsKSysConfigAddTools.GetConfig<KRtspServerConfig>("KVCS_Config_KVcs");
            if (cnf == null)
            {
                cnf = new KRtspServerConfig();
            }
            return cnf;
        }
        /// <summary>
        /// 保存视频代理服务器执行结束后通知地址
        /// </summary>
        /// <param name="cnf"></param>
        /// <returns></returns>
        public static int KVCS_Config_KVCS_Save(KRtspServerConfig cnf)
        {
            //写数据
            return UsKSysConfigAddTools.SetConfig("KVCS_Config_KVcs", cnf);

        }


        #endregion


    }
