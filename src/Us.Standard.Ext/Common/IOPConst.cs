/*
 * Holds the fixed strings and numbers the extension code looks up by name, grouped into nested
 * static classes plus one enum: codes, an HTML fragment, configuration key names,
 * secret-configuration key names and record-ID key names. Nothing here runs logic, and the only
 * mutable state is the two writable static fields in KIOP_OMS_Const. Callers reach members through
 * the outer class. For example, ExtConfigTools passes IOPConst.IOPConst_UUID.KIOP_Config_WiseIOP
 * as the key to UsKSysConfigAddTools.GetConfig and SetConfig, so the string value, not the field
 * name, is what reaches storage.
 */
using Us.Core.FrameWork;
using Us.Standard.UsTools;
using Us.Core.FrameWork.Resources;
using Us.Core.FrameWork.UsTools;


namespace Us.Standard.Ext.uuid
{
    /// <summary>
    /// Acts only as a container with no members of its own besides the nested types, so every
    /// reference is written as IOPConst, then the nested type, then the member.
    /// </summary>
    public class IOPConst
    {

        /// <summary>
        /// Unlike the other nested classes, these members are static fields rather than const, so
        /// they are read at run time and any code can reassign them for the whole process.
        /// </summary>
        public static class KIOP_OMS_Const
        {
            #region 各种常规的编码 如 软服务 其他
            /// <summary>
            /// Stored as strings, so comparisons with these codes are text comparisons: the text
            /// 100000094 and the number 100000094 are not interchangeable without a conversion.
            /// </summary>
            public static string SoftServiceCode = "100000094";
            public static string SoftServiceName = "软服务";

            /// <summary>
            /// Same string treatment as SoftServiceCode; because the field is static and writable,
            /// a run-time change is seen by every reader.
            /// </summary>
            public static string OtherCompanyCode = "299999999";

            #endregion
        }

        /// <summary>
        /// Holds a site-relative image path and an HTML snippet rather than key names.
        /// </summary>
        public static class IOPConst_BLL
        {
            /// <summary>
            /// Starts with a slash, so it resolves against the host root rather than the folder of
            /// the current page.
            /// </summary>
            public const string IOPConst_UserDefaultPic = "/assets5/oem/images/uphoto/default.jpg";


            /// <summary>
            /// Layui markup for a single primary-skin checkbox whose id and lay-filter are both
            /// form_hidden_btn, so script binding to either the element id or the layui filter must
            /// use that exact name; the \r\n breaks and indentation only shape the emitted HTML
            /// source.
            /// </summary>
            public const string IOPConst_MoreInfo = "<div class=\"layui-inline\">\r\n" +
                "                    <div class=\"layui-input-inline\">\r\n" + 
                "                        <input type=\"checkbox\" name=\"like1[write]\" id=\"form_hidden_btn\" lay-skin=\"primary\"\r\n" + 
                "                               lay-filter=\"form_hidden_btn\" title=\"显示更多信息\">\r\n" + 
                "                    </div>\r\n"+
                "                </div>";
        }


        /// <summary>
        /// 核心常量
        /// </summary>
        public static class IOPConst_Define
        {
            /// <summary>
            /// 当前系统 平台INI文件
            /// </summary>
            public const string RunConfigIOPKey = "IOP";


            /// <summary>
            /// Being const, this value is copied into calling assemblies at compile time, so
            /// changing it requires rebuilding every assembly that references it; the same holds
            /// for every const in this file.
            /// </summary>
            public const string IOPConst_UUID_JSAPI = "_JSAPI";

        }


        /// <summary>
        /// Key names held as const strings; in most entries the value equals the field name, but
        /// several differ, so code and stored data must use the value, not the field name.
        /// </summary>
        public static class IOPConst_RunAddConfigKey
        {
            public const string KIOP_Web_Config = "KIOP_Web_Config";

            public const string KIOP_Common_Config = "KIOP_Common_Config";

            public const string KIOP_Server_Mstsc_Config = "KIOP_Server_Mstsc_Config";

            public const string KIOP_Server_Video_Config = "KIOP_Server_Video_Config";

            public const string KIOP_UsAuth_SSO_Config = "KIOP_UsAuth_SSO_Config";

            public const string KIOP_RoomStyle_Config = "KIOP_RoomStyle_Config";

