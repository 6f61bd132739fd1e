/*
 * Runs the site for the tests and lets them act on it as a browser does. Site is the one
 * collection fixture for every class marked [Collection("site")]. It stops any running copy,
 * starts a fresh one with RESET_DB set, loads seed.sql, and stops the site when the collection
 * ends. Browser keeps a cookie-holding HttpClient and the last HTML page, and each post rebuilds
 * that page's form, so a session moves between pages as the site sees it. Sql and Scalar open a
 * fresh connection per call to the same database.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackOffice.Tests;

/// <summary>Starts the site with the README's start command on a new database, seeds the tests' rows, stops it after.</summary>
public sealed class Site : IDisposable
{
    public const string BaseUrl = "http://127.0.0.1:8080";
    public const string PgConnection = "Host=127.0.0.1;Port=55432;Username=postgres;Database=backoffice";
    public static readonly string Root = FindRoot();

    public Site()
    {
        // Stopping first means a copy left by an earlier run does not hold the port. run.sh stop
        // must exit with 0 even when nothing is running, or the fixture throws.
        RunScript("stop", false);
        RunScript("start", true);
        // seed.sql sits next to the test assembly, and all its statements run as one command.
        Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
    }

    public void Dispose() => RunScript("stop", false);

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "run.sh"))) dir = dir.Parent;
        return dir.FullName;
    }

    static void RunScript(string command, bool reset)
    {
        var start = new ProcessStartInfo("bash", "run.sh " + command) { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        if (reset) start.Environment["RESET_DB"] = "1";
        using var process = Process.Start(start);
        // Both streams are collected so the exception can show what run.sh printed.
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException("run.sh " + command + " failed: " + output);
    }

    public static void Sql(string sql)
    {
        using var conn = new NpgsqlConnection(PgConnection);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the first column of the first row. count(*) comes back as long, so tests compare it
    /// with 2L; numeric columns come back as decimal.
    /// </summary>
    public static object Scalar(string sql)
    {
        using var conn = new NpgsqlConnection(PgConnection);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        return cmd.ExecuteScalar();
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

/// <summary>Drives the site as a browser does: cookies, redirects, and forms posted back with their hidden and input fields.</summary>
public sealed class Browser
{
    /// <summary>
    /// Each Browser has its own cookie container, so two instances are two separate sessions.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site.BaseUrl) };
    public string Page { get; private set; }
    public Uri Url { get; private set; }
    public HttpResponseMessage Response { get; private set; }

    public static async Task<Browser> SignedIn(string user, string page)
    {
        var b = new Browser();
        // ReturnUrl makes the login post land on the requested page. A user without the right gets
        // that page's refusal instead, as SignInTests checks.
        await b.Get("/Login.aspx?ReturnUrl=" + Uri.EscapeDataString(page));
        await b.Post(new() { ["txtUserName"] = user, ["txtPassword"] = "secret", ["btnLogin"] = "Sign in" });
        return b;
    }

    public async Task<string> Get(string url) => await Read(await http.GetAsync(url));

    /// <summary>
    /// Reads the body without touching Page, Url or Response, for handler answers that are not
    /// HTML.
    /// </summary>
    public async Task<string> GetText(string url) => await (await http.GetAsync(url)).Content.ReadAsStringAsync();

    /// <summary>Posts the current page's form back with the given fields changed.</summary>
    public async Task<string> Post(Dictionary<string, string> fields)
    {
        var form = Fields(Page);
        // Given fields overwrite those taken from the page, and names not on the page are added.
        foreach (var (k, v) in fields) form[k] = v;
        return await Read(await http.PostAsync(Url, new FormUrlEncodedContent(form)));
    }

    public Task<string> Event(string target, string argument, Dictionary<string, string> fields = null)
    {
        // ASP.NET reads these two fields to learn which control raised the event and with what
        // argument. The caller's dictionary is copied, not changed.
        var all = new Dictionary<string, string>(fields ?? new()) { ["__EVENTTARGET"] = target, ["__EVENTARGUMENT"] = argument };
        return Post(all);
    }

    /// <summary>Posts the form as multipart with one file; an empty name and content is what a browser sends for no file.</summary>
    public async Task<string> Upload(string fileField, string fileName, string content, Dictionary<string, string> fields)
    {
        var form = new MultipartFormDataContent();
        // Given fields are added after the page's fields rather than replacing them, so a name
        // present in both is sent twice.
        foreach (var (k, v) in Fields(Page).Concat(fields)) form.Add(new StringContent(v), k);
        var file = new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes(content));
        file.Headers.ContentDisposition = new("form-data") { Name = "\"" + fileField + "\"", FileName = "\"" + fileName + "\"" };
        form.Add(file);
        return await Read(await http.PostAsync(Url, form));
    }

    async Task<string> Read(HttpResponseMessage response)
    {
        Response = response;
        Url = response.RequestMessage.RequestUri;
        // Url is the final address after any redirects. Only an HTML response replaces Page, so
        // after a PDF or download Page still holds the last form, which the next Post reuses.
        Page = response.Content.Headers.ContentType?.MediaType == "text/html" ? await response.Content.ReadAsStringAsync() : Page;
        return Page;
    }

    /// <summary>The values a browser would post: hidden and text inputs, checked boxes, selected options.</summary>
    public static Dictionary<string, string> Fields(string page)
    {
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(page, "<input[^>]*>"))
        {
            string name = Attr(m.Value, "name"), type = Attr(m.Value, "type") ?? "text";
            // Buttons are skipped so that only the one named in the call's fields is posted as
            // clicked. As in a browser, unchecked boxes and radios are not sent.
            if (name == null || type is "submit" or "button" or "file" || (type is "checkbox" or "radio" && !m.Value.Contains("checked"))) continue;
            // A checked box or radio without a value posts "on".
            form[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? (type is "checkbox" or "radio" ? "on" : ""));
        }
        foreach (Match m in Regex.Matches(page, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>");
            // If no option is marked selected, the first option is taken, as a browser does. A
            // select with no options posts an empty value.
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? options.FirstOrDefault();
            form[m.Groups[1].Value] = chosen == null ? "" : WebUtility.HtmlDecode(Attr(chosen.Value, "value"));
        }
        return form;
    }

    static string Attr(string tag, string name)
    {
        // The pattern needs whitespace before the name and a double-quoted value, so data-value
        // does not match value.
        var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>The text of an element with the id, tags removed and spaces collapsed.</summary>
    public string Text(string id)
    {
        // The lazy match stops at the first closing div, table or span after the id, so nested
        // elements of those kinds cut the text short. The result is null when the id is absent.
        var m = Regex.Match(Page, "id=\"" + id + "\"[^>]*>(.*?)</(div|table|span)>", RegexOptions.Singleline);
        return m.Success ? Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "<[^>]+>", " ")), "\\s+", " ").Trim() : null;
    }
}
