/*
 * Checks the obligation statement page for the comm user. It covers the on-screen bill for one
 * date or a range, paging between clients, one PDF for all clients, and mailing. Screen signs in
 * and posts the period with all clients and screen output. Later posts reuse the fields of the
 * page just shown, while the site keeps the paging state per session. Mail is read back as files
 * from a local folder.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BackOffice.Tests;

[Collection("site")]
public class ObligationTests
{
    const string PagePath = "/management/ObligationStatement.aspx";

    static async Task<Browser> Screen(Dictionary<string, string> period)
    {
        var b = await Browser.SignedIn("comm", PagePath);
        // rbUser A selects all clients. The period dictionary is copied, so the shared OneDate
        // stays unchanged.
        await b.Post(new(period) { ["rbUser"] = "A", ["output"] = "rbScreen", ["btnScreen"] = "Show" });
        return b;
    }

    /// <summary>
    /// ddldate 0 posts a single date in dtfor; the range test posts ddldate 1 with dtfrom and dtto.
    /// </summary>
    static readonly Dictionary<string, string> OneDate = new() { ["ddldate"] = "0", ["dtfor"] = "10-12-2026" };

    [Fact]
    public async Task ScreenForOneDateShowsTheFirstClientsBill()
    {
        var b = await Screen(OneDate);
        Assert.Contains("Ravi Kumar [UCC1]", b.Page);
        // Two clients have trades on the date, and the page opens on the first.
        Assert.Contains("1 of 2 Record.", b.Page);
        var normal = b.Text("display");
        Assert.Contains("Opening Ledger Balance as on 10-Dec-2026 100,000.00", normal);
        // Value is quantity times price: 20 × 60,200.00 = 1,204,000.00. The trade row's price is
        // 60,500.00 plus 10.00, and 10 × 60,510.00 = 605,100.00.
        Assert.Contains("B/F Position 2 20 60,200.00 60,200.00 1,204,000.00", normal);
        Assert.Contains("10-12-2026 2 1 10 60,500.00 10.00 60,510.00 605,100.00", normal);
        // Contract MTM is 1,818,000.00 carried forward, less 1,204,000.00 brought forward, less
        // 605,100.00 bought, which gives 8,900.00.
        Assert.Contains("C/F Position OR Expiry 3 30 60,600.00 60,600.00 1,818,000.00 Total MTM/FinSett for the Contract : 8,900.00", normal);
        Assert.Contains("Total MTM/FinSett for the Contract : 3,150.00", normal);
        var summary = b.Text("displaySummary");
        // 5,750.00 matches the first contract's 8,900.00 less the second's 3,150.00.
        Assert.Contains("Total MTM/FinSett for All Contract : 5,750.00", summary);
        Assert.Contains("Total Charges : 9.50 Net Bill Amount: 5,740.50", summary);
        // The net bill is 5,750.00 − 9.50 = 5,740.50. Adding the opening balance of 100,000.00
        // gives 105,740.50 payable.
        Assert.Contains("Net Amount Payable To You: 105,740.50", summary);
        Assert.Contains("51,000.00 40,000.00 20,000.00 60,000.00 9,000.00", b.Text("displaymargin"));
        Assert.Contains("GOLD 05-Feb-2027 10-Dec-2026 60600.0000", b.Text("DivDateDisply"));
    }

    [Fact]
    public async Task ScreenForARangeTakesItsTradesAndFunds()
    {
        var b = await Screen(new() { ["ddldate"] = "1", ["dtfrom"] = "09-12-2026", ["dtto"] = "12-12-2026" });
        Assert.DoesNotContain("B/F Position", b.Text("display"));
        var summary = b.Text("displaySummary");
        Assert.Contains("Total MTM/FinSett for All Contract : 9,550.00", summary);
        Assert.Contains("Net Fund Adjustment For the Period 2,500.00", summary);
        // 100,000.00 + 9,550.00 − 9.50 + 2,500.00 = 112,040.50, with the same charges as the
        // one-date bill.
        Assert.Contains("Net Amount Payable To You: 112,040.50", summary);
        Assert.Contains("displaydate('09-Dec-2026 to 12-Dec-2026');", b.Page);
    }

    [Fact]
    public async Task NextLastFirstAndTheClientChoiceMoveBetweenClients()
    {
        var b = await Screen(OneDate);
        // Each navigation post starts from the fields of the page just shown, so the date stays
        // put while the record index moves.
        await b.Post(new(OneDate) { ["ASPxNext"] = "Next" });
        Assert.Contains("2 of 2 Record.", b.Page);
        Assert.Contains("Asha Rao [UCC2]", b.Page);
        Assert.Contains("Net Amount Receivable By Us: 2,100.00", b.Text("displaySummary"));
        await b.Post(new(OneDate) { ["ASPxFirst"] = "First" });
        Assert.Contains("1 of 2 Record.", b.Page);
        await b.Post(new(OneDate) { ["ASPxLast"] = "Last" });
        Assert.Contains("2 of 2 Record.", b.Page);
        // Picking one client with rbUser S shrinks the list to that client; switching back to A
        // restores both.
        await b.Post(new(OneDate) { ["rbUser"] = "S", ["clientid"] = "CL002", ["btnScreen"] = "Show" });
        Assert.Contains("1 of 1 Record.", b.Page);
        await b.Post(new(OneDate) { ["rbUser"] = "A", ["btnScreen"] = "Show" });
        Assert.Contains("1 of 2 Record.", b.Page);
    }

    [Fact]
    public async Task EachUserPagesThroughTheirOwnClients()
    {
        var all = await Screen(OneDate);
        var one = await Browser.SignedIn("comm", PagePath);
        // A second session narrows its own list, yet the first session's Next still reaches record
        // 2 of 2, so each session keeps its own client list.
        await one.Post(new(OneDate) { ["rbUser"] = "S", ["clientid"] = "CL002", ["output"] = "rbScreen", ["btnScreen"] = "Show" });
        Assert.Contains("1 of 1 Record.", one.Page);
        await all.Post(new(OneDate) { ["ASPxNext"] = "Next" });
        Assert.Contains("2 of 2 Record.", all.Page);
        Assert.Contains("Asha Rao [UCC2]", all.Page);
    }

    [Fact]
    public async Task PrintReturnsOnePdfForBothClients()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        await b.Post(new(OneDate) { ["rbUser"] = "A", ["output"] = "rbPrint", ["btnPrint"] = "Print" });
        Assert.Equal("application/pdf", b.Response.Content.Headers.ContentType.MediaType);
        // The PDF bytes are read as ASCII so that plain text inside them can be searched.
        var pdf = Encoding.ASCII.GetString(await b.Response.Content.ReadAsByteArrayAsync());
        Assert.StartsWith("%PDF-", pdf);
        Assert.Contains("tabcustomerID=CL001", pdf);
        Assert.Contains("tabcustomerID=CL002", pdf);
        Assert.Contains("openingbalance=100000", pdf);
    }

    [Fact]
    public async Task PrintWorksForACompanyWithoutAnAddress()
    {
        // Removes the company's email row. The finally block puts one back because later tests in
        // the shared site use it.
        Site.Sql("delete from tbl_master_email where eml_cntId = 'COR0001'");
        try
        {
            var b = await Browser.SignedIn("comm", PagePath);
            await b.Post(new(OneDate) { ["rbUser"] = "A", ["output"] = "rbPrint", ["btnPrint"] = "Print" });
            Assert.Equal("application/pdf", b.Response.Content.Headers.ContentType.MediaType);
        }
        finally
        {
            Site.Sql("insert into tbl_master_email (eml_cntId, eml_email) values ('COR0001', 'office@example.com')");
        }
    }

    [Fact]
    public async Task EmailSendsEachClientWithAnAddressItsStatement()
    {
        var mail = "/tmp/backoffice/mail";
        // Counted first because the folder keeps files from earlier tests and runs.
        var before = Directory.GetFiles(mail).Length;
        var b = await Browser.SignedIn("comm", PagePath);
        // The postback is raised by setting __EVENTTARGET to the link button.
        await b.Post(new(OneDate) { ["rbUser"] = "A", ["output"] = "rbScreen", ["__EVENTTARGET"] = "LinkButton1" });
        Assert.Contains("MailsendT();", b.Page);
        var files = Directory.GetFiles(mail).OrderBy(File.GetLastWriteTime).ToArray();
        // Only one file appears although two clients are listed, so only the client with an
        // address gets a message.
        Assert.Equal(before + 1, files.Length);
        var message = File.ReadAllText(files.Last());
        Assert.Contains("To: ravi@example.com", message);
        Assert.Contains("Subject: Bill For Date:10-Dec-2026", message);
        // Applies the same tag stripping, entity decoding and space collapsing as Browser.Text to
        // the whole message.
        var text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(message, "<[^>]+>", " ")), "\\s+", " ");
        Assert.Contains("Total Charges : 9.50 Net Bill Amount: 5,740.50", text);
        Assert.Contains("Net Amount Payable To You: 105,740.50", text);
    }

    [Fact]
    public async Task DayWithoutTradesShowsNoRecord()
    {
        var b = await Screen(new() { ["ddldate"] = "0", ["dtfor"] = "01-12-2026" });
        // norecord(1) is the script call the page emits when the date has no trades.
        Assert.Contains("norecord(1);", b.Page);
    }
}
