// Stand-in for the maker's framework (Us.Standard.UsTools), which we do not have: only the members
// this service calls, written from its callers, each doing the real work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Us.Core.FrameWork;
using Us.Standard.UsTools.UsFile;

namespace Us.Standard.UsTools.UsFile
{
    public static class UsKFileTools
    {
        /// <summary>文件不存在时返回 null</summary>
        public static string UsReadText(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        public static void UsWriteText(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}

namespace Us.Standard.UsTools
{
    public static class UsKLogTools
    {
        private static readonly object _lock = new object();

        public static void D(string msg, Exception ex = null) => Write("D", msg, ex);
        public static void W(string msg, Exception ex = null) => Write("W", msg, ex);
        public static void E(string msg, Exception ex = null) => Write("E", msg, ex);

        private static void Write(string level, string msg, Exception ex)
        {
            var now = DateTime.Now;
            string line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {msg}{(ex == null ? "" : " " + ex)}{Environment.NewLine}";
            lock (_lock)
            {
                Console.Write(line);
                string path = UsKMapPath.UsPath($"/log/{now:yyyy-MM-dd}.log");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line);
            }
        }
    }

    public enum UsDateToolsFormat { YMD }

    public static class UsKDateTools
    {
        public static DateTime Now() => DateTime.Now;

        public static string UsToolsGetNow() => Now().ToString("yyyy-MM-dd HH:mm:ss");

        public static string UsToolsGetDateNow(int days, UsDateToolsFormat format) => Now().AddDays(days).ToString("yyyy-MM-dd");
    }

    public static class UsKJSONTools
    {
        private static readonly JsonSerializerOptions _read = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
        };

        public static T DeserializeObject<T>(string json) => JsonSerializer.Deserialize<T>(json, _read);

        public static string SerializeObject(object obj, bool indented) => SerializeObjectV2(obj, indented, false, false);

        public static string SerializeObjectV2(object obj, bool indented, bool ignoreNull, bool camelCase)
        {
            return JsonSerializer.Serialize(obj, new JsonSerializerOptions
            {
                WriteIndented = indented,
                DefaultIgnoreCondition = ignoreNull ? JsonIgnoreCondition.WhenWritingNull : JsonIgnoreCondition.Never,
                PropertyNamingPolicy = camelCase ? JsonNamingPolicy.CamelCase : null,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            });
        }
    }

    public enum UsHTTPMethod { Get, Post, HTTP_POST, Bank }

    public enum UsHTTP_Used_Method { POST }

    public class UsHTTPPara
    {
        public UsHTTP_Used_Method method { get; set; }
        /// <summary>秒</summary>
        public int TimeOut { get; set; }
    }

    public static class UsKHttpTools
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>2xx：result=0，msg=返回内容；否则 result 非 0，msg 为原因</summary>
        public static KAPIResult UsHTTPSend_In(string url, string data, UsHTTPMethod method, UsHTTPPara para = null)
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(para?.TimeOut > 0 ? para.TimeOut : 100));
                using var req = new HttpRequestMessage(method == UsHTTPMethod.Get ? HttpMethod.Get : HttpMethod.Post, url);
                if (req.Method == HttpMethod.Post)
                {
                    req.Content = new StringContent(data ?? "", Encoding.UTF8, "application/json");
                }
                using var res = _client.Send(req, cts.Token);
                string body = new StreamReader(res.Content.ReadAsStream(cts.Token)).ReadToEnd();
                if (res.IsSuccessStatusCode)
                {
                    return new KAPIResult { result = 0, msg = body };
                }
                return new KAPIResult { result = (int)res.StatusCode, msg = $"HTTP {(int)res.StatusCode} {body}" };
            }
            catch (Exception e)
            {
                return new KAPIResult { result = -1, msg = e.Message };
            }
        }
    }

    public static class UsKHttpToolsV2
    {
        public static KAPIResult UsHTTPSend(string url, string data, UsHTTPMethod method) => UsKHttpTools.UsHTTPSend_In(url, data, method);
    }

    public static class UsKCacheTools
    {
        private static readonly ConcurrentDictionary<string, (object value, DateTime end)> _cache = new ConcurrentDictionary<string, (object, DateTime)>();

        public static T UsGetCache<T>(string key) where T : class
        {
            return _cache.TryGetValue(key, out var item) && item.end > DateTime.Now ? item.value as T : null;
        }

        public static void UsSetCache(string key, object value, int minutes) => _cache[key] = (value, DateTime.Now.AddMinutes(minutes));
    }

    public static class UsKMapPath
    {
        /// <summary>站点路径（/usconfig/x.json）映射到程序所在目录下</summary>
        public static string UsPath(string sitePath) => Path.Combine(AppContext.BaseDirectory, sitePath.TrimStart('/', '\\'));
    }

    public static class UsKStringExtensions
    {
        public static DateTime? Ext_ToDateTime(this string s) => DateTime.TryParse(s, out var d) ? d : null;

        public static int Ext_ToInt(this string s) => int.TryParse(s, out var i) ? i : 0;

        public static List<string> Ext_SplitList(this string s, string separator)
        {
            return s.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public static string Ext_IsDBNull(this string s) => s ?? "";
    }
}
