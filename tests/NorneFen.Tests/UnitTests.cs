/*
 * Tests DpFileManager and DpSef on their own. MoveToFolder adds a timestamp to each name, keeps
 * the extension and drops files that do not exist. DoLoop marks only the .json files of a queued
 * pool as processed.
 */
using NorneFen;
using Xunit;

public class UnitTests
{
    [Fact]
    public void MoveToFolderTimestampsNamesAndLeavesOutWhatCannotMove()
    {
        var home = TestData.NewHome();
        var from = TestData.Folder(home, "out");
        var to = TestData.Folder(home, "processing");
        File.WriteAllText(from + "inv.xml", "x");
        File.WriteAllText(from + "noext", "y");
        var manager = new DpFileManager(to, to, to, null);

        // The true flag adds the timestamp before the extension; missing.xml cannot move and is
        // left out, so two names come back.
        var moved = manager.MoveToFolder(new DpFilePool(new[] { from + "inv.xml", from + "noext", from + "missing.xml" }), to, true);

        Assert.Equal(2, moved.FileList.Length);
        Assert.Matches(@"/processing/inv \d{4}-\d\d-\d\d \d\d-\d\d-\d\d-\d{3}\.xml$", moved.FileList[0]);
        Assert.Matches(@"/processing/noext \d{4}-\d\d-\d\d \d\d-\d\d-\d\d-\d{3}$", moved.FileList[1]);
        Assert.All(moved.FileList, f => Assert.True(File.Exists(f)));
        Assert.Empty(Directory.GetFiles(from));
    }

    [Fact]
    public void DpSefReportsTheJsonFilesOfAQueuedPoolAsProcessed()
    {
        var pool = new DpFilePool(new[] { "a.json", "b.xml" });
        var sef = new DpSef("key", null);
        // The pool is only queued here; DoLoop does the marking.
        sef.SubmitFilePoolRequest(pool);
        sef.DoLoop();
        Assert.True(pool.IsProcessed("a.json"));
        Assert.False(pool.IsProcessed("b.xml"));
    }
}
