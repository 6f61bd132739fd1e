/*
 * Signs a user in by hashing the typed password with SHA-256 into lowercase hex and matching it,
 * with the trimmed login id, against tbl_master_user. A match fills the session values the other
 * pages read, such as userid, which DBEngine's page check requires. The user then goes to the
 * query string's ReturnUrl, or to the first menu page open to the user's group. A first load with
 * signoff in the query string ends the session.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;

public partial class Login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack && Request.QueryString["signoff"] != null)
        {
            Session.Abandon();
        }
    }

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        DataTable user = new DataTable();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand("select user_id, user_lastSegment, user_ExchangeSegmentID, user_LastCompany, user_LastFinYear, user_branchHierarchy, (select min(m.mnu_menuUrl) from tbl_trans_access a join tbl_trans_menu m on m.mnu_id = a.acc_menuId where a.acc_groupId = user_group) as FirstPage from tbl_master_user where user_loginId = @login and user_password = @password", con);
            cmd.Parameters.AddWithValue("@login", txtUserName.Text.Trim());
            cmd.Parameters.AddWithValue("@password", PasswordHash(txtPassword.Text));
            new SqlDataAdapter(cmd).Fill(user);
        }
        if (user.Rows.Count == 0)
        {
            lblMessage.Text = "Wrong user name or password.";
            return;
        }
        DataRow row = user.Rows[0];
        Session["userid"] = row["user_id"].ToString();
        Session["usersegid"] = row["user_lastSegment"].ToString();
        Session["ExchangeSegmentID"] = row["user_ExchangeSegmentID"].ToString();
        Session["LastCompany"] = row["user_LastCompany"].ToString();
        Session["LastFinYear"] = row["user_LastFinYear"].ToString();
        Session["userbranchHierarchy"] = row["user_branchHierarchy"].ToString();

        string returnUrl = Request.QueryString["ReturnUrl"];
        // Only local paths pass: the path must start with one slash, because // would name another
        // host.
        if (string.IsNullOrEmpty(returnUrl) || !returnUrl.StartsWith("/") || returnUrl.StartsWith("//"))
        {
            // FirstPage is the alphabetically lowest menu URL open to the group. A group with no
            // pages gives DBNull, whose text is empty, so the user lands on ~/.
            returnUrl = "~/" + row["FirstPage"].ToString();
        }
        // With false, the request finishes its normal course instead of being cut off at this
        // point.
        Response.Redirect(returnUrl, false);
    }

    public static string PasswordHash(string password)
    {
        byte[] hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
        // The 32 hash bytes become 64 lowercase hex characters with the dashes removed, the form
        // stored in user_password.
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
}
