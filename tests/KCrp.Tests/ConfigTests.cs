/*
 * Tests config parsing: the schedule list from KCrpThreadTools.ParseConfig and the room/camera
 * config that KScsTools.kiop_config builds and saves. The assembly-wide attribute turns off
 * parallel test runs, because the tests share static config such as KScsTools._crpconfig, the
 * image folder and the log.
 */
using System.Linq;
using System.Threading.Tasks;
using Us.Core.FrameWork.Resources;
using Us.Standard.Ext;
using Us.Standard.UsTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KCrp.Tests;

public class ConfigTests
{
    [Fact]
    public void ParseConfig_formats_times_drops_bad_ones_picks_tid_and_skips_rooms_without_id()
    {
        // "8", "830" and "1420" become 08:00, 08:30 and 14:20, while "2460", "abc" and "12345" are
        // dropped. Room A's tid [1,9] keeps only index 1 of the valid times (08:30), and 9 matches
        // none. " B " is trimmed and takes every time, and the room with an empty id is skipped.
        var config = UsKJSONTools.DeserializeObject<KNCrp_Config>("""
            {"times":[{"time":["8","830","1420","2460","abc","12345"],"date":["2026-12-10"],
              "room":[{"roomId":"A","tid":[1,9]},{"roomId":" B "},{"roomId":""}]}]}
            """);

        var list = KCrpThreadTools.ParseConfig(config);

        Assert.Equal(new[] { "A 08:30", "B 08:00", "B 08:30", "B 14:20" },
            list.Select(t => $"{t.RoomId} {t.Time}"));
        Assert.All(list, t => Assert.Equal("2026-12-10", t.Date));
    }

    [Fact]
    public async Task Kiop_config_keeps_a_config_with_an_enabled_CrpCore_also_without_a_web_section_and_refuses_one_without()
    {
        string body = """
            {"oserver":[{"server_type_enum":0,"isenable":1,"url":"http://127.0.0.1:1"}],
             "kweb":{"iop_camera_student_id":"c1,c2","iop_camera_teacher_id":"t1"},
             "conn":{"basic_mmu_url":"http://127.0.0.1:2","token":"T"},
             "videolist":[{"id":"c1","roomid":"r1"},{"id":"t1","roomid":"r1"},{"id":"c2","roomid":"r2"}],
             "roomlist":[{"roomid":"r1","roomname":"101"}]}
            """;

        // Accepted because the CrpCore entry is enabled. The comma list "c1,c2" and the videolist
        // roomid place c1 in r1 and c2 in r2 as student cameras, and t1 in r1 as the teacher
        // camera.
        var r = await KScsTools.kiop_config(UsKJSONTools.DeserializeObject<KRtspServerConfig_Odata_CRP>(body));

        Assert.Equal(0, r.result);
        var saved = ExtConfigTools.KVCS_Config_Basic();
        Assert.Equal("c1", saved.dict["r1"].student.Single().id);
        Assert.Equal("t1", saved.dict["r1"].teacher.Single().id);
        Assert.Equal("c2", saved.dict["r2"].student.Single().id);
        Assert.Equal("T", KScsTools._crpconfig.conn.token);

        // The same body with the server disabled is refused with the "config not found" text.
        var refused = await KScsTools.kiop_config(UsKJSONTools.DeserializeObject<KRtspServerConfig_Odata_CRP>(body.Replace("\"isenable\":1", "\"isenable\":0")));

        Assert.Equal(-1, refused.result);
        Assert.Equal(KRF_Tools.UsTools_ConfigNotFound, refused.msg);

        // Without the kweb section the config is still saved, but r1 gets no student cameras.
        var noWeb = await KScsTools.kiop_config(UsKJSONTools.DeserializeObject<KRtspServerConfig_Odata_CRP>(body.Replace("{\"iop_camera_student_id\":\"c1,c2\",\"iop_camera_teacher_id\":\"t1\"}", "null")));

        Assert.Equal(0, noWeb.result);
        Assert.Empty(ExtConfigTools.KVCS_Config_Basic().dict["r1"].student);
    }
}
