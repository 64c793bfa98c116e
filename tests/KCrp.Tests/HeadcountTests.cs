using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Us.Standard.Ext;
using Us.Standard.UsTools;
using Xunit;

namespace KCrp.Tests;

/// <summary>Two rooms' cameras (one face, two faces), the counting server and the platform.</summary>
public sealed class HeadcountFixture : IDisposable
{
    public const string Token = "T0k";
    /// <summary>
    /// A fresh temporary folder per fixture, removed in Dispose together with the images.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("kcrp").FullName;
    public readonly string Records;
    public readonly StandIn Crp, Mmu;

    public HeadcountFixture()
    {
        Records = Path.Combine(Dir, "records.jsonl");
        StandIn.Ffmpeg("-i", "/usr/lib/python3/dist-packages/skimage/data/astronaut.png", Path.Combine(Dir, "one.png"));
        // Feeding the one image twice into hstack puts it beside itself, giving a picture with two
        // faces.
        StandIn.Ffmpeg("-i", Path.Combine(Dir, "one.png"), "-filter_complex", "[0][0]hstack=inputs=2", Path.Combine(Dir, "two.png"));
        Crp = StandIn.Python("crpcore.py");
        Mmu = StandIn.Python("mmu.py", Token, Records);
    }

    public void Dispose()
    {
        Crp.Dispose();
        Mmu.Dispose();
        Directory.Delete(Dir, true);
    }
}

public class HeadcountTests : IClassFixture<HeadcountFixture>, IDisposable
{
    private readonly HeadcountFixture _f;

    public HeadcountTests(HeadcountFixture f)
    {
        _f = f;
        // The fixture is shared by the whole class, so each test empties the records file first.
        File.WriteAllText(f.Records, "");
    }

    public void Dispose() => KCrpThread.SetRoomInfo(new KNCrp_Config());

    /// <summary>r1 and r2 have cameras, r3 has none; all three are in the room list.</summary>
    private async Task Configure(string token)
    {
        // In the $$ raw string, {{...}} is interpolated and single braces stay literal JSON. The
        // camera URLs point at the PNG files, which ffmpeg reads as a one-frame source.
        var config = UsKJSONTools.DeserializeObject<KRtspServerConfig_Odata_CRP>($$"""
            {"oserver":[{"server_type_enum":0,"isenable":1,"url":"{{_f.Crp.Url}}"}],
             "kweb":{"iop_camera_student_id":"c1,c2"},
             "conn":{"basic_mmu_url":"{{_f.Mmu.Url}}","token":"{{token}}"},
             "videolist":[{"id":"c1","roomid":"r1","url":"{{_f.Dir}}/one.png"},{"id":"c2","roomid":"r2","url":"{{_f.Dir}}/two.png"}],
             "roomlist":[{"roomid":"r1","roomname":"101","rbuilding":"A"},{"roomid":"r2","roomname":"102","rbuilding":"A"},
                         {"roomid":"r3","roomname":"103","rbuilding":"A"}]}
            """);
        Assert.Equal(0, (await KScsTools.kiop_config(config)).result);
    }

    private static void Start(int runOnce, string date, string time, params string[] rooms)
    {
        // work_count 2 lets two captures run at once, and runOnce chooses between an immediate run
        // and the schedule.
        var config = new KNCrp_Config { server_is_run = 1, work_count = 2, is_start_run_once = runOnce, retain_days = 7 };
        config.times.Add(new KNCrp_Config_Times
        {
            date = { date },
            time = { time },
            room = rooms.Select(r => new KNCrp_Config_Room { roomId = r }).ToList(),
        });
        // The config is stored in KCrpConfigTools and also handed to the threads.
        KCrpConfigTools._crp2config = config;
        KCrpThread.SetRoomInfo(config);
    }

    private List<JsonElement> Records() =>
        File.ReadAllLines(_f.Records).Where(l => l != "").Select(l => JsonDocument.Parse(l).RootElement).ToList();

    private static string Count(JsonElement record) => record.GetProperty("count").GetString();

