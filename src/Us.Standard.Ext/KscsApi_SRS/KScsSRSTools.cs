/*
 * Holds one camera source's identity and its playback address for each protocol, each defaulting
 * to an empty string rather than null.
 */
using System;


namespace Us.Standard.Ext
{

    public class CameraSource
    {
        public string SourceId { get; set; } = string.Empty;
        public string SourceName { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string RtspUrl { get; set; } = string.Empty;
        public string RtmpUrl { get; set; } = string.Empty;
        public string FlvUrl { get; set; } = string.Empty;
        public string M3u8Url { get; set; } = string.Empty;
        public string WebrtcUrl { get; set; } = string.Empty;
    }
}
