/*
 * Runs a background loop that polls the SRS HTTP API and disconnects viewers from streams whose
 * publisher is inactive while more than two clients remain. StartClearStream starts the loop once;
 * each round DoCleanAsync lists streams through GetAllStreamsAsync, fetches each detail through
 * GetStreamDetailAsync and classifies it with ParseStreamDetail. The static _suspiciousStreams
 * dictionary, keyed by stream name, keeps across rounds the first time a stream looked suspicious,
 * and a stream still suspicious 30 or more seconds later goes to KickAllClientsOfStreamAsync,
 * which deletes each non-publisher client. The helpers log failures and return an empty, null,
 * false or non-suspicious result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    public class KVcsClearTools
    {
        /// <summary>
        /// Stays 0 until the first StartClearStream call; Interlocked.CompareExchange flips it to 1
        /// atomically, so even concurrent callers start only one loop.
        /// </summary>
        private static int _started = 0;
        /// <summary>
        /// A private nested type holding just the id and name from the stream list; inside this
        /// class it hides the public SrsStreamInfo of the same namespace.
        /// </summary>
        private class SrsStreamInfo
        {
            public string Id { get; set; } = "";
            public string Name { get; set; } = "";
        }

        /// <summary>
        /// The wait runs after each round finishes, so round starts are 30 seconds plus one round's
        /// duration apart.
        /// </summary>
        private const int CLEAN_INTERVAL_MS = 30_000;
        /// <summary>
        /// Set as HttpClient.Timeout for every request in a round; an expired request surfaces as
        /// TaskCanceledException, which the helpers catch and log.
        /// </summary>
        private const int HTTP_TIMEOUT_S = 10;

        /// <summary>
        /// Rebuilt on every round from KVcsRtspService._config over plain HTTP; every API path
        /// below is appended to this base.
        /// </summary>
        public static string GetSrsApiUrl()
        {
            return
            $"http://{KVcsRtspService._config.srs_local_ip}:{KVcsRtspService._config.port_flv}";
        }

        /// <summary>
        /// 嫌疑名单：记录首次被判定为嫌疑的时间
        /// Key: StreamName，Value: 首次嫌疑时间
        /// 连续嫌疑超过SUSPICIOUS_CONFIRM_SECONDS后才确认为僵尸流
        /// </summary>
        private static readonly Dictionary<string, DateTime> _suspiciousStreams = new Dictionary<string, DateTime>();

        /// <summary>确认为僵尸流所需的持续秒数</summary>
        private const int SUSPICIOUS_CONFIRM_SECONDS = 30;

        /// <summary>
        /// 对外暴露的启动方法，由 Program.cs 调用一次
        /// </summary>
        public static void StartClearStream()
        {
            // 防止被多次调用，只允许第一次真正启动
            if (Interlocked.CompareExchange(ref _started, 1, 0) != 0)
            {
                // 已经启动过，直接返回
                UsKLogTools.D("[僵尸流清理] 服务已在运行，跳过重复启动");
                return;
            }


            UsKLogTools.D($"[僵尸流清理] 服务启动，清理间隔={CLEAN_INTERVAL_MS / 1000}秒，确认时间={SUSPICIOUS_CONFIRM_SECONDS}秒");
            // The loop is started without being awaited, so the caller does not block, and the
            // task runs for the life of the process because the loop has no exit.
            _ = Task.Run(async () =>
            {
                // 等待 SRS 完全初始化
                await Task.Delay(5000);

                // Each round's exceptions are caught and logged, so one failed round never stops
                // later ones.
                while (true)
                {
                    try
                    {
                        await DoCleanAsync();
                    }
                    catch (Exception ex)
                    {
                        UsKLogTools.E($"[僵尸流清理] 本轮清理异常: {ex.Message}");
                    }

                    await Task.Delay(CLEAN_INTERVAL_MS);
                }
            });
        }
        public static async Task DoCleanAsync()
        {

            string srsApiUrl = GetSrsApiUrl();
            UsKLogTools.D($"[僵尸流清理] ===== 开始本轮清理，SRS={srsApiUrl} =====");

            // One client per round, shared by every request in that round and disposed when
            // DoCleanAsync returns.
            using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(HTTP_TIMEOUT_S) };

            // ── 第1步：获取全量流列表 ──────────────────────────────
            var allStreams = await GetAllStreamsAsync(httpClient, srsApiUrl);
            // An empty list also comes back when the listing call fails or times out, so such a
            // round clears every pending suspicion as well.
            if (allStreams.Count == 0)
            {
                UsKLogTools.D($"[僵尸流清理] 当前无任何流，本轮结束");
                _suspiciousStreams.Clear(); // 无流时清空嫌疑名单
                return;
            }
            UsKLogTools.D($"[僵尸流清理] 共发现 {allStreams.Count} 条流，开始逐一检查");

            // ── 第2步：逐一评估健康度 ─────────────────────────────
            int cleanedCount = 0;
            int suspiciousCount = 0;
            int healthyCount = 0;

            // Streams are handled one after another; an exception for one stream is logged by the
            // catch below and leaves its suspicion entry as it was.
            foreach (var stream in allStreams)
            {
                try
                {
                    // 获取流详情
                    var detailJson = await GetStreamDetailAsync(httpClient, srsApiUrl, stream.Id);
                    // Null also covers non-404 errors and timeouts; the stream is then skipped
                    // without touching its suspicion entry, and the entry survives the pruning at
                    // the end of the round because the stream's name is still listed.
                    if (detailJson == null) continue; // 404，流已自然消失

                    // 解析判断是否健康
                    var parseResult = ParseStreamDetail(detailJson, stream.Name);

                    // A healthy reading resets the timer completely, so a stream must be
                    // suspicious in consecutive rounds with no healthy reading between them to be
                    // confirmed.
                    if (!parseResult.IsSuspicious)
                    {
                        // 健康流：若曾进入嫌疑名单则移除（稳定性过滤：网络抖动恢复）
                        if (_suspiciousStreams.ContainsKey(stream.Name))
                        {
                            _suspiciousStreams.Remove(stream.Name);
                            UsKLogTools.D($"[僵尸流清理] 流已恢复健康，移出嫌疑名单: Name={stream.Name}");
                        }
                        else
                        {
                            UsKLogTools.D($"[僵尸流清理] 流健康，跳过: Name={stream.Name}");
                        }
                        healthyCount++;
                        continue;
                    }
                    else
                    {
                        // ── 稳定性过滤：必须连续多轮嫌疑才确认清理 ──

                        // 未在嫌疑名单中 = 第一次发现
                        if (!_suspiciousStreams.ContainsKey(stream.Name))
                        {
                            // UTC timestamps keep the elapsed-time check free of local clock
                            // shifts such as daylight saving changes.
                            _suspiciousStreams[stream.Name] = DateTime.UtcNow;
                            suspiciousCount++;
                            UsKLogTools.W($"[僵尸流清理] 发现嫌疑流（首次），等待下轮确认: Name={stream.Name}, 原因={parseResult.SuspiciousReason}");
                            continue;
                        }

                        // 已在嫌疑名单中 = 连续嫌疑
                        var firstSuspiciousTime = _suspiciousStreams[stream.Name];
                        // The timestamp is taken before the 30-second wait, so a stream found
                        // suspicious in two consecutive rounds reaches the 30-second threshold on
                        // the second one.
                        var suspiciousSeconds = (DateTime.UtcNow - firstSuspiciousTime).TotalSeconds;

                        if (suspiciousSeconds < SUSPICIOUS_CONFIRM_SECONDS)
                        {
                            suspiciousCount++;
                            UsKLogTools.W($"[僵尸流清理] 嫌疑流持续中，等待确认: " +
                                $"Name={stream.Name}, 已持续={suspiciousSeconds:F0}秒/{SUSPICIOUS_CONFIRM_SECONDS}秒, " +
                                $"原因={parseResult.SuspiciousReason}");
                            continue;
                        }

                        // 已持续30秒 = 确认僵尸流 → 下线所有观众
                        UsKLogTools.W($"[僵尸流清理] 确认僵尸流，执行清理: " +
                            $"Name={stream.Name}, 持续={suspiciousSeconds:F0}秒, " +
                            $"原因={parseResult.SuspiciousReason}");

                        // Only the stream's non-publisher clients are disconnected; the call
                        // reports nothing back, so the stream counts as cleaned whether or not any
                        // DELETE succeeded.
                        await KickAllClientsOfStreamAsync(httpClient, srsApiUrl, stream.Id, stream.Name);

                        // With the entry removed, a stream that is still suspicious next round is
                        // recorded as new and must wait another 30 seconds before a second kick.
                        _suspiciousStreams.Remove(stream.Name);
                        cleanedCount++;
                    }
                }
                catch (Exception ex)
                {
                    UsKLogTools.E($"[僵尸流清理] 处理流异常: Name={stream.Name}, Id={stream.Id}, Error={ex.Message}");
                }
            }

            // ── 清理已离开的流：从嫌疑名单中移除已消失的流 ──
            var allStreamNames = new HashSet<string>();
            // Holds the names of every listed stream, including ones skipped or failed above, so
            // only streams missing from the listing are pruned.
            allStreams.ForEach(s => allStreamNames.Add(s.Name));
            var toRemove = new List<string>();
            // Removals go into a separate list, so the dictionary is not changed while its Keys
            // are being enumerated.
            foreach (var key in _suspiciousStreams.Keys)
            {
                if (!allStreamNames.Contains(key))
                {
                    toRemove.Add(key);
                }
            }
            toRemove.ForEach(k =>
            {
                _suspiciousStreams.Remove(k);
                UsKLogTools.D($"[僵尸流清理] 流已消失，移出嫌疑名单: Name={k}");
            });

            UsKLogTools.D($"[僵尸流清理] ===== 本轮结束，" +
                $"健康={healthyCount}条，嫌疑观察中={suspiciousCount}条，清理={cleanedCount}条 =====");
        }

        /// <summary>
        /// 踢出某个流下的所有观众连接（观众被踢出即会自然断开流，无需单独关闭推流端）
        /// </summary>
        private static async Task KickAllClientsOfStreamAsync(HttpClient httpClient, string srsApiUrl, string streamId, string streamName)
        {
            try
            {
                // SRS API: GET /api/v1/clients?stream_id=xxx 获取该流下所有客户端
                var response = await httpClient.GetAsync($"{srsApiUrl}/api/v1/clients?stream_id={streamId}");
                if (!response.IsSuccessStatusCode)
                {
                    UsKLogTools.E($"[僵尸流清理] 获取客户端列表失败: Name={streamName}, HTTP={response.StatusCode}");
                    return;
                }

                var json = await response.Content.ReadAsStringAsync();
                // The document is disposed when the method ends; a body with no top-level clients
                // property is treated as having no clients.
                using var doc = JsonDocument.Parse(json);

                // 定位 clients 数组（动态 schema）
                if (!doc.RootElement.TryGetProperty("clients", out var clientsNode))
                {
                    UsKLogTools.D($"[僵尸流清理] 该流无客户端: Name={streamName}");
                    return;
                }

                // 收集所有需要踢出的客户端 ID
                var kickList = new List<string>();
                var skipList = new List<string>();

                // EnumerateArray throws if clients is not a JSON array; the outer catch then logs
                // it, and no one is kicked.
                foreach (var client in clientsNode.EnumerateArray())
                {
                    // SrsClient 字段名是 id（小写），不是 client_id
                    var clientId = client.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "";
                    if (string.IsNullOrEmpty(clientId))
                        continue;

                    // 判断是否是推流端：publish=true 的客户端是该流的推流端
                    bool isPublisher = client.TryGetProperty("publish", out var pub)
                                       && pub.ValueKind == JsonValueKind.True;

                    // 推流端跳过，不要断其他正常流的推流
                    if (isPublisher)
                    {
                        skipList.Add(clientId);
                        UsKLogTools.D($"[僵尸流清理] 跳过推流端（保护其他流）: Name={streamName}, ClientId={clientId}");
                        continue;
                    }

                    // Only a publish value of JSON true marks a publisher, so a missing, false or
                    // non-boolean publish makes the client a viewer to be kicked.
                    kickList.Add(clientId);
                    UsKLogTools.D($"[僵尸流清理] 准备踢出观众: Name={streamName}, ClientId={clientId}");
                }

                UsKLogTools.W($"[僵尸流清理] 客户端统计: Name={streamName}, " +
                    $"观众={kickList.Count}个(踢), 推流端={skipList.Count}个(跳过)");

                // When there are only publishers, or no clients with an id, no DELETE is sent.
                if (kickList.Count == 0)
                {
                    UsKLogTools.D($"[僵尸流清理] 无观众需要踢出: Name={streamName}");
                    return;
                }

                // 逐一踢出观众（只踢观众，不踢推流端）
                int successCount = 0;
                foreach (var clientId in kickList)
                {
                    try
                    {
                        // DELETEs run one after another, and the inner catch also receives
                        // per-request timeouts, so the remaining clients are still tried after one
                        // fails.
                        var delResponse = await httpClient.DeleteAsync($"{srsApiUrl}/api/v1/clients/{clientId}");
                        if (delResponse.IsSuccessStatusCode)
                        {
                            UsKLogTools.D($"[僵尸流清理] 踢出观众成功: Name={streamName}, ClientId={clientId}");
                            successCount++;
                        }
                        else
                        {
                            var body = await delResponse.Content.ReadAsStringAsync();
                            UsKLogTools.E($"[僵尸流清理] 踢出观众失败: Name={streamName}, " +
                                $"ClientId={clientId}, HTTP={delResponse.StatusCode}, Body={body}");
                        }
                    }
                    catch (Exception ex)
                    {
                        UsKLogTools.E($"[僵尸流清理] 踢出观众异常: ClientId={clientId}, Error={ex.Message}");
                    }
                }

                UsKLogTools.W($"[僵尸流清理] 踢出完成: Name={streamName}, " +
                    $"成功={successCount}/{kickList.Count}个观众");
            }
            catch (TaskCanceledException)
            {
                // Reached only on a timeout of the clients listing, because DELETE timeouts are
                // already caught inside the loop.
                UsKLogTools.E($"[僵尸流清理] 获取客户端列表超时: Name={streamName}");
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[僵尸流清理] 踢出所有客户端异常: Name={streamName}, Error={ex.Message}");
            }
        }

        /// <summary>
        /// 调用 SRS API 获取全量流列表
        /// </summary>
        private static async Task<List<SrsStreamInfo>> GetAllStreamsAsync(HttpClient httpClient, string srsApiUrl)
        {
            // Returned with whatever it holds on any failure, so to DoCleanAsync a failed call
            // looks the same as having no streams.
            var result = new List<SrsStreamInfo>();

            try
            {
                var response = await httpClient.GetAsync($"{srsApiUrl}/api/v1/streams");
                if (!response.IsSuccessStatusCode)
                {
                    UsKLogTools.E($"[僵尸流清理] 获取流列表失败: HTTP {response.StatusCode}");
                    return result;
                }

                var json = await response.Content.ReadAsStringAsync();
                using var doc = JsonDocument.Parse(json);

                if (!doc.RootElement.TryGetProperty("streams", out var streams))
                {
                    UsKLogTools.D($"[僵尸流清理] 流列表为空");
                    return result;
                }

                foreach (var stream in streams.EnumerateArray())
                {
                    // Entries need a non-empty id to be kept, while the name may be empty; a
                    // non-string id or name makes GetString throw, and the catch then returns only
                    // the entries added before that point.
                    var id = stream.TryGetProperty("id", out var idProp) ? idProp.GetString() ?? "" : "";
                    var name = stream.TryGetProperty("name", out var nameProp) ? nameProp.GetString() ?? "" : "";
                    if (!string.IsNullOrEmpty(id))
                    {
                        result.Add(new SrsStreamInfo { Id = id, Name = name });
                    }
                }

                UsKLogTools.D($"[僵尸流清理] 流列表获取成功，共 {result.Count} 条");
            }
            catch (TaskCanceledException)
            {
                UsKLogTools.E($"[僵尸流清理] 获取流列表超时");
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[僵尸流清理] 获取流列表异常: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// 调用 SRS API 获取单条流详情，流已消失时返回 null
        /// </summary>
        private static async Task<string?> GetStreamDetailAsync(HttpClient httpClient, string srsApiUrl, string streamId)
        {
            try
            {
                var response = await httpClient.GetAsync($"{srsApiUrl}/api/v1/streams/{streamId}");
                // 404 is checked before the general success test, so a vanished stream is logged
                // at debug level rather than as an error; both paths return null.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    UsKLogTools.D($"[僵尸流清理] 流已自然消失: Id={streamId}");
                    return null;
                }
                if (!response.IsSuccessStatusCode)
                {
                    UsKLogTools.E($"[僵尸流清理] 获取流详情失败: Id={streamId}, HTTP={response.StatusCode}");
                    return null;
                }
                // Returns the raw body text, and ParseStreamDetail does the parsing.
                return await response.Content.ReadAsStringAsync();
            }
            catch (TaskCanceledException)
            {
                UsKLogTools.E($"[僵尸流清理] 获取流详情超时: Id={streamId}");
                return null;
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[僵尸流清理] 获取流详情异常: Id={streamId}, Error={ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// 调用 SRS API 踢出单个客户端
        /// </summary>
        private static async Task<bool> KickClientAsync(HttpClient httpClient, string srsApiUrl, string clientId, string streamName)
        {
            // Returns true only for a 2xx reply; failures, timeouts and other exceptions are
            // logged and return false instead of throwing.
            try
            {
                var response = await httpClient.DeleteAsync($"{srsApiUrl}/api/v1/clients/{clientId}");
                if (response.IsSuccessStatusCode)
                {
                    UsKLogTools.D($"[僵尸流清理] 踢出成功: Name={streamName}, ClientId={clientId}");
                    return true;
                }
                var body = await response.Content.ReadAsStringAsync();
                UsKLogTools.E($"[僵尸流清理] 踢出失败: Name={streamName}, ClientId={clientId}, HTTP={response.StatusCode}, Body={body}");
                return false;
            }
            catch (TaskCanceledException)
            {
                UsKLogTools.E($"[僵尸流清理] 踢出客户端超时: ClientId={clientId}");
                return false;
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[僵尸流清理] 踢出客户端异常: ClientId={clientId}, Error={ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 解析流详情 JSON，提取判断是否健康所需的关键字段
        /// 
        /// 【判断逻辑】
        /// 嫌疑条件（同时满足）：
        ///   1. publish.active == false  → 推流端已断开（收不到媒体源码）
        ///   2. clients > 2              → 在线人数超过正常范围
        /// 
        /// 排除场景（不判定嫌疑）：
        ///   - publish.active == false 且 clients <= 2 → 正常过渡/无人观看状态
        ///   - publish.active == true                  → 推流正常，无论人数多少
        /// </summary>
        private static StreamParseResult ParseStreamDetail(string streamInfoJson, string streamName)
        {
            // Starts as not suspicious, so any parsing exception leaves the stream treated as
            // healthy.
            var result = new StreamParseResult();

            try
            {
                // A body wrapped as a stream object and a bare stream object are read the same
                // way.
                using var doc = JsonDocument.Parse(streamInfoJson);

                // 有 stream 包装器时取其内容，否则直接使用根节点
                var sNode = doc.RootElement.TryGetProperty("stream", out var temp) ? temp : doc.RootElement;

                // 解析 publish 节点：active=false 表示推流已断开
                bool publishActive = true;
                string publishClientId = "";
                // If the publish object or its active field is missing, publishActive stays true
                // and the stream is healthy; GetBoolean on a non-boolean active value throws into
                // the catch below.
                if (sNode.TryGetProperty("publish", out var publish))
                {
                    if (publish.TryGetProperty("active", out var active))
                    {
                        publishActive = active.GetBoolean();
                    }
                    if (publish.TryGetProperty("cid", out var pcid))
                    {
                        publishClientId = pcid.GetString() ?? "";
                    }
                }

                // 解析 clients 字段（动态Schema的顶层数字）
                int clients = 0;
                // A missing clients field counts as 0; a non-integer value makes GetInt32 throw,
                // which also leaves the stream marked healthy.
                if (sNode.TryGetProperty("clients", out var clientsProp))
                {
                    clients = clientsProp.GetInt32();
                }

                // ─── 判断逻辑 ─────────────────────────────────────
                // 判断条件：推流端断开 且 人数超过2人
                bool isPublishDisconnected = !publishActive;
                bool isClientsOverTwo = clients > 2;
                // For example, active=false with clients=3 is suspicious, while active=false with
                // clients=2, or active=true with clients=50, is healthy.
                bool isSuspicious = isPublishDisconnected && isClientsOverTwo;

                // The reason text is logged here, and DoCleanAsync logs it again when the stream
                // is suspicious.
                var reason = isSuspicious
                    ? $"推流已断开 且 在线人数={clients}人(>2)"
                    : $"健康 [publishActive={publishActive}, clients={clients}]";
                UsKLogTools.D($"[僵尸流清理] 评估 Name={streamName}: " +
                    $"publishActive={publishActive}, cid={publishClientId}, clients={clients} " +
                    $"=> 嫌疑={isSuspicious}, 原因=[{reason}]");

                result.IsSuspicious = isSuspicious;
                result.PublishClientId = publishClientId;
                result.SuspiciousReason = reason;
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[僵尸流清理] JSON解析失败: Name={streamName}, Error={ex.Message}");
                result.IsSuspicious = false;
            }

            return result;
        }

        /// <summary>
        /// Holds the outcome of one evaluation: the suspicion flag, the publisher's cid taken from
        /// the detail, and a reason string for logging.
        /// </summary>
        private class StreamParseResult
        {
            public bool IsSuspicious { get; set; } = false;
            public string PublishClientId { get; set; } = "";
            public string SuspiciousReason { get; set; } = "";
        }
    }
}
