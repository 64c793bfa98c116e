using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Us.Standard.Ext;
using Xunit;

namespace KCrp.Tests;

public class VideoTests
{
    /// <summary>
    /// Returns client ids in the stub's order, so the array asserts below check both which clients
    /// remain and their order.
    /// </summary>
    private static string[] Clients(StandIn srs)
    {
        using var http = new HttpClient();
        using var doc = JsonDocument.Parse(http.GetStringAsync(srs.Url + "/api/v1/clients").Result);
        return doc.RootElement.GetProperty("clients").EnumerateArray().Select(c => c.GetProperty("id").GetString()).ToArray();
    }

    [Fact]
    public async Task The_cleaner_confirms_a_zombie_stream_on_a_later_round_kicks_its_viewers_and_keeps_its_publisher()
    {
        string streams = Path.GetTempFileName();
        // vid-2's publisher p2 is marked inactive, which makes it the zombie; vid-1 is healthy.
        File.WriteAllText(streams, """
            {"streams":[{"id":"vid-1","name":"healthy","clients":[{"id":"p1","publish":true},{"id":"v1"},{"id":"v2"},{"id":"v3"}]},
                        {"id":"vid-2","name":"zombie","clients":[{"id":"p2","publish":true,"active":false},{"id":"v4"},{"id":"v5"}]}]}
            """);
        using var srs = StandIn.Python("srs.py", streams);
        KVcsRtspService._config = new KRtspServerConfig { srs_local_ip = "127.0.0.1", port_flv = srs.Port };
        string[] all = { "p1", "v1", "v2", "v3", "p2", "v4", "v5" };

        // The first round removes nothing, as the assert below shows: all seven clients remain.
        await KVcsClearTools.DoCleanAsync();
        Assert.Equal(all, Clients(srs));

        await Task.Delay(TimeSpan.FromSeconds(30));
        await KVcsClearTools.DoCleanAsync();
        // all[..5] is p1, v1, v2, v3 and p2, so only the zombie's viewers v4 and v5 are gone, and
        // its publisher stays.
        Assert.Equal(all[..5], Clients(srs));
    }

    [Fact]
    public async Task A_thumbnail_comes_from_a_live_stream_and_none_from_a_silent_server_without_hanging()
    {
        // ffmpeg loops a still image as an FLV stream with a keyframe every 5 frames and serves it
        // as RTMP on the port, at live/cam, to one client.
        using var camera = new StandIn(port => ["ffmpeg", "-loglevel", "error", "-loop", "1", "-i", "/usr/lib/python3/dist-packages/skimage/data/astronaut.png",
            "-c:v", "flv1", "-g", "5", "-f", "flv", "-listen", "1", $"rtmp://127.0.0.1:{port}/live/cam"]);
        var body = new SrsHookRequestBody { request = new SrsHookRequest { App = "live", Stream = "cam" } };
        string thumbnail = Path.Combine(Directory.CreateTempSubdirectory("thumb").FullName, "cam.jpg");
        // Here srs_local_ip carries the port as well, because the stream is read straight from the
        // camera.
        KVcsRtspService._config = new KRtspServerConfig { srs_local_ip = $"127.0.0.1:{camera.Port}" };

        await KVcsThumbnail.GenerateThumbnailAsync(body, thumbnail);

        Assert.True(File.Exists(thumbnail));

        // Connections to this listener complete but are never accepted or answered, so thumbnail
        // generation must give up by itself, in under 10 s with no file.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        KVcsRtspService._config.srs_local_ip = $"127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}";
        var watch = Stopwatch.StartNew();

        await KVcsThumbnail.GenerateThumbnailAsync(body, thumbnail + ".none.jpg");

        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.False(File.Exists(thumbnail + ".none.jpg"));
        silent.Stop();
    }

    [Fact]
    public void StopProcess_ends_a_child_with_SIGINT_and_kills_one_that_ignores_it()
    {
        using var sleeper = Process.Start("sleep", "30");
        KvcsSendCtrl.StopProcess(sleeper);
        // .NET reports a process ended by a signal as 128 plus the signal number: 130 for SIGINT,
        // 137 for SIGKILL below.
        Assert.Equal(128 + 2, sleeper.ExitCode);

        var start = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true };
        start.ArgumentList.Add("-c");
        start.ArgumentList.Add("import signal, time; signal.signal(signal.SIGINT, signal.SIG_IGN); print('ready', flush=True); time.sleep(30)");
        using var stubborn = Process.Start(start);
        // Waiting for "ready" ensures SIGINT is already ignored before StopProcess runs, so the
        // expected 137 really comes from the kill.
        Assert.Equal("ready", stubborn.StandardOutput.ReadLine());
        KvcsSendCtrl.StopProcess(stubborn);
        Assert.Equal(128 + 9, stubborn.ExitCode);
    }
}
