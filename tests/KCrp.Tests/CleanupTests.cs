/*
 * Tests the removal of old capture images, both by the delete thread that KCrpThread.SetRoomInfo
 * starts and by KCrpRunTools.KDeleteDayFileApi. The constructor wipes the image folder and Dispose
 * hands the threads an empty config, so each test starts and ends clean. Image writes a
 * zero-filled file of a given size in a day folder and backdates its creation time.
 */
using System;
using System.IO;
using Us.Standard.Ext;
using Us.Standard.UsTools;
using Xunit;

namespace KCrp.Tests;

public class CleanupTests : IDisposable
{
    private static readonly string Images = UsKMapPath.UsPath(KScsRunTools.getsavepath());

    public CleanupTests()
    {
        if (Directory.Exists(Images)) Directory.Delete(Images, true);
    }

    public void Dispose() => KCrpThread.SetRoomInfo(new KNCrp_Config());

    private static string Image(string day, string name, int size, int ageDays)
    {
        string path = Path.Combine(Images, day, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, new byte[size]);
        // Age is set through the creation time, which is what the tests use to make a file old.
        File.SetCreationTime(path, DateTime.Now.AddDays(-ageDays));
        return path;
    }

    [Fact]
    public void The_delete_thread_removes_old_images_and_emptied_folders_saves_the_space_figures_and_stops_before_a_new_one_starts()
    {
        string old = Image("20261101", "a.jpg", 100, 10);
        string oldBesideFresh = Image("20261209", "b.jpg", 100, 10);
        string yesterday = Image("20261209", "c.jpg", 500, 1);
        string today = Image("20261210", "d.jpg", 1000, 0);
        string saved = UsKMapPath.UsPath("/usconfig/KVCS_Config_SpaceInfo.json");
        if (File.Exists(saved)) File.Delete(saved);
        // Cleared so the test can see the thread write today's date here afterwards.
        KCrpConfigSizeTools._crpsizeconfig.last_delete_day = "";
        var config = new KNCrp_Config { server_is_run = 1, retain_days = 7 };
        KCrpConfigTools._crp2config = config;

        KCrpThread.SetRoomInfo(config);

        StandIn.Until(() => File.Exists(saved), 10);
        Assert.False(File.Exists(old));
        Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
        Assert.False(File.Exists(oldBesideFresh));
        Assert.True(File.Exists(yesterday) && File.Exists(today));
        var space = ExtConfigTools.KVCS_Config_SpaceInfo();
        Assert.Equal(UsKDateTools.UsToolsGetDateNow(0, UsDateToolsFormat.YMD), space.last_delete_day);
        // 1500 is the two files kept (500 + 1000 bytes), and 500 is the file from one day ago.
        Assert.Equal(1500, space.usedspace);
        Assert.Equal(500, space.lastdaygrow);
        Assert.Equal(space.totalspace - 1500, space.freespace);

        // Split gives one more piece than there are matches. A second SetRoomInfo must therefore
        // log exactly one more stop of the delete thread.
        int stopped = HeadcountTests.Log().Split("删除文件线程已停止").Length;
        KCrpThread.SetRoomInfo(config);
        Assert.Equal(stopped + 1, HeadcountTests.Log().Split("删除文件线程已停止").Length);
    }

    [Fact]
    public void Deletedayfile_deletes_what_is_older_than_the_days_given_and_a_missing_folder_is_no_error()
    {
        // Runs while the image folder does not exist (the constructor removed it), which must not
        // throw.
        KCrpRunTools.KDeleteDayFileApi("2");

        string older = Image("20261207", "a.jpg", 10, 3);
        string newer = Image("20261209", "b.jpg", 10, 1);

        // With "2", the 3-day-old file goes and the 1-day-old file stays.
        KCrpRunTools.KDeleteDayFileApi("2");

        Assert.False(File.Exists(older));
        Assert.True(File.Exists(newer));
    }
}
