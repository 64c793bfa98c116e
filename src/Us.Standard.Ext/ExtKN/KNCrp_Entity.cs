/*
 * Plain data shapes exchanged as JSON. They cover the people-count schedule (times, dates and
 * rooms per entry), the disk space record, the request and result of one screenshot or count, the
 * record posted to the platform, and the camera and room config the platform submits.
 * KRtspServerConfig_Odata_CRP is the body of the kiop_config route and keeps kweb as an untyped
 * object. KN_K_Crp_Config holds the same data with kweb typed, and adds crp, uct, updatekey and a
 * per-room camera dictionary. Most collections start as empty lists, so a missing JSON key yields
 * an empty list rather than null.
 */
using System.Collections.Generic;

namespace Us.Standard.Ext
{
    #region 人数采集配置 KVCS_Config_KCrp

    public class KNCrp_Config
    {
        public int server_is_run { get; set; }
        public int work_count { get; set; }
        public int is_start_run_once { get; set; }
        public int is_save_one_image { get; set; }
        public int retain_days { get; set; }
        /// <summary>
        /// Each schedule entry groups its time-of-day strings with its dates and the rooms that use
        /// them.
        /// </summary>
        public List<KNCrp_Config_Times> times { get; set; } = new List<KNCrp_Config_Times>();
    }

    public class KNCrp_Config_Times
    {
        /// <summary>"8"、"830"、"1420"</summary>
        public List<string> time { get; set; } = new List<string>();
        /// <summary>"yyyy-MM-dd"</summary>
        public List<string> date { get; set; } = new List<string>();
        /// <summary>
        /// A room's tid picks items of this entry's time list by index: with time
        /// ["8","830","1420"] and tid [0,2] the room gets "8" and "1420", so reordering time
        /// changes which times each room gets.
        /// </summary>
        public List<KNCrp_Config_Room> room { get; set; } = new List<KNCrp_Config_Room>();
    }

    public class KNCrp_Config_Room
    {
        public string roomId { get; set; }
        /// <summary>time 的下标，空为全部</summary>
        public List<int> tid { get; set; } = new List<int>();
    }

    public class HC_Schedule_Item
    {
        public string Date { get; set; }
        public string Time { get; set; }
        public string RoomId { get; set; }
    }

    public class HC_Run_RoomInfo
    {
        public string roomId { get; set; }
        public string time { get; set; }
    }

    public class KNCrp_SpaceInfo
    {
        public double disk_totalspace { get; set; }
        public double totalspace { get; set; }
        public double freespace { get; set; }
        public double usedspace { get; set; }
        public double lastdaygrow { get; set; }
        public string last_delete_day { get; set; }
    }

    #endregion

    #region 截图与人数

    public enum ScreenShot_Type
    {
        /// <summary>
        /// The only member, so it is also the enum's default value: vtypeIn is KCrp_YummyLab
        /// whenever a request omits it.
        /// </summary>
        KCrp_YummyLab,
    }

    public class KCrpEntity_Response
    {
        /// <summary>
        /// KCrpCacheTools stores results under this key, so two results with the same key replace
        /// each other.
        /// </summary>
        public string key { get; set; }
        public int intype { get; set; }
        public int rtype { get; set; }
        public int save_one { get; set; }
        public string vkey { get; set; }
        public int vtype { get; set; }
        public ScreenShot_Type vtypeIn { get; set; }
        public int rtype_url { get; set; }
        /// <summary>
        /// Nullable so an absent count stays null instead of reading as 0; countf, countu and
        /// countp follow the same rule.
        /// </summary>
        public int? count { get; set; }
        /// <summary>原图站点路径</summary>
        public string pic { get; set; }
        /// <summary>分析图站点路径</summary>
        public string pic2 { get; set; }
        /// <summary>分析时长（秒）</summary>
        public double time { get; set; }
        /// <summary>截图时长（秒）</summary>
        public double timeshot { get; set; }
        public string cameraid { get; set; }
        /// <summary>
        /// Typed as object, so any JSON shape passes through without a schema here;
        /// KNCrp_RoomHCInterface.list is also object.
        /// </summary>
        public object list { get; set; }
        public int? countf { get; set; }
        public int? countu { get; set; }
        public int? countp { get; set; }
    }

    /// <summary>上报平台 /api/kother/roomhcadd</summary>
    public class KNCrp_RoomHCInterface
    {
        public string room_id { get; set; }
        public string room_name { get; set; }
        /// <summary>
        /// count is a string here while KCrpEntity_Response keeps it as int?, so moving a value
        /// across needs a conversion and a rule for null.
        /// </summary>
        public string count { get; set; }
        public string id { get; set; }
        public string img_raw_url { get; set; }
        public string img_analyse_url { get; set; }
        public string analyse_time { get; set; }
        public object list { get; set; }
        public int? countf { get; set; }
        public int? countu { get; set; }
        public int? countp { get; set; }
    }

