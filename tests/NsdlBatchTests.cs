/*
 * Drives the depository batch report page as the dp user: it shows a day's summary grid, checks
 * rows, creates a batch file in the new or old layout, and downloads it. Show posts the execution
 * date, and Create builds on it. Create finds the written file through tbl_trans_exportFiles and
 * returns its lines. Tests then check the fixed-width lines and which Trans_nsdlOffline rows
 * received the batch number.
 */
using Xunit;

namespace BackOffice.Tests;

[Collection("site")]
public class NsdlBatchTests
{
    const string PagePath = "/management/report_nsdl.aspx";

    static async Task<Browser> Show(string date)
    {
        var b = await Browser.SignedIn("dp", PagePath);
        // The Show postback fills gridSummary with one row per instruction kind for that date.
        await b.Post(new() { ["txtExecDate"] = date, ["btnshow"] = "Show" });
        return b;
    }

    [Fact]
    public async Task ShowMergesTheInterDepositoryKinds()
    {
        var b = await Show("10-12-2026");
        // The whole grid text, header included, is compared, so any extra row or column fails the
        // test.
        Assert.Equal("Select Execution Date Instruction Type DP Id Quantity 10-12-2026 Market IN300001 100 10-12-2026 Off-Market IN300001 50 "
            + "10-12-2026 Inter-Settlement IN300001 20 10-12-2026 Inter-Depository IN300001 10", b.Text("gridSummary"));
    }

    /// <summary>Checks Market and Off-Market and creates the batch file; returns its lines.</summary>
    static async Task<(Browser, string[])> Create(string date, string batch, string layout)
    {
        var b = await Show(date);
        // ctl02 and ctl03 are the first two data rows of gridSummary. Only these are checked; the
        // rest stay unchecked.
        await b.Post(new() { ["txtbatch"] = batch, ["DropDownList2"] = layout, ["gridSummary$ctl02$chb1"] = "on", ["gridSummary$ctl03$chb1"] = "on", ["btncreate"] = "Create" });
        Assert.Contains("alert('Generated Successfully')", b.Page);
        // The stored path is relative to the src folder under the site root.
        var path = (string)Site.Scalar("select ef_filePath from tbl_trans_exportFiles where ef_batchNumber = '" + batch + "' and ef_fileType = 'Dp Batch' and ef_segId = '7'");
        return (b, File.ReadAllLines(Path.Combine(Site.Root, "src", path)));
    }

    [Fact]
    public async Task CreateInTheNewLayoutWritesTheCheckedTypesAndReleasesTheOthers()
    {
        var (b, lines) = await Create("11-12-2026", "501", "New");
        // The file has a first line, one line per checked row and a last line of totals. The first
        // line ends with 000002, matching the two checked rows.
        Assert.Equal(4, lines.Length);
        Assert.Matches("^0050101000000IN30000120261211\\d+ +000002$", lines[0]);
        Assert.StartsWith("0050102000001001", lines[1]);
        Assert.Contains("INE009A01021000000000000100000", lines[1]);
        Assert.StartsWith("0050102000002002", lines[2]);
        // The total 150000 is 100 + 50, the two checked quantities, followed by three more digits.
        // The first and last amount fields hold it, and the six fields between them are zero.
        Assert.Equal("0050103000000" + "000000000000150000" + string.Concat(Enumerable.Repeat("000000000000000000", 6)) + "000000000000150000", lines[3]);
        // The three unchecked kinds keep a null batch number; only the two checked rows get 501.
        Assert.Equal(3L, Site.Scalar("select count(*) from Trans_nsdlOffline where NsdlOffline_TransactionDate = '2026-12-11' and NsdlOffline_BatchNumber is null and NsdlOffline_TransactionType in (31, 4, 5)"));
        Assert.Equal(2L, Site.Scalar("select count(*) from Trans_nsdlOffline where NsdlOffline_TransactionDate = '2026-12-11' and NsdlOffline_BatchNumber = '501'"));

        await b.Post(new() { ["Download"] = "Download" });
        // Download sends the same file with CRLF endings. Both sides are normalised to LF before
        // comparing.
        Assert.Equal(string.Join("", lines.Select(l => l + "\r\n")).Replace("\r\n", "\n"), (await b.Response.Content.ReadAsStringAsync()).Replace("\r\n", "\n"));
        Assert.Contains("Content-Disposition: attachment;filename=Dp_", b.Response.Content.Headers.ToString());

        (_, lines) = await Create("14-12-2026", "504", "New");
        Assert.StartsWith("0050402000002012", lines[2]);
        // A second date with its own batch gives both of its rows batch 504.
        Assert.Equal("504,504", Site.Scalar("select string_agg(NsdlOffline_BatchNumber, ',') from Trans_nsdlOffline where NsdlOffline_TransactionDate = '2026-12-14'"));
    }

    [Fact]
    public async Task CreateInTheOldLayout()
    {
        var (_, lines) = await Create("12-12-2026", "502", "Old");
        Assert.Equal(4, lines.Length);
        Assert.EndsWith("00002", lines[0]);
        Assert.StartsWith("005020200001001", lines[1]);
        Assert.Contains("INE009A01021000000000100000", lines[1]);
        Assert.StartsWith("005020200002002", lines[2]);
        // The old layout uses 15-digit amount fields, with five zero fields between the two totals
        // instead of six.
        Assert.Equal("0050203" + "00000" + "000000000150000" + string.Concat(Enumerable.Repeat("000000000000000", 5)) + "000000000150000", lines[3]);

        var b = await Show("13-12-2026");
        Assert.EndsWith("Market IN300001 30 13-12-2026 Reversible IN300001 6 13-12-2026 IR-Reversible IN300001 4", b.Text("gridSummary"));
        (_, lines) = await Create("13-12-2026", "503", "Old");
        Assert.Equal(4, lines.Length);
        Assert.StartsWith("005030200001010", lines[1]);
        Assert.Contains("INE009A01021000000000006000", lines[1]);
        // Create checked the first two rows of this date. Their quantities, 30 and 6, sit in
        // separate fields, and 36 sits in the last field.
        Assert.Equal("0050303" + "00000" + "000000000030000" + "000000000000000" + "000000000000000" + "000000000006000" + "000000000000000" + "000000000000000" + "000000000036000", lines[3]);
        // Of types 10 and 11 on this date, only the first in type order received batch 503. The
        // other's null shows as empty.
        Assert.Equal("503,", Site.Scalar("select string_agg(coalesce(NsdlOffline_BatchNumber, ''), ',' order by NsdlOffline_TransactionType) from Trans_nsdlOffline where NsdlOffline_TransactionDate = '2026-12-13' and NsdlOffline_TransactionType in (10, 11)"));
    }
}
