/*
 * Grabs a single frame from a live RTMP stream into an image file by running the ffmpeg executable
 * as a child process. GenerateThumbnailAsync builds the stream address from the configured local
 * server IP and the hook request's app and stream names, then hands it to CaptureWithFFmpegAsync.
 * That method quotes both paths with QuoteArgument, waits up to 5 seconds, and logs success, a
 * timeout or the tail of ffmpeg's error output instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using Us.Standard.UsTools;

namespace Us.Standard.Ext;

public class KVcsThumbnail
    {
        /// <summary>
        /// The address is built before the try, so a null body or request throws to the caller;
        /// only failures during the capture are caught and logged here.
        /// </summary>
        public static async Task GenerateThumbnailAsync(SrsHookRequestBody body,string sPath)
        {
            // RTMP流地址
            var streamUrl = "rtmp://"+KVcsRtspService._config.srs_local_ip+"/"+ body.request.App+"/"+body.request.Stream;
            try
            {
                await CaptureWithFFmpegAsync(streamUrl, sPath);
            }
            catch (Exception ex)
            {
                UsKLogTools.D("GenerateThumbnailAsync", ex);
            }


        }

        static async Task CaptureWithFFmpegAsync(string input, string output)
        {
            // 添加超时
            string arguments = $"-rw_timeout 5000000 -i {QuoteArgument(input)} -vframes 1 -q:v 2 -y {QuoteArgument(output)}";

            // ffmpeg's -rw_timeout is given in microseconds, so 5000000 caps a stalled network
            // read at 5 seconds; -vframes 1 writes one frame and -y overwrites an existing file at
            // the output path.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "ffmpeg",
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();

                // 异步读取 + 带超时等待
                var stderrTask = process.StandardError.ReadToEndAsync();
                var stdoutTask = process.StandardOutput.ReadToEndAsync();

                // WaitForExit with a timeout blocks the current thread for up to 5 seconds even
                // though the method is async.
                bool exited = process.WaitForExit(5000); // 5秒超时

                if (!exited)
                {
                    try { process.Kill(); } catch { }
                    UsKLogTools.W($"[截图] FFmpeg超时(5秒)，已强制Kill: input={input}", null);
                    // Returns without awaiting the read tasks or checking ExitCode; the finally
                    // block still disposes the process.
                    return;
                }

                // 读取完整输出（WaitForExit之前必须异步读取，否则大量输出时会死锁）
                var stderr = await stderrTask;
                await stdoutTask; // 丢弃stdout

                if (process.ExitCode == 0)
                {
                    UsKLogTools.D($"[截图] 截图成功: output={output}", null);
                }
                else
                {
                    UsKLogTools.W($"[截图] FFmpeg异常退出: ExitCode={process.ExitCode}, input={input}", null);
                    // 截取stderr最后几行用于定位原因
                    var errorLines = stderr.Split('\n');
                    int start = Math.Max(0, errorLines.Length - 3);
                    // Keeps at most the last three pieces of the split. For output a\nb\nc\n the
                    // split gives a, b, c and an empty string, so start is 1 and the result is "b
                    // | c |" after Trim: effectively two real lines.
                    string errorSummary = string.Join(" | ", errorLines[start..]).Trim();
                    if (!string.IsNullOrEmpty(errorSummary))
                    {
                        UsKLogTools.W($"[截图] FFmpeg错误摘要: {errorSummary}", null);
                    }
                }
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"[截图] CaptureWithFFmpegAsync异常: input={input}, Error={ex.Message}", null);
            }
            finally
            {
                try { process.Dispose(); } catch { }
            }
        }

        /// <summary>
        /// 将参数加引号并转义，防止参数注入
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int slashes = 0;
            // Backslashes are kept literal unless they precede a double quote. A run of n
            // backslashes before a quote becomes 2n+1, so the quote stays literal, and a trailing
            // run is doubled so it does not escape the closing quote. For input a\"b the result is
            // "a\\\"b" with three backslashes before the quote; for c:\dir\ it is "c:\dir\\"; null
            // or empty gives a bare pair of quotes.
            foreach (char c in value ?? "")
            {
                if (c == '\\') { slashes++; continue; }
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
                slashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', slashes * 2);
            return sb.Append('"').ToString();
        }


    }
