/*
 * Imports an uploaded .csv or .txt file by saving it to the folder named by the SaveCSV setting,
 * copying it to the SaveCSVsql folder and passing that copy's path to the stored procedure
 * Import_NSDLBlockPayins, along with the session user and segment. The first cell of the
 * procedure's first result table is shown in a browser alert. Any rows in its second table are
 * bound to GvMissingProducts and revealed through a client script. Both copies of the file are
 * deleted once the click handler finishes, whether or not the import succeeded.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using System.IO;

public partial class management_Import_NSDLBlockPayins : System.Web.UI.Page
{
    protected FileUpload OFDSelectFile;
    protected Button BtnSave;
    protected ASPxGridView GvMissingProducts;
    protected Panel Panelmain;
    protected HtmlForm form1;

    DBEngine oDBEngine = new DBEngine(string.Empty);
    string FilePath = "";
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;

    /// <summary>
    /// On the first request only, the full request URL is passed to Call_CheckPageaccessebility;
    /// postbacks skip this check.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string path = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(path);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing userid queues a SignOff() client call, while PageLoad() is queued on every
        // load either way.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>PageLoad();</script>");

    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string FileName = string.Empty;
        string extension = null;
        string path = null;

        oGenericMethod = new GenericMethod();
        oGenericStoreProcedure = new GenericStoreProcedure();

        try
        {
            // The extension comes from the client-supplied file name and is compared in lower
            // case, so names such as DATA.CSV or notes.Txt are accepted.
            extension = System.IO.Path.GetExtension(OFDSelectFile.FileName);
            if (!OFDSelectFile.HasFile)
                return;
            if (extension.ToLower() != ".csv" && extension.ToLower() != ".txt")
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript15", "<script language='javascript'>alert('Only .csv or .txt files can be imported.');</script>");
                return;
            }
            // GetFileName keeps only the bare name, which is then appended to the SaveCSV folder
            // setting.
            FileName = System.IO.Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            path = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);

            OFDSelectFile.PostedFile.SaveAs(path);

            // This second copy, not the first, is the path handed to the stored procedure.
            FilePath = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

            // Each entry holds pipe-separated fields: parameter name, database type, size, value
            // and parameter kind.
            String[] ParaValues = new String[4];


            File.Copy(path, FilePath, true);

            oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
            oGenericStoreProcedure = new GenericStoreProcedure();
            oGenericMethod = new GenericMethod();

            // Without a userid, the file is still saved and copied, but no import runs, and the
            // finally block removes both copies.
            if (Session["userid"] != null)
            {
                ParaValues[0] = "Module|" + GenericStoreProcedure.ParamDBType.NVarChar + "|100|BlockPayins|" + GenericStoreProcedure.ParamType.Variable;

                ParaValues[1] = "FilePath|" + GenericStoreProcedure.ParamDBType.NVarChar + "|250|" + FilePath.Trim() + "|" + GenericStoreProcedure.ParamType.Variable;
                ParaValues[2] = "ModifyUser|" + GenericStoreProcedure.ParamDBType.NVarChar + "|50|" + Session["userid"].ToString() + "|" + GenericStoreProcedure.ParamType.Variable;
                ParaValues[3] = "SegmentID|" + GenericStoreProcedure.ParamDBType.NVarChar + "|50|" + Session["UserSegID"].ToString() + "|" + GenericStoreProcedure.ParamType.Variable;

                DataSet dsNSDLBlockPayins = oGenericStoreProcedure.Procedure_DataSet(ParaValues, "Import_NSDLBlockPayins");
                // The result is kept in ViewState so that it survives postbacks.
                ViewState["dataset"] = dsNSDLBlockPayins;
                // When the global setting GS_DEBUGSTATE for the user's segment equals 1, the text
                // of the procedure call is written to a file under ServerDebugging, named with a
                // yyyyMMddHHmmss timestamp taken from the database date.
                if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue",Session["UserSegID"].ToString() + "~GS_DEBUGSTATE") == 1)
                {
                    string sErrorTime = oDBEngine.GetDate().ToString("yyyyMMddHHmmss");
                    string sFileName = "../ExportFiles/ServerDebugging/Import_EDF_Trades" + sErrorTime + ".txt";
                    oGenericMethod.WriteFile(oGenericStoreProcedure.PrepareExecuteSpContent(ParaValues, "Import_NSDLBlockPayins"), sFileName, false);
                }
                if (dsNSDLBlockPayins.Tables.Count > 0)
                {
                    if (dsNSDLBlockPayins.Tables[0].Rows.Count > 0)
                    {
                        // The message is placed directly inside the alert script.
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript14", "<script language='javascript'>alert('" + dsNSDLBlockPayins.Tables[0].Rows[0][0].ToString() + "');</script>");
                    }

                    // The second table lists the missing products; HideShowGrid('1') makes the
                    // grid visible on the client.
                    if (dsNSDLBlockPayins.Tables[1].Rows.Count > 0)
                    {
                        GvMissingProducts.DataSource = dsNSDLBlockPayins.Tables[1];
                        GvMissingProducts.DataBind();
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript17", "<script language='javascript'>HideShowGrid('1');</script>");
                    }
                }
            }
        }
        catch (Exception)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript16", "<script language='javascript'>alert('Can not be imported.');</script>");
        }
        finally
        {
            // The finally block also runs after the early returns, where path is still null and
            // FilePath is still empty; File.Exists returns false for both, so nothing is deleted
            // then.
            if (File.Exists(path))
                File.Delete(path);
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}