            public const string KIOP_ExtTsr_Config = "KIOP_ExtTsr_Config";

            public const string KIOP_ExtSsr_Config = "KIOP_ExtSsr_Config";

            public const string KIOP_Extdba_SSPartConfig = "KIOP_Extdba_SSPartConfig";

            public const string KIOP_ACS_Other_Config = "KIOP_ACS_Other_Config";

            public const string KIOP_EMR_Config = "KIOP_EMR_Config";

            public const string KIOP_ExtSrc_Config = "KIOP_ExtSrc_Config";

            public const string KIOP_EMManage_Config = "KIOP_EMManage_Config";


            public const string KIOP_DMP_Analy_Config = "KIOP_DMP_Analy_Config";

            public const string KIOP_ACS_Config = "KIOP_ACS_Config";

            public const string KIOP_ExtCrp_Config = "KIOP_ExtCrp_Config";

			/// <summary>
			/// A separate key from KIOP_ExtCrp_Config; the two strings differ only by the _Date
			/// suffix, so each names its own entry.
			/// </summary>
			public const string KIOP_ExtCrp_Config_Date = "KIOP_ExtCrp_Config_Date";
			
			
			
            /// <summary>
            /// The value spells Extevl with a lower-case e, unlike the field name, so text built
            /// from the field name would not equal this key under an ordinary case-sensitive string
            /// comparison.
            /// </summary>
            public const string KIOP_ExtEvl_Config = "KIOP_Extevl_Config";

            /// <summary>
            /// The value inserts Core_ after KIOP_, so it cannot be rebuilt from the field name.
            /// </summary>
            public const string KIOP_NPOIWord_Config = "KIOP_Core_NPOIWord_Config";

            public const string KIOP_OMS_AssetsConfig = "KIOP_OMS_AssetsConfig";

            public const string KIOP_UpdateDBFromIOP_Config = "KIOP_UpdateDBFromIOP_Config";

            public const string KIOP_DataSyncDBFromIOP_Config = "KIOP_DataSyncDBFromIOP_Config";

            public const string KIOP_DataSyncDBFromIOPSenior_Config = "KIOP_DataSyncDBFromIOPSenior_Config";

            /// <summary>
            /// Fields in this class whose names contain K_ (this one, KIOP_K_Voice_Config,
            /// KIOP_K_CTX_Config, KIOP_K_BVW_Config, KIOP_K_XMU_Config and
            /// KIOP_K_Mstsc_Delay_Config) map to values without the K_.
            /// </summary>
            public const string KIOP_K_Face_Config = "KIOP_Face_Config";

            public const string KIOP_BTS_Config = "KIOP_BTS_Config";

            public const string KIOP_SSpart_Url_Config = "KIOP_SSpart_Url_Config";

            public const string KIOP_SSpart_Free_Login_Config = "KIOP_SSpart_Free_Login_Config";

            public const string KIOP_OMS_ODE_Basic_Config = "KIOP_OMS_ODE_Basic_Config";

            public const string KIOP_OMS_ODE_WMY_Config = "KIOP_OMS_ODE_WMY_Config";

            public const string KIOP_K_Voice_Config = "KIOP_Voice_Config";

            public const string KIOP_Building_JWD_Config = "KIOP_Building_JWD_Config";

            public const string KIOP_SSAS_Config = "KIOP_SSAS_Config";

            public const string KIOP_KNUI_Config = "KIOP_KNUI_Config";

            public const string KIOP_TO_KIOP_Config = "KIOP_TO_KIOP_Config";

            public const string KIOP_TO_DigitalBase_Config = "KIOP_TO_DigitalBase_Config";

            public const string KIOP_WebLink_Config = "KIOP_WebLink_Config";

            public const string KIOP_K_CTX_Config = "KIOP_CTX_Config";

            public const string KIOP_K_BVW_Config = "KIOP_BVW_Config";

            public const string KIOP_K_XMU_Config = "KIOP_XMU_Config";

            public const string KIOP_K_Mstsc_Delay_Config = "KIOP_Mstsc_Delay_Config";

            public const string KIOP_KOServer_Config = "KIOP_KOServer_Config";

            public const string KIOP_KAI_Config = "KIOP_KAI_Config";

            public const string KIOP_SES_Config = "KIOP_SES_Config";

            public const string KIOP_MarkLab_Config = "KIOP_MarkLab_Config";

        }

