/*
 * Captures one frame from a room's first student camera with an ffmpeg child process and can then
 * send that image to the CrpCore counting server. KSceenShotIn fills the picture path, camera id
 * and capture time on the caller's KCrpEntity_Response. KSceenShot_CountIn_File reads the picture
 * from that path and adds the counts and the analysed-image path. KSceenShot_CountIn runs the two
 * steps in order and stops after a failed capture. Every method returns an APIResult with result
 * -1 and a msg on failure, or result 0 with data set to the same, updated r1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    /// <summary>
    /// 截图（ffmpeg）与人数分析（CrpCore）
    /// CrpCore 接口：POST {crp.url}/api/crp/count，{"image":"base64"}
    /// 返回 {"code":0,"count":n,"list":[[x,y,w,h]],"image":"分析图 base64"} 或 {"code":非0,"msg":"原因"}
    /// </summary>
    public class KScsRunTools
    {
        /// <summary>
        /// Limit in seconds for one ffmpeg capture; when it is reached, KSceenShotIn stops the
        /// process and returns -1 with this number in the message.
        /// </summary>
        private const int FFMPEG_TIMEOUT_S = 15;

        public static void KSceenShot_Log(string msg)
        {
            UsKLogTools.D("[KCrp] " + msg);
        }

        /// <summary>图片目录（站点路径）</summary>
        public static string getsavepath()
        {
            return "/upload/kcrp";
        }

        /// <summary>
        /// 截取教室学生摄像头一帧
        /// </summary>
        public static async Task<APIResult> KSceenShotIn(KCrpEntity_Response r1)
        {
            APIResult r = new APIResult() { result = -1 };

            // Fails when the room key is not in the camera dictionary or has no student camera.
            // When a room has several student cameras, only the first one is used.
            if (!KScsTools._crpconfig.dict.TryGetValue(r1.key, out var video) || video.student.Count == 0)
            {
                r.msg = "教室没有摄像头";
                return r;
            }
            var camera = video.student[0];
            r1.cameraid = camera.id;

            var now = UsKDateTools.Now();
            // With save_one == 1 each capture overwrites one file named after the key. Otherwise a
            // time suffix keeps captures apart, for example key "r1" at 08:30:15.123 gives
            // "r1_083015123.jpg" in that day's yyyyMMdd folder.
            string sName = r1.save_one == 1 ? r1.key : r1.key + "_" + now.ToString("HHmmssfff");
            r1.pic = $"{getsavepath()}/{now:yyyyMMdd}/{sName}.jpg";
            string sFile = UsKMapPath.UsPath(r1.pic);
            // Creates the day folder before the capture, because ffmpeg does not create missing
            // output folders.
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));

            var sw = Stopwatch.StartNew();
            var startInfo = new ProcessStartInfo(KExtStatic.ffmpeg)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            // -y lets ffmpeg overwrite an existing file, which the save_one name needs. -frames:v
            // 1 writes a single frame and -q:v 2 sets high JPEG quality. ArgumentList passes each
            // value as one argument, so a camera URL with spaces or quotes is not split.
            foreach (var arg in new[] { "-y", "-loglevel", "error", "-i", camera.url, "-frames:v", "1", "-q:v", "2", sFile })
            {
                startInfo.ArgumentList.Add(arg);
            }

            using (var process = Process.Start(startInfo))
            {
                // Reading stderr starts before the wait, so a full pipe cannot block ffmpeg. The
                // task is awaited only when the capture fails.
                var stderr = process.StandardError.ReadToEndAsync();
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(FFMPEG_TIMEOUT_S));
                    // On timeout the token makes WaitForExitAsync throw but does not end ffmpeg,
                    // so the catch stops it explicitly.
                    await process.WaitForExitAsync(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    KvcsSendCtrl.StopProcess(process);
                    r.msg = $"ffmpeg 超时({FFMPEG_TIMEOUT_S}秒)";
                    return r;
                }
                // Capture time in seconds from just before ffmpeg starts until it exits. It is set
                // on r1 even when the checks below then fail.
                r1.timeshot = sw.Elapsed.TotalSeconds;
                // A zero exit code alone is not trusted; the JPEG must also exist.
                if (process.ExitCode != 0 || !File.Exists(sFile))
                {
                    r.msg = $"ffmpeg 截图失败:{(await stderr).Trim()}";
                    return r;
                }
            }

            r.result = 0;
            r.data = r1;
            return r;
        }

        /// <summary>
        /// 截图后分析人数
        /// </summary>
        public static async Task<APIResult> KSceenShot_CountIn(KCrpEntity_Response r1)
        {
            APIResult r = await KSceenShotIn(r1);
            if (r.result != 0)
            {
                return r;
            }
            // Counts the picture that the capture has just written to r1.pic.
            return await KSceenShot_CountIn_File(r1);
        }

        /// <summary>
        /// 已截图的图片 r1.pic 交给 CrpCore 分析人数
        /// </summary>
        public static async Task<APIResult> KSceenShot_CountIn_File(KCrpEntity_Response r1)
        {
            APIResult r = new APIResult() { result = -1 };
            var crp = KScsTools._crpconfig.crp;
            if (crp == null)
            {
                r.msg = "没有启用的人数分析服务器";
                return r;
            }

            // The whole image file is read into memory as base64 inside a JSON body {"image":
            // ...}.
            string data = UsKJSONTools.SerializeObject(new { image = KExtTools.ToBase64FromFile(UsKMapPath.UsPath(r1.pic)) }, false);
            // The HTTP helper is synchronous, so it runs on the thread pool to keep this method
            // asynchronous. The request has a 30-second timeout.
            KAPIResult k = await Task.Run(() => UsKHttpTools.UsHTTPSend_In(crp.url + "/api/crp/count", data, UsHTTPMethod.Post, new UsHTTPPara()
            {
                method = UsHTTP_Used_Method.POST,
                TimeOut = 30
            }));
            // There are two failure levels: transport or HTTP status failures in k, then a
            // non-zero code in CrpCore's own reply.
            if (k.result != 0)
            {
                r.msg = "人数分析失败:" + k.msg;
                return r;
            }

            var res = UsKJSONTools.DeserializeObject<KCrpCore_Response>(k.msg);
            if (res.code != 0)
            {
                r.msg = "人数分析失败:" + res.msg;
                return r;
            }
            // The counts are nullable and stay null when CrpCore leaves them out. list is passed
            // through unchanged as raw JSON.
            r1.count = res.count;
            r1.list = res.list;
            r1.countf = res.countf;
            r1.countu = res.countu;
            r1.countp = res.countp;
            // Replaces the extension with "_a.jpg", for example "/upload/kcrp/d/r1.jpg" minus
            // ".jpg" (4 characters) gives "/upload/kcrp/d/r1_a.jpg". The analysed image therefore
            // sits beside the raw one.
            r1.pic2 = r1.pic[..^Path.GetExtension(r1.pic).Length] + "_a.jpg";
            KExtTools.SaveBase64ImageToFile(res.image, UsKMapPath.UsPath(r1.pic2));

            r.result = 0;
            r.data = r1;
            return r;
        }

        /// <summary>
        /// Shape of CrpCore's JSON reply. Only code and msg are read on failure; the rest is copied
        /// onto r1 on success.
        /// </summary>
        private class KCrpCore_Response
        {
            public int code { get; set; }
            public string msg { get; set; }
            public int? count { get; set; }
            public object list { get; set; }
            public int? countf { get; set; }
            public int? countu { get; set; }
            public int? countp { get; set; }
            public string image { get; set; }
        }
    }
}