    #endregion

    #region 摄像头后台配置 KVCS_Config_Basic

    public enum KN_K_ServerItem_Type
    {
        /// <summary>
        /// No explicit values are given, so CrpCore is 0 and WebSignalingServer is 1; inserting or
        /// reordering members shifts these numbers.
        /// </summary>
        CrpCore,
        WebSignalingServer,
    }

    public class KN_K_ServerItem
    {
        public KN_K_ServerItem_Type server_type_enum { get; set; }
        public int isenable { get; set; }
        /// <summary>服务地址，如 http://127.0.0.1:9100</summary>
        public string url { get; set; }
    }

    public class KN_K_Crp_Conn
    {
        public string basic_mmu_url { get; set; }
        public string token { get; set; }
    }

    public class KN_K_Crp_VideoItem
    {
        public string id { get; set; }
        public string roomid { get; set; }
        /// <summary>摄像头地址（rtsp:// 等，ffmpeg 可读）</summary>
        public string url { get; set; }
    }

    public class KN_K_Crp_RoomItem
    {
        public string roomid { get; set; }
        public string roomname { get; set; }
        public string rbuilding { get; set; }
        public string tokenid { get; set; }
    }

    public class KN_K_Crp_Web
    {
        public string iop_camera_teacher_id { get; set; }
        public string iop_camera_student_id { get; set; }
        public string iop_camera_pc_id { get; set; }
        /// <summary>
        /// These lists sit beside the single iop_* ids for the same three camera roles (teacher,
        /// student, pc) that KN_K_Crp_Config_RoomVideoItem groups per room.
        /// </summary>
        public List<string> camera_teacher_id { get; set; } = new List<string>();
        public List<string> camera_student_id { get; set; } = new List<string>();
        public List<string> camera_pc_id { get; set; } = new List<string>();
    }

    public class KN_K_Crp_Config_RoomVideoItem
    {
        public List<KN_K_Crp_VideoItem> teacher { get; set; } = new List<KN_K_Crp_VideoItem>();
        public List<KN_K_Crp_VideoItem> student { get; set; } = new List<KN_K_Crp_VideoItem>();
        public List<KN_K_Crp_VideoItem> pc { get; set; } = new List<KN_K_Crp_VideoItem>();
    }

    /// <summary>平台提交的配置</summary>
    public class KRtspServerConfig_Odata_CRP
    {
        public List<KN_K_ServerItem> oserver { get; set; } = new List<KN_K_ServerItem>();
        /// <summary>JSON 对象，按 KN_K_Crp_Web 解析</summary>
        public object kweb { get; set; }
        public KN_K_Crp_Conn conn { get; set; } = new KN_K_Crp_Conn();
        public List<KN_K_Crp_VideoItem> videolist { get; set; } = new List<KN_K_Crp_VideoItem>();
        public List<KN_K_Crp_RoomItem> roomlist { get; set; } = new List<KN_K_Crp_RoomItem>();
    }

    public class KN_K_Crp_Config
    {
        public List<KN_K_ServerItem> oserver { get; set; } = new List<KN_K_ServerItem>();
        /// <summary>
        /// crp, uct and updatekey have no initializer and stay null until set, unlike the other
        /// members, so callers must check them before use.
        /// </summary>
        public KN_K_ServerItem crp { get; set; }
        public KN_K_ServerItem uct { get; set; }
        public KN_K_Crp_Web kweb { get; set; } = new KN_K_Crp_Web();
        public KN_K_Crp_Conn conn { get; set; } = new KN_K_Crp_Conn();
        public List<KN_K_Crp_VideoItem> videolist { get; set; } = new List<KN_K_Crp_VideoItem>();
        public List<KN_K_Crp_RoomItem> roomlist { get; set; } = new List<KN_K_Crp_RoomItem>();
        public string updatekey { get; set; }
        /// <summary>roomid → 摄像头</summary>
        public Dictionary<string, KN_K_Crp_Config_RoomVideoItem> dict { get; set; } = new Dictionary<string, KN_K_Crp_Config_RoomVideoItem>();
    }

    #endregion

    #region 视频服务 KVCS_Config_KVcs

    public class KRtspServerConfig
    {
        public string srs_local_ip { get; set; }
        /// <summary>
        /// port_flv is 0 when the stored config lacks it, since int has no null.
        /// </summary>
        public int port_flv { get; set; }
    }

    public class KACS_ServerConfig
    {
    }

    public class KRtspParaIn
    {
    }

    public enum SrsMethod
    {
    }

    public enum SrsVideoType
    {
    }

    #endregion
}