        /// <summary>
        /// Key names for secret configuration entries; the WiseIOP entry is the one ExtConfigTools
        /// reads and writes through UsKSysConfigAddTools.
        /// </summary>
        public static class IOPConst_UUID
        {
            #region 密钥名称 对应IAM
            public const string KIOP_Config_WeiXin = "KIOP_Config_WeiXin";

            public const string KIOP_Config_QYWeiXin = "KIOP_Config_QYWeiXin";

            public const string KIOP_Config_WeiShao = "KIOP_Config_WeiShao";

            public const string KIOP_Config_ChaoXing = "KIOP_Config_ChaoXing";

            public const string KIOP_Config_Dingding = "KIOP_Config_Dingding";

            public const string KIOP_Config_GCas = "KIOP_Config_GCas";

            public const string KIOP_Config_HH = "KIOP_Config_HH";

            public const string KIOP_Config_JWT_Super = "KIOP_Config_JWT_Super";

            public const string KIOP_Config_Ruijie = "KIOP_Config_Ruijie";

            public const string KIOP_Config_Keda = "KIOP_Config_Keda";

            public const string KIOP_Config_RUCIM = "KIOP_Config_RUCIM";

            public const string KIOP_Config_LT_MC = "KIOP_Config_LT_MC";

            public const string KIOP_Config_Zhengfang = "KIOP_Config_Zhengfang";

            public const string KIOP_Config_Yunhua = "KIOP_Config_Yunhua";

            public const string KIOP_Config_Qtgl = "KIOP_Config_Qtgl";

            public const string KIOP_Config_WiseWeiXin = "KIOP_Config_WiseWeiXin";


            public const string KIOP_Config_WeLink = "KIOP_Config_WeLink";

            public const string KIOP_Config_Wisedu = "KIOP_Config_Wisedu";

            /// <summary>
            /// Shared by ExtConfigTools.KIOP_Config_WiseIOP_Config and its Save method, so both
            /// read and write the same stored entry; changing the value would leave entries already
            /// saved under the old string unreachable.
            /// </summary>
            public const string KIOP_Config_WiseIOP = "KIOP_Config_WiseIOP";

            public const string KIOP_Config_XZXY = "KIOP_Config_XZXY";

            public const string KIOP_Config_HbeYKT = "KIOP_Config_HbeYKT";


            /// <summary>
            /// The only int in this class; every other member is a string key, so this value cannot
            /// be passed where those keys are expected.
            /// </summary>
            public const int KIOP_Weixin_NoSubscribe = 8000;
            #endregion
        }
        /// <summary>
        /// Each member has an explicit value (0, 1, 2), so converting to or from int gives those
        /// numbers regardless of member order; renumbering a member changes what any integer
        /// already produced from it maps back to.
        /// </summary>
        public enum IOP_Config_Oth_Type
        {
            /// <summary>
            /// 远程答疑配置
            /// </summary>
            TSR_Config = 0,
            /// <summary>
            /// 考试配置
            /// </summary>
            ACS_Config = 1,
            /// <summary>
            /// OMS数据库访问配置
            /// </summary>
            OMS_Config = 2
        }


        /// <summary>
        /// 密钥标识 对应IAM
        /// </summary>
        public static class KIOPConst_AutoIDKey
        {

            /// <summary>
            /// 班级ID
            /// </summary>
            public const string TB_SysClass = "TB_SysClassID";

            /// <summary>
            /// 会议室ID
            /// </summary>
            public const string TB_SysRoom = "TB_SysRoomID";

            /// <summary>
            /// 部门 单位 公司
            /// </summary>
            public const string TB_SysDepartment = "TB_SysDepartmentID";

            /// <summary>
            /// OMS表单配置
            /// </summary>
            public const string TB_SysWOOConfig = "TB_SysWOOConfigID";
            /// <summary>
            /// 用户ID
            /// </summary>
            public const string TB_UserInfo = "UserID";
            /// <summary>
            /// 预约计划时间
            /// </summary>
            public const string TB_SysPlanTime = "TB_SysPlanTimeID";

            //会议室状态
            public const string TB_SysPlanRoom = "TB_SysPlanRoomID";

            //考试计划
            public const string TB_ACS_Plan = "TB_ACS_PlanID";

