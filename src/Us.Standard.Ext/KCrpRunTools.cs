/*
 * Captures room screenshots, analyses them into people counts, and reports each result as a room
 * record to a remote HTTP endpoint; it also prunes the local screenshot folder. The capture
 * methods build a request entity keyed by the room id and call KScsTools to shoot or analyse. The
 * resulting record is then queued through KCrpThread or posted directly. Room names come from
 * KScsTools._crpconfig.roomlist, and the room id is kept when no entry matches. Cleanup deletes
 * old files and empty folders, then recomputes disk usage figures and saves them through
 * KCrpConfigSizeTools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;
using Us.Standard.UsTools;
using System.Linq;

namespace Us.Standard.Ext
{
    public class KCrpRunTools
    {
        /// <summary>
        /// Takes a screenshot for one room and returns the screenshot result unchanged. On success
        /// the request entity goes to KCrpThread.AddToCount for later counting. On failure a record
        /// built from whatever the entity holds is queued for upload straight away.
        /// </summary>
        public static async System.Threading.Tasks.Task<APIResult> KSceenShotIn_Obj(HC_Run_RoomInfo roominfo)
        {
            KCrpEntity_Response r1 = new KCrpEntity_Response { 
                key = roominfo.roomId,
                intype = 0,
                rtype = 1,
                save_one = 0,
                vkey = roominfo.roomId,
                vtype = 2,
                vtypeIn = ScreenShot_Type.KCrp_YummyLab,
                rtype_url = 1
            };
            // The 0 set in the initializer is overwritten here, so the configuration alone decides
            // whether one image is kept.
            r1.save_one = KCrpConfigTools._crp2config.is_save_one_image ;

            APIResult r = await KScsTools.screenshot(r1);

            if (r.result == 0)
            {
                KCrpThread.AddToCount(r1);
            }
            else {
                // When the entity carries no count, the record reports "0" rather than leaving the
                // field empty.
                KNCrp_RoomHCInterface item = new KNCrp_RoomHCInterface
                {
                    room_id = r1.key,
                    room_name = r1.key,
                    count = r1.count.HasValue?r1.count.ToString():"0",
                    id = "",
                    img_raw_url = r1.pic,
                    img_analyse_url = r1.pic2,
                    analyse_time = UsKDateTools.UsToolsGetNow(),
                };
                // FirstOrDefault takes the first entry with a matching id; with no match,
                // room_name keeps the room id assigned above.
                var room = KScsTools._crpconfig.roomlist.FirstOrDefault(d => d.roomid == item.room_id);
                if (room != null)
                {
                    item.room_name = room.roomname;
                }
                KCrpThread.AddToUploadQueue(item);
            }

            string sR = r.result == 0?"成功":"失败";
            UsKLogTools.D("截图结果:" + sR +",key=" + r1.key + ",time="+roominfo.time, null);
            if (r.result != 0)
            {
                // The failure reason is logged as a second line, and only when the result is
                // non-zero.
                UsKLogTools.D("截图结果:" + sR + ",key=" + r1.key + ",原因=" + r.msg, null);
            }
            return r;
        }
   
        /// <summary>
        /// Analyses a captured screenshot and stores the elapsed analysis time, in seconds, in
        /// r1.time. The entity is cached only on success, but a room record is queued for upload
        /// whatever the outcome.
        /// </summary>
        public static async System.Threading.Tasks.Task KSceenShot_Count_In(KCrpEntity_Response r1)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            APIResult r = await KScsTools.screenshot_count_file(r1);

            stopwatch.Stop();
            r1.time = stopwatch.Elapsed.TotalSeconds;

            if (r.result == 0)
            {
                KCrpCacheTools.AddData(r1);
            }


            KNCrp_RoomHCInterface item = new KNCrp_RoomHCInterface
            {
                room_id = r1.key,
                room_name = r1.key,
                count = r1.count.HasValue?r1.count.ToString():"0",
                id = "",
                img_raw_url = r1.pic,
                img_analyse_url = r1.pic2,
                analyse_time = UsKDateTools.UsToolsGetNow(),
            };
            var room = KScsTools._crpconfig.roomlist.FirstOrDefault(e => e.roomid == item.room_id);
            if (room != null)
            {
                item.room_name = room.roomname;
            }
            KCrpThread.AddToUploadQueue(item);

            string sR = r.result == 0?"成功":"失败";
            // F3 prints three decimals, so 1.23456 seconds appears as 1.235; the count prints as
            // empty when absent.
            UsKLogTools.D(string.Format("分析图片:{0},key={1},count={2},截图时长={3:F3}s,分析时长={4:F3}s"
            , sR,r1.key,r1.count.HasValue?r1.count.ToString():"",r1.timeshot,r1.time), null);
        }
        
        /// <summary>
        /// Serializes the whole list to JSON once and POSTs it to the roomhcadd API with the
        /// configured token in the query string. It makes up to five attempts and sleeps one second
        /// after every failed attempt, including the last, blocking the calling thread. It returns
        /// true whatever the attempts produced.
        /// </summary>
        public static bool KSceenShotUpload(List<KNCrp_RoomHCInterface> roominfo)
        {
       
            string sUrl = KScsTools._crpconfig.conn.basic_mmu_url + "/api/kother/roomhcadd?token=" + KScsTools._crpconfig.conn.token;

            string data = UsKJSONTools.SerializeObjectV2(roominfo,false,true,false);

		for (int i=0;i<5;i++){
			
            KAPIResult r = UsKHttpTools.UsHTTPSend_In(sUrl, data,  UsHTTPMethod.HTTP_POST ,new UsHTTPPara(){
                method = UsHTTP_Used_Method.POST,
                TimeOut = 30
            });
            if(r.result == 0){
                break;
            }else{
                System.Threading.Thread.Sleep(1000);
            }
            }

            return true;
        }
       
        /// <summary>
        /// Prunes the save folder using retain_days from the configuration. It then refreshes used
        /// space, yesterday's growth and free space, where free space is totalspace minus
        /// usedspace, and saves them. Any exception is logged with this method's name.
        /// </summary>
        public static void KDeleteDayFile() 
        {
            string sPath = KScsRunTools.getsavepath();
            sPath = UsKMapPath.UsPath(sPath);
            int retain_days =KCrpConfigTools._crp2config.retain_days;

            KScsRunTools.KSceenShot_Log(string.Format("删除{0}天的文件", retain_days));

            try
            {
                KDeleteDayFile(sPath, retain_days);
                KCrpConfigSizeTools._crpsizeconfig.usedspace = KGetDirFileSize(sPath);
                KCrpConfigSizeTools._crpsizeconfig.lastdaygrow = KGetDirTimeFileSize(sPath,UsKDateTools.Now().AddDays(-1));
                KCrpConfigSizeTools._crpsizeconfig.freespace = KCrpConfigSizeTools._crpsizeconfig.totalspace - KCrpConfigSizeTools._crpsizeconfig.usedspace;
                KCrpConfigSizeTools.SaveConfig(KCrpConfigSizeTools._crpsizeconfig);
            }
            catch (Exception ee) {
                UsKLogTools.E(System.Reflection.MethodBase.GetCurrentMethod().Name, ee);
            }

        }
        
        /// <summary>
        /// Same pruning with the day count parsed from a string through Ext_ToInt; the size
        /// statistics are not refreshed here.
        /// </summary>
        public static void KDeleteDayFileApi(string day)
        {
            string sPath = KScsRunTools.getsavepath();
            sPath = UsKMapPath.UsPath(sPath);

            try
            {
                KDeleteDayFile(sPath, day.Ext_ToInt());
            }
            catch (Exception ee)
            {
                UsKLogTools.E(System.Reflection.MethodBase.GetCurrentMethod().Name, ee);
            }

        }
        
        /// <summary>
        /// Recursively deletes files whose creation time is older than now minus retain_days. For
        /// example, with 7 at 10:00 on the 15th the cutoff is 10:00 on the 8th, so time of day
        /// matters. Every error is swallowed, so callers never see a failure.
        /// </summary>
        public static void KDeleteDayFile(string path,int retain_days)
        {
            try
            {
                if (!Directory.Exists(path))
                    return;

                // A retain_days of 0 puts the cutoff at the current moment, and a negative value
                // puts it in the future; either way, almost every file qualifies.
                DateTime cutoffDate = UsKDateTools.Now().AddDays(-retain_days);

                // 删除文件
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        FileInfo info = new FileInfo(file);
                        if (info.CreationTime < cutoffDate)
                        {
                            // Attributes are reset to Normal first so that read-only files can
                            // also be deleted.
                            info.Attributes = FileAttributes.Normal;
                            info.Delete();
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }

                // 删除空目录（从深层往上删）
                foreach (string dir in Directory
                    .GetDirectories(path, "*", SearchOption.AllDirectories)
                    .OrderByDescending(d => d.Length)) // 深层先处理
                {
                    try
                    {
                        // Ordering by path length, longest first, puts each subfolder ahead of its
                        // parent. A parent emptied earlier in this loop is therefore also removed,
                        // while the root folder itself is never in the list and is kept.
                        if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                        {
                            Directory.Delete(dir);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Returns the total size in bytes of all files below path, as a double. It returns 0 when
        /// the folder is missing or cannot be listed, and files that fail to read are skipped.
        /// </summary>
        public static double KGetDirFileSize(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return 0;

                long size = 0;

                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        FileInfo info = new FileInfo(file);
                        size += info.Length;
                    }
                    catch
                    {
                        // ignore
                    }
                }

                return size;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Sums only files whose creation date falls on dnow's calendar date; the caller passes now
        /// minus one day, so this measures yesterday's growth.
        /// </summary>
        public static double KGetDirTimeFileSize(string path,DateTime dnow)
        {
            try
            {
                if (!Directory.Exists(path))
                    return 0;

                long size = 0;

                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        FileInfo info = new FileInfo(file);
             
                        // Comparing .Date drops the time of day, so any file created at any hour
                        // of that day counts.
                        if (info.CreationTime.Date == dnow.Date) {
                            
                            size += info.Length;

                        }
                      
                    }
                    catch
                    {
                        // ignore
                    }
                }

                return size;
            }
            catch
            {
                return 0;
            }
        }

        
        /// <summary>
        /// Captures and counts in a single call. On success it copies the returned counts and
        /// picture URLs into the record and posts it immediately. On failure nothing is uploaded
        /// and only a log line is written. iNumber prefixes the log as a zero-padded sequence, for
        /// example 7 becomes "007".
        /// </summary>
        public static async System.Threading.Tasks.Task<APIResult> KSceenShotInV2(HC_Run_RoomInfo roominfo,int iNumber = 0)
        {
            KCrpEntity_Response r1 = new KCrpEntity_Response { 
                key = roominfo.roomId,
                intype = 0,
                rtype = 1,
                save_one = 0,
                vkey = roominfo.roomId,
                vtype = 2,
                vtypeIn = ScreenShot_Type.KCrp_YummyLab,
                rtype_url = 1
            };

            r1.save_one = KCrpConfigTools._crp2config.is_save_one_image ;

            APIResult r = await KScsTools.screenshot_count(r1);


            // Prefilled from the request entity with count "0"; these values are reported only if
            // the success branch below overwrites them.
            KNCrp_RoomHCInterface item = new KNCrp_RoomHCInterface
            {
                room_id = r1.key,
                room_name = r1.key,
                count = "0",
                id = "",
                img_raw_url = r1.pic,
                img_analyse_url = r1.pic2,
                analyse_time = UsKDateTools.UsToolsGetNow(),
            };
            var room = KScsTools._crpconfig.roomlist.FirstOrDefault(e => e.roomid == item.room_id);
            if (room != null)
            {
                item.room_name = room.roomname;
            }


            if (r.result == 0)
            {
                // r1 is replaced by the entity carried in r.data, so later fields such as cameraid
                // in the log come from the analysed result.
                r1 = (KCrpEntity_Response)r.data;
                item.img_raw_url = r1.pic;
                item.img_analyse_url = r1.pic2;
                item.count = r1.count.HasValue ? r1.count.ToString() : "0";
                item.list = r1.list;
                item.countf = r1.countf;
                item.countu = r1.countu;
                item.countp = r1.countp;
                await KSceenShot_Upload(item);
            }

            string sR = r.result == 0?"成功":"失败";
            string sNumber = iNumber.ToString("D3");
            if (r.result != 0)
            {
                UsKLogTools.D(sNumber+".人数查询:" + sR + ",教室编号=" + PrintFormat(r1.key)  
                + ",摄像头编号=" + PrintFormat(r1.cameraid) +",时间="+roominfo.time + ",原因=" + r.msg, null);
            }else{
                UsKLogTools.D(sNumber+".人数查询:" + sR + ",教室编号=" + PrintFormat(r1.key) + ",摄像头编号=" + PrintFormat(r1.cameraid) 
                + ",时间=" + roominfo.time  + ",人数=" + item.count, null);
            }
            return r;
        }
      
        /// <summary>
        /// Right-aligns keys in four columns for log output: null or empty becomes four spaces,
        /// "12" becomes "  12", and longer keys are returned unchanged.
        /// </summary>
        public static string PrintFormat(string sKey)
        {
            if(string.IsNullOrEmpty(sKey)) {
                sKey = "";
            }
            return sKey.PadLeft(4);
        }

        /// <summary>
        /// Wraps one record in a list and calls KSceenShotUpload synchronously, so retries and
        /// sleeps happen before this returns. The reply always has result 0, whatever the upload
        /// did.
        /// </summary>
        public static async System.Threading.Tasks.Task<APIResult> KSceenShot_Upload(KNCrp_RoomHCInterface roominfo) {

            List<KNCrp_RoomHCInterface> roominfos = new List<KNCrp_RoomHCInterface>();
            roominfos.Add(roominfo);
            
            KSceenShotUpload(roominfos);
            return new APIResult {
                result = 0,
                msg = "上报成功"
            };

        }
    }


}
