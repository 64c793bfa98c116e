/*
 * Builds, stores and reads the camera backend client configuration. GetConfig loads the stored
 * basic config. The async SaveConfig turns an incoming request into a KN_K_Crp_Config: it picks
 * the core and signaling servers, parses the web camera-role settings and groups videos by room.
 * It then hands the result to the synchronous SaveConfig overload, which sets the shared
 * KScsTools._crpconfig field and then persists the config.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;

using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;
using Us.Core.FrameWork.Resources;

using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    public class KScsConfigTools
    {
        #region 摄像头后台  客户端配置

        public static KN_K_Crp_Config GetConfig()
        {
            return ExtConfigTools.KVCS_Config_Basic();
        }

        public static async Task<APIResult> SaveConfig(KRtspServerConfig_Odata_CRP config)
        {
            APIResult r = new APIResult()
            {
                result = 0,
                msg = KRF_Tools.UsTools_SaveConfigSuccess,
            };

            //校验
            KN_K_Crp_Config entity = new KN_K_Crp_Config();
            entity.oserver = config.oserver;
            // Each scan keeps only the first enabled server of its type, so later enabled entries
            // of the same type are ignored.
            foreach (var item in entity.oserver)
            {
                if (item.server_type_enum == KN_K_ServerItem_Type.CrpCore &&
                    item.isenable == 1)
                {
                    entity.crp = item;
                    break;
                }
            }
            foreach (var item in entity.oserver)
            {
                if (item.server_type_enum == KN_K_ServerItem_Type.WebSignalingServer &&
                    item.isenable == 1)
                {
                    entity.uct = item;
                    break;
                }
            }
            // Only a missing enabled core server rejects the request, returning -1 without saving
            // anything; a missing signaling server just leaves uct null.
            if (entity.crp == null)
            {
                r.result = -1;
                r.msg = KRF_Tools.UsTools_ConfigNotFound;
                return r;
            }
            // The string form of kweb is parsed as JSON into KN_K_Crp_Web; a null kweb stays null.
            entity.kweb = config.kweb == null ? null : UsKJSONTools.DeserializeObject<KN_K_Crp_Web>( config.kweb.ToString() );
            if (entity.kweb != null)
            {//校验iop camera_id
                // Each iop field holds comma-separated camera ids that are split into the list
                // used to classify videos below; an empty field leaves its list as it was.
                if (!string.IsNullOrEmpty(entity.kweb.iop_camera_teacher_id))
                {
                    entity.kweb.camera_teacher_id = entity.kweb.iop_camera_teacher_id.Ext_SplitList(",");
                }
                if(!string.IsNullOrEmpty(entity.kweb.iop_camera_student_id)) {
                    entity.kweb.camera_student_id = entity.kweb.iop_camera_student_id.Ext_SplitList(",");
                }
                if (!string.IsNullOrEmpty(entity.kweb.iop_camera_pc_id))
                {
                    entity.kweb.camera_pc_id = entity.kweb.iop_camera_pc_id.Ext_SplitList(",");
                }
            }
            entity.conn = config.conn;
            entity.videolist = config.videolist;
            entity.roomlist = config.roomlist;
            entity.updatekey = UsKDateTools.UsToolsGetNow();
            //构建加载请求
            var videolist = entity.videolist;

            var dict = new Dictionary<string, KN_K_Crp_Config_RoomVideoItem>();
            // A room's entry is created when its first video is seen. A video is added to every
            // role list whose ids contain its id, so it can land in several lists or in none.
            // Without kweb, the rooms still get entries but every list stays empty.
            foreach (var video in videolist)
            {
                var roomid = video.roomid;
                if (!dict.ContainsKey(roomid))
                {
                    dict.Add(roomid, new KN_K_Crp_Config_RoomVideoItem());
                }
                var id = video.id;
                if (entity.kweb?.camera_teacher_id.Contains(id) == true)
                {
                    dict[roomid].teacher.Add(video);
                }

                if (entity.kweb?.camera_student_id.Contains(id) == true)
                {
                    dict[roomid].student.Add(video);
                }
                if (entity.kweb?.camera_pc_id.Contains(id) == true)
                {
                    dict[roomid].pc.Add(video);
                }
            }
            entity.dict = dict;
            // The success result set at the start is returned once the config is saved.
            SaveConfig(entity);

            return r;
        }
        public static void SaveConfig(KN_K_Crp_Config config)
        {
            // The shared field is set before the config is written to storage.
            KScsTools._crpconfig = config;
            ExtConfigTools.KVCS_Config_Basic_Save(config);
        }
        #endregion
    }
}
