/*
 * Thin static entry points that pass camera configuration saves and screenshot requests on to
 * KScsConfigTools and KScsRunTools, and return their APIResult unchanged.
 */
using System;
using System.Threading.Tasks;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;



namespace Us.Standard.Ext
{
    /// <summary>
    /// 各类工具处理方法
    /// </summary>
    public  class KScsTools
    {

        /// <summary>
        /// The static initializer loads this once, from KScsConfigTools.GetConfig, when the class
        /// is first used; saving through kiop_config does not reassign this field.
        /// </summary>
        public static  KN_K_Crp_Config _crpconfig = KScsConfigTools.GetConfig();

      


        public async static Task<APIResult> kiop_config(KRtspServerConfig_Odata_CRP config)
        {
            APIResult result = await KScsConfigTools.SaveConfig(config);


            return result;
        }



        public async static Task<APIResult> screenshot(KCrpEntity_Response item)
        {
            APIResult result = await KScsRunTools.KSceenShotIn(item);

            return result;
        }


        public async static Task<APIResult> screenshot_count(KCrpEntity_Response item)
        {
            APIResult result = await KScsRunTools.KSceenShot_CountIn(item);

            return result;
        }


        public async static Task<APIResult> screenshot_count_file(KCrpEntity_Response item)
        {
            APIResult result = await KScsRunTools.KSceenShot_CountIn_File(item);

            return result;
        }




    }
}
