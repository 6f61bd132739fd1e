/*
 * Gives the pages their database access, using the constructor's connection string or else the
 * DBConnectionDefault app setting. Reads go through Query, which fills a DataTable and binds any
 * parameters it is given. Writes go through Execute, which runs a statement text and returns the
 * affected row count. The generic table helpers build their statements by joining the caller's
 * table, field and condition texts. Call_CheckPageaccessebility relies on the session's userid,
 * set at sign-in, to look up the group's rights for the requested page. The ledger methods sum Cr
 * minus Dr over Trans_AccountsLedger, and SendReport mails through the configured SMTP settings.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;

/// <summary>The pages' access to the database: plain statements built from the callers' texts, page access and mail.</summary>
public class DBEngine
{
    /// <summary>
    /// Read once per instance; every Query and Execute call opens its own connection with it and
    /// releases it on leaving.
    /// </summary>
    private readonly string connectionString;

    public DBEngine(string connection)
    {
        // A null or empty argument selects the DBConnectionDefault app setting, the same one
        // GenericMethod, GenericStoreProcedure and Login read directly.
        connectionString = string.IsNullOrEmpty(connection) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connection;
    }

    /// <summary>Sends a visitor with no session to sign in, and refuses a user whose group may not open the page.</summary>
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        if (context.Session["userid"] == null)
        {
            // Redirect with true ends the request here. The return URL is the raw path and query,
            // which Login.btnLogin_Click accepts because it starts with a single slash.
            context.Response.Redirect(VirtualPathUtility.ToAbsolute("~/Login.aspx") + "?ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl), true);
            return;
        }
        // The page name is the URL path below the application root, with the query dropped: an
        // AbsolutePath of /erp/Reports/Ledger.aspx under the root /erp/ gives Reports/Ledger.aspx.
        // The url must be absolute, since new Uri throws on a relative one.
        string page = new Uri(url).AbsolutePath.Substring(VirtualPathUtility.ToAbsolute("~/").Length);
        // Counts the access rows that join the user's group to a menu entry whose URL equals the
        // page name, ignoring case; one or more means the page may open.
        DataTable allowed = Query("select count(*) from tbl_trans_access a join tbl_trans_menu m on m.mnu_id = a.acc_menuId join tbl_master_user u on u.user_group = a.acc_groupId where u.user_id = @user and lower(m.mnu_menuUrl) = lower(@page)",
            new SqlParameter("@user", Convert.ToInt32(context.Session["userid"])), new SqlParameter("@page", page));
        if (Convert.ToInt32(allowed.Rows[0][0]) == 0)
        {
            // A zero count answers 403, and Response.End stops the request, so none of the page's
            // own code runs.
            context.Response.StatusCode = 403;
            context.Response.Write("You are not allowed to open this page.");
            context.Response.End();
        }
    }

    public DateTime GetDate()
    {
        // The time comes from the database server's clock, not the web server's.
        return Convert.ToDateTime(Query("select getdate()").Rows[0][0]);
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable(table, fields, where, null);
    }

    public DataTable GetDataTable(string table, string fields, string where, string orderBy)
    {
        // The texts go into the statement as written, so a where text must quote its own values. A
        // null or empty where or orderBy leaves that clause out.
        string sql = "select " + fields + " from " + table;
        if (!string.IsNullOrEmpty(where)) sql += " where " + where;
        if (!string.IsNullOrEmpty(orderBy)) sql += " order by " + orderBy;
        return Query(sql);
    }

    /// <summary>The first rows of the fields, as text; [0,0] holds "n" when nothing is found.</summary>
    public string[,] GetFieldValue(string table, string fields, string where, int fieldCount)
    {
        DataTable dt = GetDataTable(table, fields, where);
        // No rows gives a 1x1 array holding n, so callers test [0,0] first. fieldCount must not
        // exceed the number of selected columns, or reading the row by column index throws.
        if (dt.Rows.Count == 0) return new string[,] { { "n" } };
        string[,] values = new string[dt.Rows.Count, fieldCount];
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < fieldCount; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    public int DeleteValue(string table, string where)
    {
        // Unlike in GetDataTable, the where clause is always written, so an empty where gives a
        // syntax error rather than a delete of every row.
        return Execute("delete from " + table + " where " + where);
    }

    public int InsurtFieldValue(string table, string columns, string values)
    {
        // values must hold one SQL literal per column, in the order the columns are listed.
        return Execute("insert into " + table + " (" + columns + ") values (" + values + ")");
    }

    public int SetFieldValue(string table, string sets, string where)
    {
        return Execute("update " + table + " set " + sets + " where " + where);
    }

    /// <summary>One row: [0] the balance of the main accounts up to the end of 'to', [1] the opening balance as on 'from'
    /// (Cr - Dr, negative = debit).</summary>
    public DataTable OpeningBalanceOnlyJournal(string mainAccounts, string client, DateTime from, string segment, string company, DateTime to)
    {
        // Both sums run over the same rows in one pass. Balance takes the entries before the day
        // after to, so all of to's day counts, and Opening takes those before from's midnight.
        // mainAccounts is pasted into the in list and must be a non-empty, comma-separated list of
        // ids. For example, a credit of 500 against a debit of 800 gives -300, a debit balance.
        return Query("select isnull(sum(case when accountsledger_TransactionDate < @toNext then accountsledger_AmountCr - accountsledger_AmountDr else 0 end), 0) as Balance, "
            + "isnull(sum(case when accountsledger_TransactionDate < @from then accountsledger_AmountCr - accountsledger_AmountDr else 0 end), 0) as Opening "
            + "from Trans_AccountsLedger where accountsledger_MainAccountID in (" + mainAccounts + ") and accountsledger_SubAccountID = @client "
            + "and accountsledger_ExchangeSegmentID = @segment and accountsledger_CompanyID = @company",
            new SqlParameter("@toNext", to.Date.AddDays(1)), new SqlParameter("@from", from.Date),
            new SqlParameter("@client", client), new SqlParameter("@segment", segment), new SqlParameter("@company", company));
    }

    public DataTable NetFundAdjustment(string mainAccounts, string client, string segment, string company, DateTime date)
    {
        // With from and to equal, the range covers that one whole day.
        return NetFundAdjustment(mainAccounts, client, segment, company, date, date);
    }

    /// <summary>The client's net fund movement (Cr - Dr) on the main accounts within the period.</summary>
    public DataTable NetFundAdjustment(string mainAccounts, string client, string segment, string company, DateTime from, DateTime to)
    {
        // The half-open range, from from's midnight to the midnight after to, takes every time of
        // day on both end dates.
        return Query("select isnull(sum(accountsledger_AmountCr - accountsledger_AmountDr), 0) as NetFund from Trans_AccountsLedger "
            + "where accountsledger_MainAccountID in (" + mainAccounts + ") and accountsledger_SubAccountID = @client "
            + "and accountsledger_ExchangeSegmentID = @segment and accountsledger_CompanyID = @company "
            + "and accountsledger_TransactionDate >= @from and accountsledger_TransactionDate < @toNext",
            new SqlParameter("@client", client), new SqlParameter("@segment", segment), new SqlParameter("@company", company),
            new SqlParameter("@from", from.Date), new SqlParameter("@toNext", to.Date.AddDays(1)));
    }

    /// <summary>Mails the HTML report to the client's addresses; false when the client has none or sending fails.</summary>
    public bool SendReport(string body, string clientId, string billDate, string subject)
    {
        DataTable emails = Query("select eml_email from tbl_master_email where eml_cntId = @client", new SqlParameter("@client", clientId));
        // A client with no address rows gets false before any mail is built.
        if (emails.Rows.Count == 0) return false;
        try
        {
            using (MailMessage message = new MailMessage())
            {
                // One recipient is added per row; a malformed address throws inside the try and so
                // also ends in false.
                foreach (DataRow row in emails.Rows) message.To.Add(row[0].ToString());
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = true;
                SmtpClient client = new SmtpClient();
                // Mono's SmtpClient doesn't take the delivery method from <mailSettings>: apply it here.
                SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                client.DeliveryMethod = settings.DeliveryMethod;
                client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                client.Send(message);
            }
            return true;
        }
        catch (Exception)
        {
            // Every failure, whether in the addresses, the settings or the send, ends here, and
            // the exception is dropped.
            return false;
        }
    }

    private DataTable Query(string sql, params SqlParameter[] parameters)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.Parameters.AddRange(parameters);
            // Fill opens the closed connection itself and closes it again, so Query needs no Open,
            // unlike Execute.
            new SqlDataAdapter(cmd).Fill(dt);
        }
        return dt;
    }

    private int Execute(string sql)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            // ExecuteNonQuery requires an open connection; it returns the count of rows affected.
            con.Open();
            return new SqlCommand(sql, con).ExecuteNonQuery();
        }
    }
}
