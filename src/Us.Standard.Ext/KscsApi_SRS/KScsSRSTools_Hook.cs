/*
 * Data shapes for SRS hook traffic: SrsHookRequest maps the callback JSON fields through explicit
 * property names, SrsHookRequestBody wraps it with a method, a video type and optional RTSP
 * parameters or room id, and SrsApiResponse carries a numeric code with an optional payload.
 */
using System;
using System.Text.Json.Serialization;
using Us.Core.FrameWork.Utils;

namespace Us.Standard.Ext
{
    public class SrsStreamInfo
    {
        /// <summary>
        /// Nullable, so a JSON body without a publish field deserializes to null, which stays
        /// distinct from an explicit false.
        /// </summary>
        [JsonPropertyName("publish")] public bool? Publish { get; set; }
        [JsonPropertyName("clients")] public int Clients { get; set; }
    }

    public class SrsApiResponse
    {
        public int code { get; set; }
        // 通用字段：用object?类型，同时用[JsonIgnore]让序列化时跳过null的data
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object? data { get; set; } = null;
    }

    public class SrsHookRequestBody
    {
        /// <summary>
        /// request, type and vtype have no JsonPropertyName, so they bind by their C# names, unlike
        /// the attributed properties of SrsHookRequest.
        /// </summary>
        public SrsHookRequest request { get; set; }
        public SrsMethod type { get; set; }
        public SrsVideoType vtype { get; set; }
        public KRtspParaIn? rtspParaIn { get; set; } = null; // 可选，rtsp参数
        public string? roomid { get; set; } = null;
    }

    public class SrsHookRequest
    {
        [JsonPropertyName("action")] public string Action { get; set; } = string.Empty;
        [JsonPropertyName("client_id")] public string ClientId { get; set; } = string.Empty;
        [JsonPropertyName("ip")] public string Ip { get; set; } = string.Empty;
        [JsonPropertyName("vhost")] public string Vhost { get; set; } = string.Empty;
        [JsonPropertyName("app")] public string App { get; set; } = string.Empty;
        [JsonPropertyName("stream")] public string Stream { get; set; } = string.Empty;
        [JsonPropertyName("param")] public string Param { get; set; } = string.Empty;
    }
}