            //录播设备---原会议室组 现被录播设备替代
            public const string TB_SysRoomGroup = "TB_SysRoomGroupID";

            //会议室扩展状态环境
            public const string TB_SysSensor = "TB_SysSensorID";

            //考试计划標
            public const string TB_ACS_Basic = "TB_ACS_BasicID";

            //雷神
            public const string TB_SystemScreenPart = "SSPartID";

            //雷神大屏
            public const string TB_SystemScreen = "ScreenID";

            //学习评价详细表
            public const string TB_ExtEvalDetail = "TB_ExtEvalDetailID";
            //学习评价等第
            public const string TB_ExtEvalGrade = "TB_ExtEvalGradeID";
            //学习评价包
            public const string TB_ExtEvalPack = "TB_ExtEvalPackID";
            //学习评价类别
            public const string TB_ExtEvalType = "TB_ExtEvalTypeID";
            //课程项
            public const string TB_ECourse_Item = "TB_ECourse_ItemID";
            //课程统计
            public const string TB_ECourse_Sum = "TB_ECourse_SumID";
            //课程类别
            public const string TB_ECourse_Type = "TB_ECourse_TypeID";

            //报修服务报修
            public const string TB_RRSBasic = "TB_RRSBasicID";
            //报修服务
            public const string TB_SSR_Basic = "TB_SSR_BasicID";
            //平日服务
            public const string TB_TSR_Basic = "TB_TSR_BasicID";

            //微信公众号主要信息栏目 底部栏目表
            public const string TB_WXColumnFoot = "TB_WXColumnFootID";
            //微信公众号主要信息栏目
            public const string TB_WXColumn = "TB_WXColumnID";

            //SSO 代理配置项
            public const string TB_SSOAgent = "TB_SSOAgentID";

            //SSO 应用适配项
            public const string TB_SSOApp = "TB_SSOAppID";

            //环境
            public const string TB_SysRoomSensor = "TB_SysRoomSensorID";

            //会议室外观样式
            public const string TB_SysRoomStyle = "TB_SysRoomStyleID";

            //设备型号
            public const string TB_SysDrive = "TB_SysDriveID";

            //日志信息
            public const string TB_SysTask = "TB_SysTaskID";

            //设备类别型号
            public const string TB_OEquipment = "OEquipmentID";

            //设备使用单位
            public const string AssetsCompany = "AssetsCompanyID";

            //资产类型 
            public const string AssetsType = "AssetsTypeID";

            //表单类别
            public const string FormTypeV2 = "FormTypeV2ID";

            //OMS资产行业分类编码 国标
            public const string TB_OMS_Industry = "OIID";

            //知识库ID
            public const string TB_OMS_KnowledgeID = "SystemNews";

            //工作角色信息表
            public const string TB_OPosition = "TB_OPositionID";

            //系统事件枚举
            public const string TB_Eventgroup = "TB_EventgroupID";

            //用户审批
            public const string TB_UserCheck = "CheckID";

            //统一设置配置
            public const string TB_SysRunConfig = "TB_SysRunConfigID";


            //工作流步骤安排
            public const string TB_WorkFlowDetail = "TB_WorkFlowDetailID";

            //工作流配置基本信息
            public const string TB_WorkFlow = "TB_WorkFlowID";

            //直播计划
            public const string TB_SysPlanLive = "TB_SysPlanLiveID";

            /// <summary>
            /// The only entry in this class without a description. Most values here are the field
            /// name plus ID, but TB_UserFormFlow, TB_WorkOrderID, TB_ExtEMSApply and the two
            /// tb_ses_ entries equal the field name unchanged. Several others (UserID, SSPartID,
            /// ScreenID, OIID, SystemNews, CheckID) do not follow the field name at all.
            /// </summary>
            public const string TB_SystemJie = "TB_SystemJieID";

            //用户表单
            public const string TB_UserForm = "UserFormID";
            //用户表单流程信息
            public const string TB_UserFormFlow = "TB_UserFormFlow";

            //工单系统工单ID
            public const string TB_WorkOrderID = "TB_WorkOrderID";

            //场馆申请表
            public const string TB_ExtEMSApply = "TB_ExtEMSApply";

            //能耗控制 策略编号
            public const string tb_ses_strategy = "tb_ses_strategy";

            //能耗控制 方案编号
            public const string tb_ses_scheme = "tb_ses_scheme";

        }

    }
}
