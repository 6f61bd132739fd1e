<%@ WebHandler Language="C#" Class="LookUp" %>
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;

/// <summary>The type-ahead look-ups of the pages: ?kind=...&q=...&extra=... answers "id TAB text" lines.</summary>
public class LookUp : IHttpHandler, IRequiresSessionState
{
    const string ContactName = "isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')";
    const string Contacts = "select TOP 10 cnt_internalId as Id, " + ContactName + "+' ['+isnull({0},'')+']' as Name from tbl_master_contact "
        + "where cnt_contactType in ({1}) and (lower(" + ContactName + ") like lower(@q) or lower(isnull({0},'')) like lower(@q)) order by cnt_firstName";

    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        if (context.Session["userid"] == null)
        {
            context.Response.StatusCode = 403;
            return;
        }
        string sql;
        switch (context.Request["kind"])
        {
            case "ContactName":
            case "SearchForTradeRegister": sql = string.Format(Contacts, "cnt_UCC", "'CL'"); break;
            case "SearchByEmployees":
            case "t": sql = string.Format(Contacts, "cnt_shortName", "'EM'"); break;
            case "SearchByEmployeesReferal": sql = string.Format(Contacts, "cnt_shortName", "'EM','RA'"); break;
            case "SearchByEmployeesSubBrokerFranchise": sql = string.Format(Contacts, "cnt_shortName", "'SB','FR'"); break;
            case "getCompanyByLetters": sql = "select TOP 10 insu_internalId as Id, insu_nameOfCompany as Name from tbl_master_insurerName where insu_type = @extra and lower(insu_nameOfCompany) like lower(@q) order by insu_nameOfCompany"; break;
            case "SchemeDetail_new": sql = "select TOP 10 prds_internalId as Id, prds_description as Name from tbl_master_products where prds_insurerId is not null and lower(prds_description) like lower(@q) order by prds_description"; break;
            case "SearchByIssuingBank": sql = "select TOP 10 bnk_id as Id, isnull(bnk_bankName,'')+'-'+isnull(bnk_micrno,'') as Name from tbl_master_Bank where lower(bnk_bankName) like lower(@q) order by bnk_bankName"; break;
            default: context.Response.StatusCode = 400; return;
        }
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.Parameters.AddWithValue("@q", "%" + (context.Request["q"] ?? "") + "%");
            cmd.Parameters.AddWithValue("@extra", context.Request["extra"] ?? "");
            new SqlDataAdapter(cmd).Fill(dt);
        }
        context.Response.ContentType = "text/plain";
        foreach (DataRow row in dt.Rows)
            context.Response.Write(row["Id"] + "\t" + row["Name"].ToString().Replace("\t", " ").Replace("\n", " ") + "\n");
    }
}
