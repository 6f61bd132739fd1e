/*
 * Exercises the general insurance transaction page through postback events on its callback panel
 * and grid. The tests cover adding, editing, saving and deleting policies, which rows a user may
 * reach, and the lookup handler that feeds the name pickers. SaveNew bundles the three-step add
 * sequence that each new row needs. Other tests read results back from Trans_GeneralInsurance with
 * Site.Scalar and from the grid text. Rows created here get policy number NEW- plus the gross
 * amount, so each test uses its own gross to find its row.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace BackOffice.Tests;

[Collection("site")]
public class InsuranceTests
{
    const string PagePath = "/management/frm_TransInsuranceGI.aspx";

    /// <summary>
    /// Each picker posts a pair: the visible text and, in the _hidden field, the id behind it.
    /// </summary>
    static readonly Dictionary<string, string> Applicant = new()
    {
        ["txtApplicant"] = "Ravi Kumar [UCC1]", ["txtApplicant_hidden"] = "CL001",
        ["txtInsurerCompany"] = "United General", ["txtInsurerCompany_hidden"] = "INS01",
    };

    /// <summary>Add, pick the applicant and insurer (their lists refill by callback), fill the form and save.</summary>
    static async Task SaveNew(Browser b, string date, string gross, string tax, Dictionary<string, string> more = null)
    {
        await b.Event("ASPxCallbackPanel1", "AddNew");
        // __DXCALLBACKS lists one list per line, each with its key after a tab. The applicant id
        // refills the bank list and the insurer id refills the broking codes, so those lists hold
        // the values the save then picks.
        await b.Event("drpBranch", "CL001", new(Applicant) { ["__DXCALLBACKS"] = "drpAppBank\tCL001\ncmbBrokingCode\tINS01" });
        await b.Event("ASPxCallbackPanel1", "SaveNew", new Dictionary<string, string>
        {
            ["TranDate"] = date, ["drpBranch"] = "1", ["drpAppBank"] = "1", ["cmbBrokingCode"] = "BRK-77", ["txtScheme"] = "Motor Secure",
            ["txtScheme_hidden"] = "SCH1", ["txtSumInsured"] = "500000", ["txtGrossPremium"] = gross, ["txtTaxAmt"] = tax,
            ["drpPayMode"] = "1", ["txtChqNo"] = "123456", ["InstDt"] = date, ["txtPolicyNo"] = "NEW-" + gross,
        }.Concat(more ?? []).ToDictionary());
        // After the save, the callback panel's cpLast property reads n; any other value fails the
        // calling test here.
        Assert.Contains("\"cpLast\":\"n\"", b.Page);
    }

    [Fact]
    public async Task ListShowsTheCompanysYearInTheUsersBranches()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        var grid = b.Text("grdInsurance");
        // Seeded rows named OTHER-BRANCH, OTHER-COMPANY and OTHER-YEAR lie outside the user's
        // branches, company or year, so none of them may appear.
        Assert.Contains("Ravi Kumar [UCC1] Head Office[HO] 11/1/2026 12:00:00 AM 1,234,567.50 1,500.00 SHOWN", grid);
        Assert.Contains("Business in Hand Cheque", grid);
        Assert.DoesNotContain("OTHER-BRANCH", grid);
        Assert.DoesNotContain("OTHER-COMPANY", grid);
        Assert.DoesNotContain("OTHER-YEAR", grid);
    }

    [Fact]
    public async Task SaveNewNumbersByMonthAndNetsTheTax()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        // Net premium is gross less tax: 1180 − 180 = 1000 and 590 − 90 = 500. Both saves fall in
        // the same month, so their transaction numbers differ only in the running counter, 1 then
        // 2.
        await SaveNew(b, "15-01-2027", "1180", "180");
        await SaveNew(b, "20-01-2027", "590", "90");
        Assert.Equal(1000.00m, Site.Scalar("select GeneralInsurance_NetPremium from Trans_GeneralInsurance where GeneralInsurance_TransactionNumber = 'G01270000001'"));
        Assert.Equal(500.00m, Site.Scalar("select GeneralInsurance_NetPremium from Trans_GeneralInsurance where GeneralInsurance_TransactionNumber = 'G01270000002'"));
        Assert.Equal("1|123456|1|BRK-77", Site.Scalar("select GeneralInsurance_PaymentMode || '|' || GeneralInsurance_InstrumentNumber || '|' || GeneralInsurance_ContactBankID || '|' || GeneralInsurance_BrokingCode from Trans_GeneralInsurance where GeneralInsurance_TransactionNumber = 'G01270000001'"));
        // A grid event with an empty argument rebinds the grid, so the row saved last shows up.
        await b.Event("grdInsurance", "");
        Assert.Contains("NEW-590 Motor Secure", b.Text("grdInsurance"));
    }

    [Fact]
    public async Task EditSaveAndDelete()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        await SaveNew(b, "10-02-2027", "300", "0");
        var id = Site.Scalar("select GeneralInsurance_ID from Trans_GeneralInsurance where GeneralInsurance_PolicyNumber = 'NEW-300'").ToString();
        // Edit answers with cpLast holding the stored values, separated by tildes, including the
        // broking code and the applicant and insurer ids. The net amount input shows 300.00, which
        // is gross 300 less tax 0.
        await b.Event("ASPxCallbackPanel1", "Edit~" + id);
        Assert.Contains("\"cpLast\":\"Edit~1~BRK-77~1~1~CL001~INS01\"", b.Page);
        Assert.Contains("value=\"300.00\"", Regex.Match(b.Page, "<input[^>]*txtNetAmount[^>]*>").Value);
        // The lists are refilled again before SaveOld, as SaveNew does before its save.
        await b.Event("drpBranch", "CL001", new() { ["__DXCALLBACKS"] = "drpAppBank\tCL001\ncmbBrokingCode\tINS01" });
        await b.Event("ASPxCallbackPanel1", "SaveOld~" + id, new()
        {
            ["drpBranch"] = "1", ["drpAppBank"] = "1", ["cmbBrokingCode"] = "BRK-77", ["drpPolicyStatus"] = "3",
            ["IssueDate"] = "12-02-2027", ["ExpiryDate"] = "11-02-2028", ["txtPolicyNo"] = "EDITED",
        });
        await b.Event("grdInsurance", "");
        // Status value 3 shows as Issued in the grid, and the issue date shows as saved.
        Assert.Contains("EDITED Motor Secure 2/12/2027 12:00:00 AM Issued Cheque", b.Text("grdInsurance"));
        await b.Event("grdInsurance", "Delete~" + id);
        Assert.DoesNotContain("EDITED", b.Text("grdInsurance"));
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_GeneralInsurance where GeneralInsurance_ID = " + id));
    }

    [Fact]
    public async Task EditAndDeleteReachOnlyTheCompanysRowsInTheUsersBranches()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        foreach (var policy in new[] { "OTHER-BRANCH", "OTHER-COMPANY" })
        {
            var id = Site.Scalar("select GeneralInsurance_ID from Trans_GeneralInsurance where GeneralInsurance_PolicyNumber = '" + policy + "'").ToString();
            // Edit must not send back the policy of a row outside the user's scope, and Delete
            // must leave that row in the table.
            await b.Event("ASPxCallbackPanel1", "Edit~" + id);
            Assert.DoesNotContain(policy, b.Page);
            await b.Event("grdInsurance", "Delete~" + id);
            Assert.Equal(1L, Site.Scalar("select count(*) from Trans_GeneralInsurance where GeneralInsurance_ID = " + id));
        }
    }

    [Fact]
    public async Task AddNewAfterAnEditForgetsTheDeliveryPerson()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        // The delivery person goes in through more, with the same visible-text and hidden-id pair
        // as the other pickers.
        await SaveNew(b, "05-03-2027", "400", "0", new() { ["txtDeliveryBy"] = "Meena Shah [MS]", ["txtDeliveryBy_hidden"] = "EM001" });
        var id = Site.Scalar("select GeneralInsurance_ID from Trans_GeneralInsurance where GeneralInsurance_PolicyNumber = 'NEW-400'").ToString();
        // Editing loads the delivery person into the form. The SaveNew that follows starts with
        // AddNew, which must clear it so the new row stores none.
        await b.Event("ASPxCallbackPanel1", "Edit~" + id);
        await SaveNew(b, "06-03-2027", "410", "0");
        // Rows are ordered by policy number, NEW-400 then NEW-410. So "EM001|" means the first row
        // kept the id and the second stored null or empty.
        Assert.Equal("EM001|", Site.Scalar("select string_agg(coalesce(GeneralInsurance_DeliveredBy, ''), '|' order by GeneralInsurance_PolicyNumber) from Trans_GeneralInsurance where GeneralInsurance_PolicyNumber in ('NEW-400', 'NEW-410')"));
    }

    [Fact]
    public async Task PickListsRefillAndLookUpsAnswer()
    {
        var b = await Browser.SignedIn("comm", PagePath);
        // Only the broking-code list is refilled here. The branch select comes back with option 2
        // selected for CL002.
        await b.Event("drpBranch", "CL002", new() { ["__DXCALLBACKS"] = "cmbBrokingCode\tINS01" });
        Assert.Matches("<option value=\"2\" selected=\"selected\">\\s*Branch Two \\[BR2\\]", b.Page);
        Assert.Matches("<option value=\"BRK-77\">", b.Page);
        // LookUp.ashx answers with one line per match: the id, a tab, then the display name. kind
        // picks the list, and extra narrows it, as the insurer search shows.
        Assert.Equal("CL001\tRavi  Kumar [UCC1]\n", await b.GetText("/management/LookUp.ashx?kind=ContactName&q=avi"));
        Assert.Equal("INS01\tUnited General\n", await b.GetText("/management/LookUp.ashx?kind=getCompanyByLetters&q=united&extra=Insurance-General"));
        Assert.Equal("EM001\tMeena  Shah [MS]\n", await b.GetText("/management/LookUp.ashx?kind=SearchByEmployees&q=mee"));
        // A contact's name finds no match among employees, so the answer is empty.
        Assert.Equal("", await b.GetText("/management/LookUp.ashx?kind=SearchByEmployees&q=ravi"));
    }
}
