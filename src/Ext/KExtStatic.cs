/*
 * Holds shared static values: the ffmpeg command name and the cutoff time for rtsp logging.
 */
using System;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    public class KExtStatic
    {
        public KExtStatic()
        {

        }

        /// <summary>
        /// A bare command name, so finding the executable is left to the process environment.
        /// </summary>
        public static string ffmpeg = "ffmpeg";

        /// <summary>
        /// rtsp 日志开关开启日期
        /// </summary>
        public static DateTime rtsp_log_time = (DateTime)"2099-12-31 23:59:59".Ext_ToDateTime();
    }
}