    internal static string Log()
    {
        // Opened with FileShare.ReadWrite so reading does not fail while the logger has the file
        // open for appending.
        using var stream = new FileStream(UsKMapPath.UsPath($"/log/{DateTime.Now:yyyy-MM-dd}.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    [Fact]
    public async Task Run_once_reports_each_room_with_its_count_and_images_logs_the_room_without_camera_and_passes_over_an_empty_id()
    {
        await Configure(HeadcountFixture.Token);

        // The empty room id is expected to be passed over, and r3 has no camera, so it is logged
        // as failed as building+name/id ("A103/r3").
        Start(1, "2000-01-01", "0", "", "r1", "r2", "r3");

        StandIn.Until(() => Records().Count == 2 && Log().Contains("失败的教室列表：A103/r3"), 60);
        var records = Records().ToDictionary(r => r.GetProperty("room_id").GetString());
        Assert.Equal("1", Count(records["r1"]));
        Assert.Equal("2", Count(records["r2"]));
        Assert.Equal("102", records["r2"].GetProperty("room_name").GetString());
        // The two entries in list match the two faces in two.png.
        Assert.Equal(2, records["r2"].GetProperty("list").GetArrayLength());
        foreach (var record in records.Values)
        {
            Assert.True(File.Exists(UsKMapPath.UsPath(record.GetProperty("img_raw_url").GetString())));
            Assert.True(File.Exists(UsKMapPath.UsPath(record.GetProperty("img_analyse_url").GetString())));
        }
    }

    [Fact]
    public async Task A_scheduled_time_reached_by_the_schedule_thread_reports_the_room()
    {
        await Configure(HeadcountFixture.Token);
        // Waits until the second is below 45 so the current HHmm is still valid when the 5-second
        // scan reaches it.
        KCrpThread.ScanIntervalSeconds = 5;
        while (DateTime.Now.Second >= 45) Thread.Sleep(500);
        var now = DateTime.Now;

        Start(0, now.ToString("yyyy-MM-dd"), now.ToString("HHmm"), "r2");

        StandIn.Until(() => Records().Count == 1, 45);
        Assert.Equal("2", Count(Records()[0]));
    }

    [Fact]
    public async Task Capture_then_count_goes_through_the_count_thread_for_rooms_counted_at_once_and_a_room_without_camera_reports_zero()
    {
        await Configure(HeadcountFixture.Token);
        // Starts the threads with no rooms, so only the captures requested below are counted.
        Start(0, "2000-01-01", "0");

        Assert.Equal(0, (await KCrpRunTools.KSceenShotIn_Obj(new HC_Run_RoomInfo { roomId = "r1", time = "00:00" })).result);
        Assert.Equal(0, (await KCrpRunTools.KSceenShotIn_Obj(new HC_Run_RoomInfo { roomId = "r2", time = "00:00" })).result);
        Assert.Equal(-1, (await KCrpRunTools.KSceenShotIn_Obj(new HC_Run_RoomInfo { roomId = "r3", time = "00:00" })).result);

        StandIn.Until(() => Records().Count == 3, 30);
        var records = Records().ToDictionary(r => r.GetProperty("room_id").GetString());
        Assert.Equal("1", Count(records["r1"]));
        Assert.Equal("2", Count(records["r2"]));
        // r3 has no camera, so the capture returns -1, but a record with count 0 is still sent.
        Assert.Equal("0", Count(records["r3"]));
    }

    /// <summary>A room's camera for the batch test: a FIFO in the fixture's folder.</summary>
    private string Fifo(string room) => _f.Dir + "/fifo-" + room;

    /// <summary>The rooms whose camera FIFO an ffmpeg process is reading now.</summary>
    private string[] Reading() =>
        Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit))
            .Select(d => { try { return File.ReadAllText(d + "/cmdline").Split('\0'); } catch (IOException) { return []; } })
            .Where(argv => argv.Length > 1 && argv[0].EndsWith("ffmpeg"))
            .SelectMany(argv => argv).Where(a => a.StartsWith(Fifo(""))).Select(a => a[Fifo("").Length..]).Order().ToArray();

    /// <summary>
    /// The write blocks until ffmpeg opens the FIFO, then gives it one image so that capture can
    /// finish.
    /// </summary>
    private void Feed(string room) => File.WriteAllBytes(Fifo(room), File.ReadAllBytes(_f.Dir + "/one.png"));

    [Fact]
    public async Task A_batch_captures_work_count_rooms_at_once_counts_each_and_a_room_added_while_it_waits_runs_after_it()
    {
        await Configure(HeadcountFixture.Token);
        foreach (var room in new[] { "r3", "r4", "r5" })
        {
            StandIn.Run("mkfifo", Fifo(room));
            // Rooms r3–r5 get FIFO cameras directly in the shared dictionary, replacing r3's lack
            // of a camera.
            KScsTools._crpconfig.dict[room] = new KN_K_Crp_Config_RoomVideoItem { student = { new KN_K_Crp_VideoItem { id = room, url = Fifo(room) } } };
        }
        int from = Log().Length;

        Start(1, "2000-01-01", "0", "r3", "r4", "r5");

        StandIn.Until(() => Reading().Length == 2, 10);
        // The one-second pause checks that r5 does not start while both slots are busy.
        Thread.Sleep(1000);
        Assert.Equal(["r3", "r4"], Reading());
        Feed("r3");
        // Finishing r3 frees a slot, which r5 then takes.
        StandIn.Until(() => Reading().SequenceEqual(["r4", "r5"]), 10);
        var added = new KNCrp_Config { is_start_run_once = 1 };
        added.times.Add(new KNCrp_Config_Times { room = { new KNCrp_Config_Room { roomId = "r2" } } });
        // r2 is added while r4 and r5 still wait. The log must show the batch summary of three,
        // and r2's record arrives as the fourth.
        KCrpThread.StartRunOnce(added);
        Feed("r4");
        Feed("r5");

        // Only the log written since this test began is searched, so summaries from earlier tests
        // do not match.
        StandIn.Until(() => Log()[from..].Contains("执行任务总数：3 个;成功：3 个;失败：0 个;"), 30);
        StandIn.Until(() => Records().Count == 4, 30);
        Assert.Equal("2", Count(Records().Single(r => r.GetProperty("room_id").GetString() == "r2")));
    }

    [Fact]
    public async Task A_refused_token_is_retried_and_no_record_is_kept()
    {
        await Configure("wrong");

        Start(1, "2000-01-01", "0", "r1");

        // The platform prints " 401 " for each refused send. The test waits for five refusals and
        // checks that no record was kept.
        StandIn.Until(() => _f.Mmu.Output.Split(" 401 ").Length - 1 == 5, 30);
        Assert.Empty(Records());
    }

    [Fact]
    public async Task Server_is_run_0_starts_no_capture()
    {
        await Configure(HeadcountFixture.Token);
        var config = new KNCrp_Config { is_start_run_once = 1 };
        config.times.Add(new KNCrp_Config_Times { date = { "2000-01-01" }, time = { "0" }, room = { new KNCrp_Config_Room { roomId = "r1" } } });

        KCrpThread.SetRoomInfo(config);

        Thread.Sleep(3000);
        Assert.Empty(Records());
        // With server_is_run left at 0, nothing runs and no room waits in the queue.
        Assert.Empty(KCrpThread.waitroomidlist);
    }

    [Fact]
    public async Task Capture_and_count_give_the_reason_when_ffmpeg_or_CrpCore_cannot_do_their_part()
    {
        await Configure(HeadcountFixture.Token);
        string note = KScsRunTools.getsavepath() + "/note.jpg";
        Directory.CreateDirectory(UsKMapPath.UsPath(KScsRunTools.getsavepath()));
        File.WriteAllText(UsKMapPath.UsPath(note), "not an image");
        // Points r1's camera at a file that does not exist, so ffmpeg fails and its stderr names
        // the file.
        KScsTools._crpconfig.dict["r1"].student[0].url = _f.Dir + "/missing.png";

        var unreadable = await KScsTools.screenshot(new KCrpEntity_Response { key = "r1", vtype = 2 });
        var refused = await KScsTools.screenshot_count_file(new KCrpEntity_Response { key = "r1", pic = note });
        // A port with no listener, so the request fails to connect and the exception text becomes
        // the message.
        KScsTools._crpconfig.crp.url = "http://127.0.0.1:" + StandIn.FreePort();
        var unreachable = await KScsTools.screenshot_count_file(new KCrpEntity_Response { key = "r1", pic = note });

        Assert.Equal((-1, -1, -1), (unreadable.result, refused.result, unreachable.result));
        Assert.Contains("missing.png", unreadable.msg);
        Assert.Contains("not an image", refused.msg);
        Assert.Contains("Connection refused", unreachable.msg);
    }
}
