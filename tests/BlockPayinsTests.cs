/*
 * Uploads small comma-separated pay-in files through the import page of a signed-in session. The
 * tests then check the page's alerts, the grid of unmatched codes, the debug trace file and the
 * rows stored in Trans_NSDLBlockPayins. Every test opens its own session at PagePath. The debug
 * test removes its setting in a finally block, so later tests in the shared site collection run
 * without it.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace BackOffice.Tests;

[Collection("site")]
public class BlockPayinsTests
{
    const string PagePath = "/management/Import/NSDLBlockPayins.aspx";

    [Fact]
    public async Task UploadImportsKnownIsinsAndListsTheUnknownOne()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        // Three rows go in. The seeded data knows the codes of the first two but not the third, so
        // two rows are stored and only the third code is listed as missing.
        await b.Upload("OFDSelectFile", "payins.txt", "BP001,INE009A01021,100,2026123\nBP001,INE467B01029,50,2026123\nBP002,INE999Z01011,10,2026123\n", new() { ["BtnSave"] = "Import" });
        Assert.Contains("alert('2 block pay-in record(s) imported.')", b.Page);
        Assert.Contains("HideShowGrid('1')", b.Page);
        Assert.Contains("INE999Z01011", b.Text("GvMissingProducts"));
        Assert.DoesNotContain("INE009A01021", b.Text("GvMissingProducts"));
        Assert.Equal(2L, Site.Scalar("select count(*) from Trans_NSDLBlockPayins where BlockPayin_ClientID = 'BP001' and BlockPayin_SegmentID = '5'"));
    }

    [Fact]
    public async Task DebugStateWritesTheCallText()
    {
        // The setting is turned on only here. The finally block below deletes every global
        // settings row, so other tests see that table empty.
        Site.Sql("insert into tbl_master_globalSettings values ('5', 'GS_DEBUGSTATE', 1)");
        try
        {
            var folder = Path.Combine(Site.Root, "src/management/ExportFiles/ServerDebugging");
            // Counted before the upload because earlier runs may have left trace files in the
            // folder.
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            var b = await Browser.SignedIn("comm", PagePath);
            await b.Upload("OFDSelectFile", "debug.txt", "BP003,INE009A01021,5,1\n", new() { ["BtnSave"] = "Import" });
            // The newest file by write time is taken as the one this upload wrote.
            var written = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTime).Last();
            Assert.Equal(before + 1, Directory.GetFiles(folder).Length);
            Assert.Matches(new Regex("^exec Import_NSDLBlockPayins @Module='BlockPayins', @FilePath='.*debug.txt', @ModifyUser='\\d+', @SegmentID='5'$"), File.ReadAllText(written));
        }
        finally
        {
            Site.Sql("delete from tbl_master_globalSettings");
        }
    }

    [Fact]
    public async Task AFileOfAnotherTypeOrThatCannotBeReadIsRefused()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        await b.Upload("OFDSelectFile", "payins.aspx", "BP004,INE009A01021,5,1\n", new() { ["BtnSave"] = "Import" });
        Assert.Contains("alert('Only .csv or .txt files can be imported.')", b.Page);
        Assert.False(File.Exists(Path.Combine(Site.Root, "src/Import/payins.aspx")));
        // The extension is accepted but the quantity is not numeric, so the whole file is refused
        // and no row for this client is stored.
        await b.Upload("OFDSelectFile", "payins.csv", "BP004,INE009A01021,five,1\n", new() { ["BtnSave"] = "Import" });
        Assert.Contains("alert('Can not be imported.')", b.Page);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_NSDLBlockPayins where BlockPayin_ClientID = 'BP004'"));
    }

    [Fact]
    public async Task PostWithoutFileImportsNothing()
    {
        var before = Site.Scalar("select count(*) from Trans_NSDLBlockPayins");
        var b = await Browser.SignedIn("comm", PagePath);
        // An empty file name and empty content is what a browser posts when no file was chosen.
        await b.Upload("OFDSelectFile", "", "", new() { ["BtnSave"] = "Import" });
        Assert.DoesNotContain("imported.')", b.Page);
        Assert.Equal(before, Site.Scalar("select count(*) from Trans_NSDLBlockPayins"));
    }
}
