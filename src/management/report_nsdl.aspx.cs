/*
 * Builds a fixed-width batch text file of depository transfer instructions for one execution date
 * and lets the user download it. Page_Load reads the latest batch number; the show button calls
 * BindGrid, which lists per-type summary rows for the date and enables the create and download
 * buttons. The user ticks grid rows and presses create, which routes to old or newversion by the
 * dropdown text. Both run an export stored procedure, release unticked transaction types from the
 * batch in the database, blank the matching detail tables and totals, renumber rows, write the
 * file and record it through sp_Insert_ExportFiles. The saved relative path is kept in
 * ViewState["savepath"], which Download_Click later streams back, so a file must be created in an
 * earlier postback before download can find it.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

public partial class management_report_nsdl : System.Web.UI.Page
{
    Converter objConverter = new Converter();
    /// <summary>
    /// Shared data helper; calls here pass the table text, with any ORDER BY appended, as the first
    /// argument, then the column list, then a filter or null.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(string.Empty);
    /// <summary>
    /// Page-level DataSet; BindGrid, old and newversion each declare a local ds that hides this
    /// field inside them.
    /// </summary>
    DataSet ds = new DataSet();

    /// <summary>
    /// Result of the batch-number check in generate_batch: it starts at 1 on every request, since a
    /// new page object serves each request, and drops to 0 only when the entered batch number is
    /// not above the latest stored one.
    /// </summary>
    public int flag = 1;
    /// <summary>
    /// Latest stored batch number, read by generate_batch; stays 0 when the batch table is empty
    /// because that read's exception is swallowed.
    /// </summary>
    public int batchno;

    /// <summary>
    /// Runs on every request: registers client scripts and disables create; on the first load only,
    /// it reads the latest batch number through generate_batch with pageload set to 1.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        // The Today key guard keeps PageLoad() from being registered twice in one request.
        if(!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "Today", "<script>PageLoad();</script>");
        }

        // Registered through ScriptManager on every request, async postbacks included, so height()
        // runs after each response.
        ScriptManager.RegisterStartupScript(this, this.GetType(), "hide22", "height();", true);
        // Create starts disabled on every request; the only shown line that enables it again is in
        // BindGrid, when summary rows are bound.
        btncreate.Enabled = false;
        if (!IsPostBack)
        {
            // pageload=1 selects the first-load branch in generate_batch; it is set back to 0
            // right after, so later reads see the postback mode.
            this.ViewState["pageload"] = 1;
        
            generate_batch();

            // validate() is registered only on the first load, after the batch number has been
            // read.
            ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "dd", "<script>validate();</script>"); 

            this.ViewState["pageload"] = 0;

        }

    }
    /// <summary>
    /// Create handler: picks the file layout from the dropdown text and turns any exception from
    /// either generator into one alert.
    /// </summary>
    protected void btncreate_Click(object sender, EventArgs e)
    {
        try
        {
                // Only this exact dropdown text picks the old layout; any other selection goes to
                // newversion.
                if (DropDownList2.SelectedItem.Text == "DPM (Old Version)")
                {

                    old();

                }
                else
                {

                    newversion();
                }
        

        }
        catch
        {
            // Reached for any exception, such as no ticked label matching a known type, a
            // malformed date, or a missing exchange row.
            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('Can not be generated.');", true);
        }
    }

    /// <summary>
    /// Streams the last created file as an attachment, using the relative path that old or
    /// newversion stored in ViewState.
    /// </summary>
    protected void Download_Click(object sender, EventArgs e)
    {
        try
        {
            

            // If no file was created in an earlier postback, savepath is null here and ToString
            // throws, which the catch turns into the alert.
            string name = Server.MapPath(this.ViewState["savepath"].ToString());

            FileInfo fileToDownload = new FileInfo(name);

            // A missing file changes nothing in the response and raises no alert; the page renders
            // normally.
            if (fileToDownload.Exists)
            {
                Response.Clear();
                // Headers are set before Flush so the browser treats the reply as a download named
                // after the file, with its exact length.
                Response.AddHeader("Content-Disposition", "attachment;filename=" + fileToDownload.Name);
                Response.AddHeader("Content-Length", fileToDownload.Length.ToString());
                Response.ContentType = "application/unknown";

                Response.Flush();
                // TransmitFile sends the file without loading it into memory; End then stops the
                // page so no page markup is appended to the download.
                Response.TransmitFile(fileToDownload.FullName);
                Response.End();
            }
        }
        catch
        {
            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('Can not be generated.');", true);
        }
    }

    /// <summary>
    /// Reads the latest stored batch number into batchno; ViewState pageload chooses between the
    /// first-load read and the postback check that sets flag.
    /// </summary>
    protected void generate_batch()
    {

        if (Convert.ToInt32(this.ViewState["pageload"]) == 1)
        {
            try
            {
                // Takes the batch number of the row with the highest nsdlBatch_ID; with an empty
                // table Rows[0] throws and the empty catch leaves batchno at 0.
                batchno = Convert.ToInt32(oDBEngine.GetDataTable("Trans_nsdlBatch ORDER BY nsdlBatch_ID DESC ", "TOP (1) nsdlBatch_Number",null).Rows[0][0]);
            }
            catch
            {
            }
        }
        else
        {
        

            // Postback path: counts rows first, so an empty table skips the lookup instead of
            // indexing a missing row.
            if (Convert.ToInt32(oDBEngine.GetDataTable("Trans_nsdlBatch ", "count (*)", null).Rows[0][0]) != 0)
            {
                batchno = Convert.ToInt32(oDBEngine.GetDataTable("Trans_nsdlBatch ORDER BY nsdlBatch_ID DESC ", "TOP (1) nsdlBatch_Number", null).Rows[0][0]);

                // Example: latest stored 15 and 15 entered gives flag 0, while 16 keeps flag 1;
                // non-numeric text in txtbatch throws here.
                if (Convert.ToInt32(txtbatch.Text) <= batchno)
                {
                    flag = 0;


                }
            }
        }
    }
    /// <summary>
    /// Loads the per-type summary for the entered date and DP id from show_batch_nsdl, folds the
    /// inter-depository variants into one row, binds it to gridSummary and enables create and
    /// download when rows exist.
    /// </summary>
    private void BindGrid()
    {
        DataSet ds = new DataSet();
        using (SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
        {

            using (SqlCommand cmd = new SqlCommand("show_batch_nsdl", connection))
            {

                cmd.CommandType = CommandType.StoredProcedure;
                // The three '-' parts of the date text are reversed, so day-month-year input
                // becomes year-month-day; text with fewer than three parts throws
                // IndexOutOfRangeException.
                cmd.Parameters.AddWithValue("@batchdate", txtExecDate.Text.Split(new char[] { '-' })[2] + '-' + txtExecDate.Text.Split(new char[] { '-' })[1] + '-' + txtExecDate.Text.Split(new char[] { '-' })[0]);
                // The DP id comes from the session key usersegid; a missing key makes ToString
                // throw.
                cmd.Parameters.AddWithValue("@DpID", (System.Web.HttpContext.Current.Session["usersegid"].ToString()));
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {


                    da.Fill(ds);

                }
            }
        }

        // The procedure may return no result set at all, which gets the same alert as an empty
        // one.
        if (ds.Tables.Count > 0)
        {
            if (ds.Tables[0].Rows.Count > 0)
            {

                System.Data.DataTable dt = new DataTable();
                System.Data.DataTable dtt = ds.Tables[0];
                // Clone copies only the columns, so dt starts empty and receives just the rows
                // that are kept.
                dt = dtt.Clone();
                int qua = 0;
                foreach (DataRow rr in dtt.Rows)
                {



                    // Column 1 holds the type label; the three inter-depository variants are
                    // summed instead of copied, and their column 3 must parse as an int.
                    if (rr[1].ToString() == "Inter-Depository(Mkt.)(E)" || rr[1].ToString() == "Inter-Depository(OffMkt.)" || rr[1].ToString() == "Inter-Depository(Mkt.)(N)")
                    {

                        qua += Convert.ToInt32(rr[3].ToString());
                    }
                    else
                    {
                        dt.ImportRow(rr);
                    }
                }

                // Example: variant rows with 4 and 6 in column 3 give one appended
                // Inter-Depository row with 10; if they sum to 0 they vanish with no combined row.
                if (qua > 0)
                {

                    DataRow row = dt.NewRow();
                    // Columns 0 and 2 of the combined row are copied from the first result row,
                    // whatever its type.
                    row[0] = ds.Tables[0].Rows[0][0].ToString();
                    row[1] = "Inter-Depository";
                    row[2] = ds.Tables[0].Rows[0][2].ToString();
                    row[3] = qua.ToString();
                    dt.Rows.Add(row);

                }
            



                gridSummary.DataSource = dt;
                gridSummary.DataBind();

                // These are the only shown lines that enable the create and download buttons.
                if (gridSummary.Rows.Count != 0)
                {
                    btncreate.Enabled = true;
                    Download.Enabled = true;
                }
            }
            else
            {

                // Nothing is bound on this path, so the grid keeps the rows it held from the
                // previous request.
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('There is No More Record To Create.Please Download Your File if Already Created.');", true);
                return;

            }
        }
        else
        {
            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('There is No More Record To Create.Please Download Your File if Already Created.');", true);
        }
    }
    /// <summary>
    /// Show button: rebuilds the summary grid for the date currently entered.
    /// </summary>
    protected void btnshow_Click(object sender, EventArgs e)
    {
        BindGrid();
    }
    protected void gridSummary_RowCommand(object sender, GridViewCommandEventArgs e)
    {
    }
    /// <summary>
    /// Builds the old-layout file: collects ticked labels, runs sp_nsdl_export for the batch, date
    /// and DP id, releases unticked types in Trans_nsdlOffline, clears their tables and totals,
    /// rebuilds counts and totals, then writes, records and announces the file. Exceptions
    /// propagate to btncreate_Click.
    /// </summary>
    public void old()
    {
        DataSet ds = new DataSet();



        // trantype collects the labels of ticked rows, each padded with spaces, e.g. " Market
        // Demat "; it is rebuilt from scratch on every call.
        this.ViewState["trantype"] = "";

        for (int i = 0; i < gridSummary.Rows.Count; i++)
        {
            GridViewRow row = gridSummary.Rows[i];
            CheckBox chb = (CheckBox)row.FindControl("chb1");
            if (chb.Checked)
            {
                // The label is read from grid cell 2; the labels used in this layout contain no
                // spaces, so splitting on ' ' later recovers them intact.
                this.ViewState["trantype"] = (this.ViewState["trantype"].ToString()) + " " + gridSummary.Rows[i].Cells[2].Text + " ";

            }
        }


        using (SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {

            using (SqlDataAdapter da = new SqlDataAdapter("sp_nsdl_export", conn))
            {
                da.SelectCommand.Parameters.AddWithValue("@batch_num", this.txtbatch.Text);
                da.SelectCommand.Parameters.AddWithValue("@operatorid", Session["userid"].ToString());
                da.SelectCommand.Parameters.AddWithValue("@batchdate", txtExecDate.Text.Split(new char[] { '-' })[2] + '-' + txtExecDate.Text.Split(new char[] { '-' })[1] + '-' + txtExecDate.Text.Split(new char[] { '-' })[0]);
                da.SelectCommand.Parameters.AddWithValue("@dpid", System.Web.HttpContext.Current.Session["usersegid"].ToString());
                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                // A CommandTimeout of 0 lets the export procedure run without a time limit.
                da.SelectCommand.CommandTimeout = 0;

                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                // The result tables are used by position: table 0 carries totalno_detailrecords,
                // table 7 the totals, table 3 the market and off-market instructions, and the
                // resets below tie 1 to Reversible, 2 to IR-Reversible, 4 to Inter-Settlement, 5
                // to Inter-Depository and 6 to Demat.
                da.Fill(ds);

                // Closed after the fill; the update below reopens the same connection because its
                // State is no longer Open.
                conn.Close();
                // Splitting on single spaces yields empty entries between labels; they match no
                // label and are ignored by every check below.
                string[] s = this.ViewState["trantype"].ToString().Split(' ');
                string type = "";
                for (int ii = 0; ii < s.Length; ii++)
                {

                    // Each known label adds its fixed code list; unknown or empty entries add
                    // nothing.
                    if (s[ii].ToString().Trim() == "Market")
                    {
                        type += "1,";
                    }
                    else if (s[ii].ToString().Trim() == "Off-Market")
                    {
                        type += "2,";

                    }
                    else if (s[ii].ToString().Trim() == "Inter-Depository")
                    {
                        type += "4,";

                    }
                    else if (s[ii].ToString().Trim() == "Inter-Settlement")
                    {
                        type += "5,";

                    }
                    else if (s[ii].ToString().Trim() == "Demat")
                    {
                        type += "12,";

                    }
                    else if (s[ii].ToString().Trim() == "Reversible")
                    {
                        type += "10,";

                    }
                    else if (s[ii].ToString().Trim() == "IR-Reversible")
                    {
                        type += "11,";

                    }

                }
                

                // Drops the trailing comma, so "1,12," becomes "1,12"; if no ticked label matched,
                // type is empty, Substring gets length -1 and throws.
                type = type.Substring(0, type.Length - 1);


                // Releases the rows of this batch and date whose transaction type is not among the
                // ticked codes by nulling their batch user, time and number. The date is compared
                // on the first ten characters of style 121, which is why txtExecDate is rebuilt as
                // year-month-day. Only the fixed code literals enter the IN list.
                using (SqlCommand cmd = new SqlCommand("update Trans_nsdlOffline set NsdlOffline_BatchGenerateUser=null,NsdlOffline_BatchGenerationDateTime= null ,NsdlOffline_BatchNumber=null where NsdlOffline_BatchNumber=@batch_num and (SUBSTRING(CONVERT(varchar(20), NsdlOffline_TransactionDate, 121), 1, 10) = @batchdate)  and  NsdlOffline_TransactionType not in (" + type + ")", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@batch_num", this.txtbatch.Text);
                    cmd.Parameters.AddWithValue("@batchdate", txtExecDate.Text.Split(new char[] { '-' })[2] + '-' + txtExecDate.Text.Split(new char[] { '-' })[1] + '-' + txtExecDate.Text.Split(new char[] { '-' })[0]);
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    cmd.ExecuteNonQuery();
                }




                // Each of these loops breaks when its label is present; reaching the last entry
                // without a match means the type was not ticked, so its detail table is Reset,
                // which removes rows and columns so nothing is written, and its total in table 7
                // becomes fifteen zeros.
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Inter-Depository")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {
                            ds.Tables[5].Reset();
                            ds.Tables[7].Rows[0]["InterDepositoryDeliveryQty"] = "000000000000000";
                            ds.Tables[7].AcceptChanges();
                        }

                    }

                }

                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Reversible")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {
                            ds.Tables[1].Reset();
                            ds.Tables[7].Rows[0]["DeliveryOutInstructionTotalQty"] = "000000000000000";
                            ds.Tables[7].AcceptChanges();
                        }

                    }

                }
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "IR-Reversible")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {
                            ds.Tables[2].Reset();
                            ds.Tables[7].Rows[0]["IrreversibleDeliveryOutTotalQty"] = "000000000000000";
                            ds.Tables[7].AcceptChanges();
                        }

                    }

                }
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Inter-Settlement")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {
                            ds.Tables[4].Reset();
                            ds.Tables[7].Rows[0]["InterSettlementInstructionTotalQty"] = "000000000000000";
                            ds.Tables[7].AcceptChanges();
                        }

                    }

                }
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Demat")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {
                            ds.Tables[6].Reset();
                            ds.Tables[7].Rows[0]["DematInstructionTotalQty"] = "000000000000000";
                            ds.Tables[7].AcceptChanges();
                        }

                    }

                }


                // Market and off-market instructions share table 3; a copy is filtered while table
                // 3 is emptied, schema included, so the Merge further down refills it with only
                // the kept rows and their columns.
                DataTable dfpInstructions = ds.Tables[3].Copy();
                ds.Tables[3].Reset();
                long tempinstrqty = 0;
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Market")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {

                            for (int jj = 0; jj < dfpInstructions.Rows.Count; jj++)
                            {

                                // Rows with a non-empty othercmbpid are treated as Market; when
                                // Market is not ticked they are dropped and their quantities
                                // summed from the first 12 characters. Delete only marks a row, so
                                // the index loop still visits every row; AcceptChanges below
                                // removes the marked ones.
                                if (dfpInstructions.Rows[jj]["othercmbpid"].ToString().Trim() != "")
                                {
                                    tempinstrqty += Convert.ToInt64(dfpInstructions.Rows[jj]["Quantity"].ToString().Substring(0, 12));
                                    dfpInstructions.Rows[jj].Delete();
                                }
                            }

                        }

                    }

                }
                // The first 12 characters of the 15-character total are the whole quantity.
                // Example: "000000000120000" gives 120; removing 20 leaves 100, stored as
                // "000000000000100000".
                long InstrQty = Convert.ToInt64(ds.Tables[7].Rows[0]["DFPInstructionTotalQty"].ToString().Substring(0, 12)) - tempinstrqty;

                ds.Tables[7].Rows[0]["DFPInstructionTotalQty"] = "000000000000" + InstrQty.ToString() + "000";
                ds.Tables[7].AcceptChanges();
                dfpInstructions.AcceptChanges();
                tempinstrqty = 0;
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i].ToString().Trim() == "Off-Market")
                    {
                        break;
                    }
                    else
                    {
                        if (i == s.Length - 1)
                        {

                            for (int jj = 0; jj < dfpInstructions.Rows.Count; jj++)
                            {

                                // Rows with an empty othercmbpid form the Off-Market side and are
                                // dropped when Off-Market is not ticked.
                                if (dfpInstructions.Rows[jj]["othercmbpid"].ToString().Trim() == "")
                                {
                                    tempinstrqty += Convert.ToInt64(dfpInstructions.Rows[jj]["Quantity"].ToString().Substring(0, 12));
                                    dfpInstructions.Rows[jj].Delete();
                                }
                            }

                        }

                    }

                }

                // Reads the padded total back as a number and cuts its last three digits. Example:
                // "000000000000100000" is 100000, which becomes 100; a zero total is left alone
                // because cutting three digits from "0" would throw.
                long InstrQty1 = Convert.ToInt64(ds.Tables[7].Rows[0]["DFPInstructionTotalQty"].ToString());
                if (InstrQty1 != 0)
                {
                    InstrQty1 = Convert.ToInt64(InstrQty1.ToString().Substring(0, InstrQty1.ToString().Length - 3));
                }

                // Stored as a plain number for now; it is padded back to 15 characters below.
                ds.Tables[7].Rows[0]["DFPInstructionTotalQty"] = InstrQty1 - tempinstrqty;
                ds.Tables[7].AcceptChanges();
                dfpInstructions.AcceptChanges();
                // Merge adds the copy's columns to the emptied table 3 and brings back only the
                // surviving rows.
                ds.Tables[3].Merge(dfpInstructions);

                string rr = "";
                // The record count covers detail tables 1 to 6; reset tables contribute 0.
                int rcount = ds.Tables[1].Rows.Count + ds.Tables[2].Rows.Count + ds.Tables[3].Rows.Count + ds.Tables[4].Rows.Count + ds.Tables[5].Rows.Count + ds.Tables[6].Rows.Count;
                rr = "00000" + rcount.ToString();
                // Padded to five digits, so 37 becomes "00037"; counts above 99999 keep only their
                // last five digits.
                ds.Tables[0].Rows[0]["totalno_detailrecords"] = rr.Substring(rr.Length - 5, 5);

                string temp = "";
                long InstrQty2 = Convert.ToInt64(ds.Tables[7].Rows[0]["DFPInstructionTotalQty"]);
                temp = "000000000000" + InstrQty2.ToString() + "000";
                // Example: 100 becomes "000000000000100000", of which the last 15 characters,
                // "000000000100000", are kept.
                ds.Tables[7].Rows[0]["DFPInstructionTotalQty"] = temp.Substring(temp.Length - 15, 15);
                long temp1 = 0;
                // The grand total adds the first 12 characters of each of the six totals; every
                // total must be at least 12 characters long and numeric there.
                temp1 = (Convert.ToInt64(ds.Tables[7].Rows[0]["DematInstructionTotalQty"].ToString().Substring(0, 12))) + (Convert.ToInt64(ds.Tables[7].Rows[0]["InterDepositoryDeliveryQty"].ToString().Substring(0, 12))) + (Convert.ToInt64(ds.Tables[7].Rows[0]["DeliveryOutInstructionTotalQty"].ToString().Substring(0, 12))) + (Convert.ToInt64(ds.Tables[7].Rows[0]["IrreversibleDeliveryOutTotalQty"].ToString().Substring(0, 12))) + (Convert.ToInt64(ds.Tables[7].Rows[0]["InterSettlementInstructionTotalQty"].ToString().Substring(0, 12))) + (Convert.ToInt64(ds.Tables[7].Rows[0]["DFPInstructionTotalQty"].ToString().Substring(0, 12)));


                string temp2 = "000000000000" + temp1.ToString() + "000";


                ds.Tables[7].Rows[0]["GrandTotalQty"] = temp2.Substring(temp2.Length - 15, 15);
                // A zero count after filtering means no file is written; only the final alert
                // below is shown.
                if (Convert.ToInt32(ds.Tables[0].Rows[0]["totalno_detailrecords"]) != 0)
                {

                    // The name comes from the database date text split on '/', taking the
                    // four-digit year from part 2 and then parts 0 and 1 in the order the current
                    // culture writes them, plus the time of day split on ':' as
                    // hour-minute-second. A date text without '/' makes this throw.
                    string savepath = "../ExportFiles/Dp Batch/Dp_" + (oDBEngine.GetDate().ToString()).Split('/')[2].Substring(0, 4) + "-" + (oDBEngine.GetDate().ToString()).Split('/')[0] + "-" + (oDBEngine.GetDate().ToString()).Split('/')[1] + " " + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[0] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[1] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[2] + "." + "TXT";

                    // The same name without the folder, stored as the file name in the export
                    // record.
                    string savepath1 = "Dp_" + (oDBEngine.GetDate().ToString()).Split('/')[2].Substring(0, 4) + "-" + (oDBEngine.GetDate().ToString()).Split('/')[0] + "-" + (oDBEngine.GetDate().ToString()).Split('/')[1] + " " + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[0] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[1] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[2] + "." + "TXT";




                    FileInfo nfile = new FileInfo(Server.MapPath(savepath));

                    // Passing false overwrites any file of the same name.
                    using (StreamWriter Writer = new StreamWriter(nfile.ToString(), false))
                    {

                        // rowcnt is the running sequence number, shared across all numbered tables
                        // and restarted at 1 for each file.
                        this.ViewState["rowcnt"] = 1;
                        int COLUMN_COUNT;
                        int ii;
                        string temp3;

                        ii = 0;
                        for (int i = 0; i < ds.Tables.Count; i++)
                        {


                            COLUMN_COUNT = ds.Tables[i].Columns.Count;
                            temp3 = "00000";





                            foreach (DataRow row in ds.Tables[i].Rows)
                            {




                                for (int JJ = 0; JJ < COLUMN_COUNT; JJ++)
                                {

                                    if (JJ == 2)
                                    {

                                        // Column 2 must convert to an integer in every written
                                        // row, or the write throws partway through the file.
                                        int s1 = Convert.ToInt32(row[2]);




                                        // Tables 0 and 7 keep their own column 2; every other
                                        // table, table 1 included, gets the next five-digit
                                        // sequence number there before the row is written.
                                        // Example: two rows in table 1 become 00001 and 00002, and
                                        // three rows in table 3 then get 00003 to 00005.
                                        if (i == 0 || i == 1 || i == 7)
                                        {

                                            if (i == 1)
                                            {

                                                temp3 = "00000";
                                                temp3 += (this.ViewState["rowcnt"]).ToString();
                                                temp3 = temp3.Substring(temp3.Length - 5, 5);

                                                row[2] = temp3.ToString();

                                                ii = Convert.ToInt32(this.ViewState["rowcnt"]);
                                                ii++;
                                                this.ViewState["rowcnt"] = ii;


                                            }

                                        }
                                        else
                                        {
                                            temp3 = "00000";
                                            temp3 += (this.ViewState["rowcnt"]).ToString();
                                            temp3 = temp3.Substring(temp3.Length - 5, 5);

                                            row[2] = temp3.ToString();

                                            ii = Convert.ToInt32(this.ViewState["rowcnt"]);
                                            ii++;
                                            this.ViewState["rowcnt"] = ii;

                                        }
                                    }
                                    // Columns are written back to back with no separator; null
                                    // values add nothing, and a line break ends each row.
                                    if (!Convert.IsDBNull(row[JJ]))
                                        Writer.Write(row[JJ]);
                                }
                                Writer.Write(Writer.NewLine);
                            }

                        }

                    }

                    // Kept for Download_Click in a later postback.
                    this.ViewState["savepath"] = savepath;

                    // The exchange id is looked up from the session's usersegid with quotes
                    // doubled; if no row matches, Rows[0] throws after the file is already written
                    // and the caller shows the failure alert.
                    String exch = oDBEngine.GetDataTable("tbl_master_companyexchange", " exch_internalid", "exch_tmcode='" + Session["usersegid"].ToString().Replace("'", "''") + "'").Rows[0][0].ToString();
                    using (SqlConnection conn1 = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_Insert_ExportFiles", conn1))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@userid", Session["userid"].ToString());
                            cmd.Parameters.AddWithValue("@segid", exch);
                            cmd.Parameters.AddWithValue("@file_type", "Dp Batch");
                            cmd.Parameters.AddWithValue("@file_name", savepath1);
                            cmd.Parameters.AddWithValue("@batch_number", txtbatch.Text);
                            // Substring(3) strips the leading "../", so the stored path is
                            // relative to the site folder.
                            cmd.Parameters.AddWithValue("@file_path", savepath.Substring(3));
                            if (conn1.State != ConnectionState.Open)
                                conn1.Open();
                            cmd.ExecuteNonQuery();
                        }
                    }

                    DirectoryInfo directory = new DirectoryInfo(Server.MapPath("../Documents/"));
                    // Files in Documents whose names end in nsdlv are deleted after each
                    // successful export.
                    FileInfo[] filelist = directory.GetFiles("*nsdlv");

                    // The success alert is registered before the deletions run.
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('Generated Successfully');", true);
                    for (int i = 0; i < filelist.Length; i++)
                    {
                        File.Delete(filelist[i].FullName);
                    }
                    return;
                }


                // Reached when the recomputed detail count is zero.
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('Can not be generated.There is no record.');", true);

            }
        }
    
    }
    /// <summary>
    /// Builds the newer layout in the same steps as old, with sp_nsdl_export_new, more labels, nine
    /// tables, six-digit counts and 18-character totals, and it filters only when the procedure
    /// reports detail records. Exceptions propagate to btncreate_Click.
    /// </summary>
    public void newversion()
    {

        DataSet ds = new DataSet();

        this.ViewState["trantype"] = "";

        for (int i = 0; i < gridSummary.Rows.Count; i++)
        {
            GridViewRow row = gridSummary.Rows[i];
            CheckBox chb = (CheckBox)row.FindControl("chb1");
            if (chb.Checked)
            {
                // Labels are joined with commas, e.g. ",Market ,CM pool to pool ", because some
                // labels in this layout contain spaces; the leading comma yields an empty first
                // entry that matches nothing.
                this.ViewState["trantype"] = (this.ViewState["trantype"].ToString()) + "," + gridSummary.Rows[i].Cells[2].Text + " ";

            }
        }


        using (SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {

            using (SqlDataAdapter da = new SqlDataAdapter("sp_nsdl_export_new", conn))
            {
                da.SelectCommand.Parameters.AddWithValue("@batch_num", this.txtbatch.Text);
                // Same parameters as the old export, except that the user is passed as
                // @BatchGenerateUser.
                da.SelectCommand.Parameters.AddWithValue("@BatchGenerateUser", Session["userid"].ToString());
                da.SelectCommand.Parameters.AddWithValue("@batchdate", txtExecDate.Text.Split(new char[] { '-' })[2] + '-' + txtExecDate.Text.Split(new char[] { '-' })[1] + '-' + txtExecDate.Text.Split(new char[] { '-' })[0]);
                da.SelectCommand.Parameters.AddWithValue("@dpid", System.Web.HttpContext.Current.Session["usersegid"].ToString());

                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                da.SelectCommand.CommandTimeout = 0;

                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                da.Fill(ds);

                conn.Close();

                // Filtering and total rebuilding run only when the procedure reports detail
                // records; otherwise the check further down sees zero, no batch rows are released
                // and only the no-record alert is shown.
                if (Convert.ToInt32(ds.Tables[0].Rows[0]["totalno_detailrecords"]) != 0)
                {
                    string[] s = this.ViewState["trantype"].ToString().Split(',');


                    string type = "";


                    for (int ss = 0; ss < s.Length; ss++)
                    {

                        if (s[ss].ToString().Trim() == "Market")
                        {
                            type += "1,";
                        }
                        else if (s[ss].ToString().Trim() == "Off-Market")
                        {
                            type += "2,";

                        }
                        else if (s[ss].ToString().Trim() == "Inter-Depository")
                        {
                            // Inter-Depository adds three codes at once.
                            type += "31,32,4,"; 

                        }
                        else if (s[ss].ToString().Trim() == "Inter-Settlement")
                        {
                            type += "5,";

                        }
                        else if (s[ss].ToString().Trim() == "Delivery Out(R)")
                        {
                            type += "61,";

                        }
                        else if (s[ss].ToString().Trim() == "Delivery Out(IR)")
                        {
                            type += "62,";

                        }

                        else if (s[ss].ToString().Trim() == "CM pool to pool")
                        {
                            type += "7,";

                        }
                        else if (s[ss].ToString().Trim() == "Demat")
                        {
                            type += "12,";

                        }
                        

                    }

                    // The trailing comma is dropped; if no label matched, type is empty and
                    // Substring throws.
                    type = type.Substring(0, type.Length - 1);
                    SqlCommand cmd;
                    // Same release of unticked types as the old layout, here with this layout's
                    // codes.
                    using (cmd = new SqlCommand("update Trans_nsdlOffline set NsdlOffline_BatchGenerateUser=null,NsdlOffline_BatchGenerationDateTime= null ,NsdlOffline_BatchNumber=null where NsdlOffline_BatchNumber=@batch_num and (SUBSTRING(CONVERT(varchar(20), NsdlOffline_TransactionDate, 121), 1, 10) = @batchdate)  and  NsdlOffline_TransactionType not in (" + type + ")", conn))
                    {
                        cmd.Parameters.AddWithValue("@batch_num", this.txtbatch.Text);
                        cmd.Parameters.AddWithValue("@batchdate", txtExecDate.Text.Split(new char[] { '-' })[2] + '-' + txtExecDate.Text.Split(new char[] { '-' })[1] + '-' + txtExecDate.Text.Split(new char[] { '-' })[0]);
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        cmd.CommandType = CommandType.Text;

                        cmd.ExecuteNonQuery();
                    }

                    // Table positions differ from the old layout: 1 Delivery Out(R), 2 Delivery
                    // Out(IR), 3 market and off-market, 4 Inter-Settlement, 5 Inter-Depository, 6
                    // CM pool to pool, 7 Demat, and 8 holds the totals, whose zeroed values are
                    // eighteen characters wide.
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Inter-Depository")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[5].Reset();
                                ds.Tables[8].Rows[0]["InterDepositoryDeliveryQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }

                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Delivery Out(R)")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[1].Reset();
                                ds.Tables[8].Rows[0]["DeliveryOutInstructionTotalQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }

                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "CM pool to pool")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[6].Reset();
                                ds.Tables[8].Rows[0]["CMpoolDeliveryQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Delivery Out(IR)")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[2].Reset();
                                ds.Tables[8].Rows[0]["IrreversibleDeliveryOutTotalQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Inter-Settlement")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[4].Reset();
                                ds.Tables[8].Rows[0]["InterSettlementInstructionTotalQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Demat")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {
                                ds.Tables[7].Reset();
                                ds.Tables[8].Rows[0]["DematInstructionTotalQty"] = "000000000000000000";
                                ds.Tables[8].AcceptChanges();
                            }

                        }

                    }


                    // Same split of table 3 as the old layout, but quantities are read from the
                    // first 15 characters of each field.
                    DataTable dfpInstructions = ds.Tables[3].Copy();
                    ds.Tables[3].Reset();
                    long tempinstrqty = 0;
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Market")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {

                                for (int jj = 0; jj < dfpInstructions.Rows.Count; jj++)
                                {

                                    if (dfpInstructions.Rows[jj]["othercmbpid"].ToString().Trim() != "")
                                    {
                                        tempinstrqty += Convert.ToInt64(dfpInstructions.Rows[jj]["Quantity"].ToString().Substring(0, 15));
                                        dfpInstructions.Rows[jj].Delete();
                                    }
                                }

                            }

                        }

                    }
                    // Example: total "000000000000120000" gives 120 from its first 15 characters;
                    // removing 20 leaves 100, stored as "000000000000000100000".
                    long InstrQty = Convert.ToInt64(ds.Tables[8].Rows[0]["DFPInstructionTotalQty"].ToString().Substring(0, 15)) - tempinstrqty;

                    ds.Tables[8].Rows[0]["DFPInstructionTotalQty"] = "000000000000000" + InstrQty.ToString() + "000";
                    ds.Tables[8].AcceptChanges();
                    dfpInstructions.AcceptChanges();
                    tempinstrqty = 0;
                    for (int i = 0; i < s.Length; i++)
                    {

                        if (s[i].ToString().Trim() == "Off-Market")
                        {
                            break;
                        }
                        else
                        {
                            if (i == s.Length - 1)
                            {

                                for (int jj = 0; jj < dfpInstructions.Rows.Count; jj++)
                                {

                                    if (dfpInstructions.Rows[jj]["othercmbpid"].ToString().Trim() == "")
                                    {
                                        tempinstrqty += Convert.ToInt64(dfpInstructions.Rows[jj]["Quantity"].ToString().Substring(0, 15));
                                        dfpInstructions.Rows[jj].Delete();
                                    }
                                }

                            }

                        }

                    }

                    // "000000000000000100000" reads as 100000, which is cut to 100.
                    long InstrQty1 = Convert.ToInt64(ds.Tables[8].Rows[0]["DFPInstructionTotalQty"].ToString());
                    if (InstrQty1 != 0)
                    {
                        InstrQty1 = Convert.ToInt64(InstrQty1.ToString().Substring(0, InstrQty1.ToString().Length - 3));
                    }

                    ds.Tables[8].Rows[0]["DFPInstructionTotalQty"] = InstrQty1 - tempinstrqty;
                    ds.Tables[8].AcceptChanges();
                    dfpInstructions.AcceptChanges();
                    ds.Tables[3].Merge(dfpInstructions);

                    string tota = "";
                    // The count now includes table 7 and is padded to six digits, so 37 gives
                    // "000037".
                    int rcount = ds.Tables[1].Rows.Count + ds.Tables[2].Rows.Count + ds.Tables[3].Rows.Count + ds.Tables[4].Rows.Count + ds.Tables[5].Rows.Count + ds.Tables[6].Rows.Count + ds.Tables[7].Rows.Count;
                    tota = "000000" + rcount.ToString();
                    ds.Tables[0].Rows[0]["totalno_detailrecords"] = tota.Substring(tota.Length - 6, 6);

                    string temp = "";
                    long InstrQty2 = Convert.ToInt64(ds.Tables[8].Rows[0]["DFPInstructionTotalQty"]);
                    temp = "000000000000000" + InstrQty2.ToString() + "000";
                    // The last 18 characters are kept: 100 gives "000000000000100000".
                    ds.Tables[8].Rows[0]["DFPInstructionTotalQty"] = temp.Substring(temp.Length - 18, 18);
                    long temp1 = 0;
                    // The grand total adds seven totals, CMpoolDeliveryQty included, each read
                    // from its first 15 characters.
                    temp1 = (Convert.ToInt64(ds.Tables[8].Rows[0]["DematInstructionTotalQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["InterDepositoryDeliveryQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["DeliveryOutInstructionTotalQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["IrreversibleDeliveryOutTotalQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["InterSettlementInstructionTotalQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["DFPInstructionTotalQty"].ToString().Substring(0, 15))) + (Convert.ToInt64(ds.Tables[8].Rows[0]["CMpoolDeliveryQty"].ToString().Substring(0, 15)));


                    string temp2 = "000000000000000" + temp1.ToString() + "000";


                    ds.Tables[8].Rows[0]["GrandTotalQty"] = temp2.Substring(temp2.Length - 18, 18);
                }

                // Checked again with the recomputed count, so ticking only types that have no rows
                // ends in the no-record alert.
                if (Convert.ToInt32(ds.Tables[0].Rows[0]["totalno_detailrecords"]) != 0)
                {

                    string savepath = "../ExportFiles/Dp Batch/Dp_" + (oDBEngine.GetDate().ToString()).Split('/')[2].Substring(0, 4) + "-" + (oDBEngine.GetDate().ToString()).Split('/')[0] + "-" + (oDBEngine.GetDate().ToString()).Split('/')[1] + " " + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[0] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[1] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[2] + "." + "TXT";

                    string savepath1 = "Dp_" + (oDBEngine.GetDate().ToString()).Split('/')[2].Substring(0, 4) + "-" + (oDBEngine.GetDate().ToString()).Split('/')[0] + "-" + (oDBEngine.GetDate().ToString()).Split('/')[1] + " " + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[0] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[1] + "-" + (oDBEngine.GetDate().TimeOfDay.ToString()).Split('.')[0].Split(':')[2] + "." + "TXT";




                    FileInfo nfile = new FileInfo(Server.MapPath(savepath));

                    // Overwrites any file of the same name; rowcnt below restarts at 1 for this
                    // file.
                    using (StreamWriter Writer = new StreamWriter(nfile.ToString(), false))
                    {

                        this.ViewState["rowcnt"] = 1;
                        int COLUMN_COUNT;
                        int ii;
                        string temp3;

                        ii = 0;
                        for (int i = 0; i < ds.Tables.Count; i++)
                        {

                            COLUMN_COUNT = ds.Tables[i].Columns.Count;
                            temp3 = "000000";





                            foreach (DataRow row in ds.Tables[i].Rows)
                            {




                                for (int JJ = 0; JJ < COLUMN_COUNT; JJ++)
                                {

                                    if (JJ == 2)
                                    {

                                        int s1 = Convert.ToInt32(row[2]);




                                        // Tables 0 and 8 keep their own column 2; all others,
                                        // table 1 included, get a six-digit running number such as
                                        // 000001 and 000002, continuing across tables.
                                        if (i == 0 || i == 1 || i == 8)
                                        {

                                            if (i == 1)
                                            {

                                                temp3 = "000000";
                                                temp3 += (this.ViewState["rowcnt"]).ToString();
                                                temp3 = temp3.Substring(temp3.Length - 6, 6);

                                                row[2] = temp3.ToString();

                                                ii = Convert.ToInt32(this.ViewState["rowcnt"]);
                                                ii++;
                                                this.ViewState["rowcnt"] = ii;


                                            }

                                        }
                                        else
                                        {
                                            temp3 = "000000";
                                            temp3 += (this.ViewState["rowcnt"]).ToString();
                                            temp3 = temp3.Substring(temp3.Length - 6, 6);

                                            row[2] = temp3.ToString();

                                            ii = Convert.ToInt32(this.ViewState["rowcnt"]);
                                            ii++;
                                            this.ViewState["rowcnt"] = ii;

                                        }
                                    }
                                    // Values are written without separators, nulls are skipped,
                                    // and each row ends with a line break.
                                    if (!Convert.IsDBNull(row[JJ]))
                                        Writer.Write(row[JJ]);
                                }
                                Writer.Write(Writer.NewLine);
                            }

                        }

                    }

                    // Kept for Download_Click in a later postback.
                    this.ViewState["savepath"] = savepath;

                    // If no exchange row matches usersegid, Rows[0] throws after the file is
                    // written and the caller shows the failure alert.
                    String exch = oDBEngine.GetDataTable("tbl_master_companyexchange", " exch_internalid", "exch_tmcode='" + Session["usersegid"].ToString().Replace("'", "''") + "'").Rows[0][0].ToString();
                    using (SqlConnection conn1 = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_Insert_ExportFiles", conn1))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@userid", Session["userid"].ToString());
                            cmd.Parameters.AddWithValue("@segid", exch);
                            cmd.Parameters.AddWithValue("@file_type", "Dp Batch");
                            cmd.Parameters.AddWithValue("@file_name", savepath1);
                            cmd.Parameters.AddWithValue("@batch_number", txtbatch.Text);
                            cmd.Parameters.AddWithValue("@file_path", savepath.Substring(3));
                            if (conn1.State != ConnectionState.Open)
                                conn1.Open();
                            cmd.ExecuteNonQuery();
                        }
                    }

                    DirectoryInfo directory = new DirectoryInfo(Server.MapPath("../Documents/"));
                    // Files in Documents ending in nsdlv are deleted after the export is recorded.
                    FileInfo[] filelist = directory.GetFiles("*nsdlv");

                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('Generated Successfully');", true);
                    for (int i = 0; i < filelist.Length; i++)
                    {
                        File.Delete(filelist[i].FullName);
                    }
                    return;
                }
                // Reached when the procedure reported no detail records or filtering left none.
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "di", "alert('There is No Record To Generate.');", true);
            }
        }
    }
}
