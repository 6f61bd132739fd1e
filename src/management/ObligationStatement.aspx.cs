/*
 * Builds a per-client statement of trades, charges, ledger balances and margins, and delivers it
 * in one of three ways: on screen one client at a time, as a single PDF through a Crystal report,
 * or as an HTML mail per client. displayCommClient is the shared entry point. It loads the
 * selected clients into the ViewState-backed dtClients, then hands off to bind_ClientDetails for
 * the paged screen view driven by CurrentPage and LastPage, or to bind_Print for the PDF.
 * bindTable and bindTableEmail both run Sp_ObligationStatement for the client held in CID and turn
 * its eight result tables into four HTML fragments: trades per series, a charges summary, a margin
 * table and a margin-adjusted net line. Both use the page-level ds DataSet and mtm field, so each
 * resets them before use. Every query takes its period either from the single dtfor picker or from
 * the dtfrom/dtto range, as chosen by ddldate.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;


public partial class management_ObligationStatement : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Data-access helper used for the access check, balance and fund-adjustment lookups, field
    /// lookups and mail sending. It is constructed with the same DBConnectionDefault app setting
    /// that the direct SqlConnection blocks further down open.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Formatting helper used for the pickers' edit format, for the dates shown to the user, and
    /// for every amount, quantity and rate written into the HTML and the report rows.
    /// </summary>
    Converter oconverter = new Converter();
    /// <summary>
    /// Holds the combined HTML of the last bindTableEmail call. LinkButton1_Click reads it as the
    /// mail body right after each call. It is a plain field, so it starts empty on every request.
    /// </summary>
    String EmailTable = "";
    #region PreInit
    /// <summary>
    /// On the first request only, the full request URL is passed to the page access check.
    /// Postbacks skip the call.
    /// </summary>
    protected void Page_PreInit(object sender, System.EventArgs e)
    {
        //***//Code for Page Level Charts Privilege
        if (!IsPostBack)
        {
            string path = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(path);
        }
        //***//Code for Page Level Charts Privilege Section Ends Here
    }
    #endregion
    /// <summary>
    /// Zero-based index into dtClients of the client shown on screen. It is kept in ViewState so
    /// the paging clicks keep their place across postbacks. An absent entry reads as 0. A stored
    /// value is parsed through Convert.ToInt16, so it is limited to the Int16 range.
    /// </summary>
    public int CurrentPage
    {
        get
        {
            // look for current page in ViewState
            object o = this.ViewState["CurrentPage"];
            if (o == null)
                return 0;	// default is top page
            else
                return Convert.ToInt16(o.ToString());
        }
        set
        {
            this.ViewState["CurrentPage"] = value;
        }
    }
    /// <summary>
    /// Index of the last row of dtClients, that is the row count minus one, set by
    /// displayCommClient. It is also kept in ViewState and reads as 0 when never set.
    /// ShowHidePreviousNext_of_Clients treats 0 and -1 as a list of at most one client and hides
    /// the paging buttons.
    /// </summary>
    public int LastPage
    {
        get
        {
            // look for last page in ViewState
            object o = this.ViewState["LastPage"];
            if (o == null)
                return 0;	// default is top page
            else
                return Convert.ToInt16(o.ToString());
        }

        set
        {
            this.ViewState["LastPage"] = value;
        }
    }
    /// <summary>
    /// A missing userid in session only queues the client-side SignOff script. The rest of the
    /// method still runs on the server.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        
        // First-load setup: the pickers get their format, default date and bounds; the client
        // search box is wired for Ajax lookup; the client-side Page_Load script is queued; and the
        // rate date grid is drawn.
        if (!IsPostBack)
        {
            date();
            // On every key release, txtClient passes itself, the 'SearchForTradeRegister' name and
            // the event to the client CallAjax function.
            txtClient.Attributes.Add("onkeyup", "CallAjax(this,'SearchForTradeRegister',event)");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
            RateDateFetch();
        }
    }
    /// <summary>
    /// Gives all three date pickers the same edit format, the same default date and the same
    /// financial-year bounds. It then stores the single-date picker's text in Session['billdate'].
    /// </summary>
    private void date()
    {
        this.dtfor.EditFormatString = oconverter.GetDateFormat("Date");
        this.dtfrom.EditFormatString = oconverter.GetDateFormat("Date");
        this.dtto.EditFormatString = oconverter.GetDateFormat("Date");
        // GetDateTimeFormats returns the server date in each standard format of the current
        // culture. Element 2 is parsed back with Convert.ToDateTime, so the default date depends
        // on that culture's format list.
        string[] strdate = oDBEngine.GetDate().GetDateTimeFormats();

        dtfor.Value = Convert.ToDateTime(strdate[2]);
        dtfrom.Value = Convert.ToDateTime(strdate[2]);
        dtto.Value = Convert.ToDateTime(strdate[2]);


        //Range Validation
        //------For DateFrom-----------//
        string finYear = HttpContext.Current.Session["LastFinYear"].ToString();
        // LastFinYear is split on '-' and both parts are used, so it must contain two year parts.
        // With fewer parts, SplitFinYear[1] throws.
        string[] SplitFinYear = finYear.Split('-');
        // Example: '2010-2011' yields '03-01-2010' and '04-30-2011'. Convert.ToDateTime reads
        // these month-first as 1 March 2010 and 30 April 2011 under a month-first culture.
        string FinYearStart = "03-01-" + SplitFinYear[0];
        string FinYearEnd = "04-30-" + SplitFinYear[1];

        // Each picker gets the same MinDate and MaxDate, so single-date and range selections are
        // confined to one window.
        dtfor.MinDate = Convert.ToDateTime(FinYearStart);
        dtfor.MaxDate = Convert.ToDateTime(FinYearEnd);
        dtfrom.MinDate = Convert.ToDateTime(FinYearStart);
        dtfrom.MaxDate = Convert.ToDateTime(FinYearEnd);
        dtto.MinDate = Convert.ToDateTime(FinYearStart);
        dtto.MaxDate = Convert.ToDateTime(FinYearEnd);
        //---End---DateRange Validation------//

        Session["billdate"] = dtfor.Text;
        
    }
    /// <summary>
    /// Screen output runs only while the Screen radio is checked. displayCommClient tests rbScreen
    /// again to choose the screen path over the PDF path.
    /// </summary>
    protected void btnScreen_Click(object sender, EventArgs e)
    {
        if (rbScreen.Checked)
        {
            displayCommClient();
        }
    }
    /// <summary>
    /// Loads the client list into the ViewState-backed dtClients. The filters are the chosen date
    /// or dates, the session segment, company, branch hierarchy and exchange segment, and
    /// optionally one client. It then resets paging and renders either the first client on screen
    /// or the whole list as a PDF. The screen, print and mail buttons all start here.
    /// </summary>
    private void displayCommClient()
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Sp_CommClientSelect]";
            cmd.CommandType = CommandType.StoredProcedure;
            // ddldate value '0' means single-date mode: only dtfor is sent, and @todate gets the
            // literal text 'NA'. Any other value sends the dtfrom/dtto range. Every query in this
            // class repeats this switch, so all parts of one statement cover the same period.
            if (ddldate.SelectedItem.Value == "0")
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfor.Value);
                cmd.Parameters.AddWithValue("@todate", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
                cmd.Parameters.AddWithValue("@todate", dtto.Value);
            }

            // usersegid must parse as an Int32, and LastCompany must be present. Otherwise
            // ToString or Convert throws before the query runs.
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@BranchId", Session["userbranchHierarchy"]);
            cmd.Parameters.AddWithValue("@ExchangeSegmentID", HttpContext.Current.Session["ExchangeSegmentID"]);
            // When rbUser holds 'A', the chosen client is cleared, so @ClientsID receives 'NA'. An
            // empty clientid sends 'NA' in the same way.
            if (rbUser.Value == "A")
            {
                clientid.Value = "";
            }
            if (clientid.Value == "")
            {
                cmd.Parameters.AddWithValue("@ClientsID", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@ClientsID", clientid.Value);
            }

            // The adapter opens and closes the connection itself during Fill. CommandTimeout 0
            // removes the time limit, so a slow procedure keeps the request waiting instead of
            // raising a timeout.
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            cmd.CommandTimeout = 0;
            // Reset drops both rows and columns, so the table takes on whatever schema the
            // procedure returns this time. The DataTable object itself stays in ViewState.
            dtClients.Reset();
            sda.Fill(dtClients);
            // ClientTableEmail receives the same DataTable reference, not a copy.
            // LinkButton1_Click loops over it after this call returns.
            ClientTableEmail = dtClients;
        }
        // Example: three clients give LastPage 2 and CurrentPage 0. When no client is found, the
        // paging values are left as they were, and only the client-side norecord(1) script is
        // queued.
        if (dtClients.Rows.Count > 0)
        {
            LastPage = dtClients.Rows.Count - 1;
            CurrentPage = 0;
            if (rbScreen.Checked)
            {
                bind_ClientDetails();
            }
            else
            {
                bind_Print();
            }
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord(1);", true);
        }
    }
    /// <summary>
    /// Shows the client at CurrentPage. It writes the name, puts the ID into the hidden CID that
    /// bindTable reads, and builds an 'n of m Record.' caption; for example, CurrentPage 1 with
    /// three rows shows '2 of 3 Record.'. It then redraws the full statement for that client and
    /// refreshes the paging buttons.
    /// </summary>
    private void bind_ClientDetails()
    {
        // Rows are read only when LastPage is at least 0. The button refresh after the block runs
        // in every case.
        if (LastPage > -1)
        {
            CName.Text = dtClients.Rows[CurrentPage]["Name"].ToString();
            CID.Value = dtClients.Rows[CurrentPage]["ComCustomerTrades_CustomerID"].ToString();
            listRecord.Text = (CurrentPage + 1) + " of " + dtClients.Rows.Count.ToString() + " Record.";
            bindTable();
        }
        ShowHidePreviousNext_of_Clients();
    }
    /// <summary>
    /// Client list persisted in ViewState and created empty on first access. Because it travels
    /// with the page, paging clicks read rows from it without running Sp_CommClientSelect again.
    /// Its rows and columns add to the page's ViewState size.
    /// </summary>
    private DataTable dtClients
    {
        get
        {
            if (this.ViewState["dtClients"] == null)
                this.ViewState["dtClients"] = new DataTable();
            return (DataTable)this.ViewState["dtClients"];
        }
    }
    /// <summary>
    /// Result set shared by bindTable, bindTableEmail and bind_Print. Each of them resets it before
    /// its own Fill, so it always holds the results of whichever ran last.
    /// </summary>
    private DataSet ds = new DataSet();
    /// <summary>
    /// Per-contract mark-to-market figure. It is zeroed at the start of each render and again after
    /// each contract total line.
    /// </summary>
    private decimal mtm = 0;
    /// <summary>
    /// Runs Sp_ObligationStatement for the client in CID and writes four HTML fragments into
    /// display, displaySummary, displaymargin and displaymarginSummary. Result tables are used by
    /// position: 0 lists series, 1 brought-forward rows, 2 trades, 3 carried-forward rows, 4 and 5
    /// single-row charges, 6 the margin summary and 7 optional other charges. Signs decide layout:
    /// a negative figure is shown as its absolute value in the left, debit-side column of a pair,
    /// and any other figure in the right one.
    /// </summary>
    private void bindTable()
    {
        // total gathers the signed contract totals of all series. mtm_dr and mtm_cr gather the
        // debit and credit amounts for the contract currently being drawn.
        decimal total = 0;
        decimal mtm_dr = 0;
        decimal mtm_cr = 0;
        mtm = 0;
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "Sp_ObligationStatement";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@MasterSegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            cmd.Parameters.AddWithValue("@ClientsID", CID.Value);
            if (ddldate.SelectedItem.Value == "0")
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfor.Value);
                cmd.Parameters.AddWithValue("@todate", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
                cmd.Parameters.AddWithValue("@todate", dtto.Value);
            }
            SqlDataAdapter sda = new SqlDataAdapter();
            cmd.CommandTimeout = 0;
            sda.SelectCommand = cmd;
            ds.Reset();
            sda.Fill(ds);
        }

        // With no series rows, none of the four display elements is assigned, and only norecord(1)
        // is queued.
        if (ds.Tables[0].Rows.Count != 0)
        {
            string display_String = string.Empty;
            string Display_Margin = string.Empty;
            string Display_MarginSummary = string.Empty;
            // Convert.ToChar(34) is the double-quote character, used here to quote the attribute
            // values. The table has 11 columns, and every row below fills them: nine label or
            // figure cells, then Amount Dr. and Amount Cr.
            display_String = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            display_String += "<tr style=\"background-color: white;\">";
            display_String += "<td align=\"left\" colspan=11><b>NORMAL OBLIGATION<b/></td></tr>";
            display_String += "<tr style=\"background-color: #DBEEF3;\"><td align=\"center\">Trade Date</td>";
            display_String += "<td align=\"center\">Ref No.</td>";
            display_String += "<td align=\"center\">Buy Lots</td>";
            display_String += "<td align=\"center\">Buy Price Units</td>";
            display_String += "<td align=\"center\">Sell Lots</td>";
            display_String += "<td align=\"center\">Sell Price Units</td>";
            display_String += "<td align=\"center\">Rate</td>";
            display_String += "<td align=\"center\">Brokerage</td>";
            display_String += "<td align=\"center\">Net Rate</td>";
            display_String += "<td align=\"center\">Amount Dr.</td>";
            display_String += "<td align=\"center\">Amount Cr.</td></tr>";
            // The opening balance label spans the first nine columns. Its date is the single date
            // in single-date mode, or the start of the range otherwise.
            if (ddldate.SelectedItem.Value == "0")
            {
                display_String = display_String + "<tr style=\"background-color:White;\"><td style=\"color:Blue;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none; \" align=\"right\" colspan=9><b>Opening Ledger Balance as on " + oconverter.ArrangeDate2(dtfor.Value.ToString()) + "<b/></td>";
            }
            else
            {
                display_String = display_String + "<tr style=\"background-color:White;\"><td style=\"color:Blue;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none; \" align=\"right\" colspan=9><b>Opening Ledger Balance as on " + oconverter.ArrangeDate2(dtfrom.Value.ToString()) + "<b/></td>";
            }
            // The balance is requested for the 'SYSTM00001' argument and this client. In range
            // mode both range ends are passed; in single mode dtfor is passed twice. Column 1 of
            // the first returned row is read as the balance, so the call must return at least one
            // row.
            DataTable OpeningBalance = new DataTable();
            if (ddldate.SelectedItem.Value == "0")
            {
                OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
            }
            else
            {
                OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
            }

            decimal OpeningValue = 0;
            OpeningValue = Convert.ToDecimal(OpeningBalance.Rows[0][1].ToString());
            // A negative opening balance appears as its absolute value under Amount Dr.; any other
            // value appears under Amount Cr. For example, -1500 shows 1500 in the Dr. column, and
            // 1500 shows in the Cr. column.
            if (OpeningValue < 0)
            {
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none;border-left-style: none; \"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(OpeningValue)) + "</b></td>";
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-left-style: none; \">&nbsp;</td></tr>";
            }
            else
            {
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none;border-left-style: none;  \">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-left-style: none; \"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(OpeningValue) + "</b></td></tr>";
            }

            // DataViews over tables 1 to 3 let each series pick out just its own rows through a
            // RowFilter on tabProductSeriesID.
            DataTable dtSeriesValue = new DataTable();
            dtSeriesValue = ds.Tables[1];
            DataTable dtBuyValue = new DataTable();
            dtBuyValue = ds.Tables[2];
            DataTable dtSettlementvalue = new DataTable();
            dtSettlementvalue = ds.Tables[3];
            DataView vbfseries = new DataView(dtSeriesValue);
            DataView vbuyvalue = new DataView(dtBuyValue);
            DataView vSettvalue = new DataView(dtSettlementvalue);
            mtm_dr = 0;
            mtm_cr = 0;
            mtm = 0;

            // Produces one block per series. Each block has a header line, then the series' B/F
            // rows, then its trades, then its C/F rows, and each C/F row is followed by a contract
            // total line.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The header line puts symbol, expiry, lot size and price-per into six cells, then
                // pads with five blank cells to reach 11 columns.
                display_String = display_String + "<tr style=\"background-color: white\"><td style=\"color:Blue;\" align=\"center\"><b>" + dr["tabSymbol"].ToString() + "</b></td>";
                display_String = display_String + "<td  align=\"center\">" + dr["Commodity_ExpiryDate"].ToString() + "</td>";
                display_String = display_String + "<td style=\"color:Blue;\" align=\"center\"><b>Lot Size:</b></td>";
                display_String = display_String + "<td align=\"center\"> " + dr["LotsSize"].ToString() + "</td>";
                display_String = display_String + "<td style=\"color:Blue;\" align=\"center\"><b>Price Per:</b></td>";
                display_String = display_String + "<td align=\"center\">" + dr["Priceper"].ToString() + "</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td></tr>";
                //Also 2 new Row will be added for BF Position and C/F Position
                vbfseries.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                // ToTable copies only the rows that pass the series filter set just above.
                DataTable dtbfserise = new DataTable();
                dtbfserise = ds.Tables[1];
                dtbfserise = vbfseries.ToTable();
                // Each B/F row shows, in order: buy lots, buy units, sell lots, sell units,
                // settlement price, an empty brokerage cell, net rate and the two amounts. Any
                // null field becomes an empty cell, so the row still has 11 columns.
                foreach (DataRow drbf in dtbfserise.Rows)
                {
                    display_String = display_String + "<tr style=\"background-color: #F0F8FF;\"><td style=\"color:Black;\" align=\"left\"><b>B/F Position<b/></td>";
                    display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    if (drbf["BFDAYBUY"] != DBNull.Value)
                    {
                        //BUY LOTS
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFDAYBUY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFBUYVALUE"] != DBNull.Value)
                    {
                        //BUYQUANTITY Units
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFBUYVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFDAYSELL"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFDAYSELL"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFSELLVALUE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFSELLVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFSettlementPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drbf["BFSettlementPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    if (drbf["BFNETRATE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drbf["BFNETRATE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFAMOUNTDR"] != DBNull.Value)
                    {
                        // An amount whose text is exactly '0.000000' counts as zero and is left
                        // blank. This test depends on the column printing with six decimals; a
                        // zero printed in another form would still be written out.
                        if (drbf["BFAMOUNTDR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            // The debit amount is printed as an absolute value, so its stored sign
                            // is not shown. The credit amount in the next branch keeps its sign.
                            display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(drbf["BFAMOUNTDR"]))) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFAMOUNTCR"] != DBNull.Value)
                    {
                        if (drbf["BFAMOUNTCR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(drbf["BFAMOUNTCR"].ToString())) + "</td></tr>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td></tr>";
                    }
                    // Amounts are added to the running sums even when they are displayed blank,
                    // and the debit side is summed as absolute values. Example: BFAMOUNTDR -500
                    // adds 500 to mtm_dr, and BFAMOUNTCR 300 adds 300 to mtm_cr.
                    if (drbf["BFAMOUNTDR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Math.Abs(Convert.ToDecimal(drbf["BFAMOUNTDR"]));
                    }
                    if (drbf["BFAMOUNTCR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr + Convert.ToDecimal(drbf["BFAMOUNTCR"]);
                    }
                }
                //End BF position
                //For Buy And Sell Value
                vbuyvalue.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                DataTable dtdaybuy = new DataTable();
                dtdaybuy = ds.Tables[2];
                dtdaybuy = vbuyvalue.ToTable();
                // row_cnt restarts for each series, so the alternating colours start over: the
                // first trade is White and the second is #fff0f5.
                int row_cnt = 0;//this is use to display alternatively color
                foreach (DataRow dtbuy in dtdaybuy.Rows)
                {
                    row_cnt = row_cnt + 1;
                    display_String = display_String + "<tr style=\"background-color: " + GetRowColor(row_cnt) + " ;text-align:center\">";
                    // Trade date, reference, buy lots and sell lots are printed as their raw
                    // ToString text. Units, prices, brokerage and amounts go through the
                    // converter's formatters.
                    display_String = display_String + "<td align=\"center\">" + dtbuy["ComCustomerTrades_TradeDate"].ToString() + "</td>";
                    display_String = display_String + "<td align=\"center\">" + dtbuy["ComCustomerTrades_ID"].ToString() + "</td>";
                    //BUY LOTS
                    display_String = display_String + "<td align=\"right\">" + dtbuy["BUYLOTS"].ToString() + "</td>";
                    //BUYQUANTITY Units
                    if (dtbuy["BUYQUANTITY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(dtbuy["BUYQUANTITY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    //SellLots
                    display_String = display_String + "<td align=\"right\">" + dtbuy["SELLLOTS"].ToString() + "</td>";
                    //SellQuantity Unit
                    if (dtbuy["SELLQUANTITY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(dtbuy["SELLQUANTITY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_UnitPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_UnitPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_UnitBrokerage"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_UnitBrokerage"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_NetRatePerUnit"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_NetRatePerUnit"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["AMOUNTDR"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(dtbuy["AMOUNTDR"].ToString()))) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["AMOUNTCR"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(dtbuy["AMOUNTCR"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    display_String = display_String + "</tr>";

                    // Trade amounts go into the same sums as the B/F amounts: debits as absolute
                    // values, credits as stored. Example: AMOUNTDR -200 and AMOUNTCR 900 add 200
                    // to mtm_dr and 900 to mtm_cr.
                    if (dtbuy["AMOUNTDR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Math.Abs(Convert.ToDecimal(dtbuy["AMOUNTDR"]));
                    }
                    if (dtbuy["AMOUNTCR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr + Convert.ToDecimal(dtbuy["AMOUNTCR"]);
                    }
                }

                //forC/F data
                vSettvalue.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                // C/F rows come from table 3, filtered to this series. The contract total is
                // produced only inside this loop. For a series with no C/F row, no total line is
                // drawn, and its B/F and trade amounts stay in mtm_dr and mtm_cr until the next
                // C/F row, which may belong to a later series.
                DataTable dtSettBuy = new DataTable();
                dtSettBuy = ds.Tables[3];
                dtSettBuy = vSettvalue.ToTable();
                foreach (DataRow drSettbuy in dtSettBuy.Rows)
                {
                    // The C/F row fills the same 11 columns, in this order: sell lots, sell units,
                    // buy lots, buy units, settlement price, an empty cell, net rate, CFAMOUNTCR,
                    // then CFAMOUNTDR. As a result, the sell figures sit under the Buy headers and
                    // CFAMOUNTCR sits under Amount Dr.
                    display_String = display_String + "<tr style=\"background-color: #F0F8FF;;text-align:center\"><td style=\"color:Black;\" align=\"left\"><b>C/F Position OR Expiry<b/></td>";
                    display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    if (drSettbuy["CFDAYSELL"] != DBNull.Value)
                    {
                        //Buy Lots
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFDAYSELL"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFSELLVALUE"] != DBNull.Value)
                    {
                        //BUY Units
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFSELLVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFDAYBUY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFDAYBUY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFBUYVALUE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFBUYVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFSettlementPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drSettbuy["CFSettlementPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    if (drSettbuy["CFNETRATE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drSettbuy["CFNETRATE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFAMOUNTCR"] != DBNull.Value)
                    {
                        if (drSettbuy["CFAMOUNTCR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(drSettbuy["CFAMOUNTCR"].ToString())) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFAMOUNTDR"] != DBNull.Value)
                    {
                        if (drSettbuy["CFAMOUNTDR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(drSettbuy["CFAMOUNTDR"].ToString()))) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    // C/F amounts enter the sums crosswise, each with its stored sign: CFAMOUNTCR
                    // is added to the debit side, and CFAMOUNTDR is subtracted from the credit
                    // side.
                    if (drSettbuy["CFAMOUNTCR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Convert.ToDecimal(drSettbuy["CFAMOUNTCR"]);
                    }
                    if (drSettbuy["CFAMOUNTDR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr - Convert.ToDecimal(drSettbuy["CFAMOUNTDR"]);
                    }

                    //allways show mtm
                    mtm = mtm + (mtm_cr - mtm_dr); //Make it to a common mtm.Also to be set to bind_Series row
                    // mtm is 0 before the preceding line, so it ends up equal to mtm_cr - mtm_dr.
                    // Example: mtm_dr of 700 plus CFAMOUNTCR 50 gives 750, and mtm_cr of 900 minus
                    // CFAMOUNTDR -100 gives 1000, so mtm is 250. The signed value is added to
                    // total before its sign is dropped for display.
                    total = total + mtm;//this total will get set to main total;						
                    // A negative contract total prints its absolute value under Amount Dr.; any
                    // other total prints under Amount Cr. The 250 from the example lands under Cr.
                    if (mtm < 0)
                    {
                        mtm = Math.Abs(mtm);
                        display_String = display_String + "<tr style=\"background-color: white;text-align:center\">";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\" colspan=9><u>Total MTM/FinSett for the Contract :</u></td>";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\"><b>" + oconverter.getFormattedvaluewithoriginalsign(mtm) + "</b></td>";
                        display_String = display_String + "<td align=\"right\">&nbsp;</td></tr>";
                    }
                    else
                    {
                        display_String = display_String + "<tr style=\"background-color: white;text-align:center\">";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\" colspan=9><u>Total MTM/FinSett for the Contract :</u></td>";
                        display_String = display_String + "<td align=\"right\">&nbsp;</td>";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\"><b>" + oconverter.getFormattedvaluewithoriginalsign(mtm) + "</b></td></tr>";
                    }
                    // The sums are cleared after every C/F row, so a second C/F row for the same
                    // series produces its own total line from its own amounts only.
                    mtm_dr = 0;
                    mtm_cr = 0;
                    mtm = 0;
                }
            }
            display_String = display_String + "</table>";
            //*******TOTAL SUMMARY*******//
            string display_String1 = string.Empty;
            // The charges summary is a three-column table. Each row has a label, then the figure:
            // in the middle column when negative, or in the right column otherwise. Figures are
            // printed as absolute values, so only the column position shows the sign.
            display_String1 = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            if (total < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\"><u>Total MTM/FinSett for All Contract :<u/></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td><td style=\"width:50px;\"></td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\"><u>Total MTM/FinSett for All Contract :<u/></td><td style=\"width:50px;\"></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td></tr>";
            }
            //Servicetaxonbrkg, Temp_TranCharge, Temp_ChargesResult,othercharges, charges
            decimal Servicetaxonbrkg = 0;
            // Each charge defaults to 0 when its field is null, so Total Charges always adds six
            // numbers. Tables 4 and 5 are read at row 0 without a count check, so the procedure
            // must return a row in each.
            decimal trancharge = 0;
            decimal charges = 0;
            decimal othercharge = 0;
            decimal STaxOnOtherCharges = 0;
            decimal SEBIFee = 0;
            // A charge line is printed only when its field is not null. A stored zero is still
            // printed.
            if (ds.Tables[4].Rows[0]["Servicetaxonbrkg"] != DBNull.Value)
            {
                Servicetaxonbrkg = Convert.ToDecimal(ds.Tables[4].Rows[0]["Servicetaxonbrkg"]);
                display_String1 = display_String1 + "<tr><td align=\"left\">Serv Tax & Cess on Brokerage :</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[4].Rows[0]["Servicetaxonbrkg"].ToString())) + "</td><td style=\"width:55px;\"></td></tr>";
            }
            if (ds.Tables[4].Rows[0]["SebiFee"] != DBNull.Value)
            {
                SEBIFee = Convert.ToDecimal(ds.Tables[4].Rows[0]["SebiFee"]);
                display_String1 = display_String1 + "<tr><td align=\"left\">Sebi Fee :</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[4].Rows[0]["SebiFee"].ToString())) + "</td><td style=\"width:55px;\"></td></tr>";
            }
            if (ds.Tables[5].Rows[0]["Temp_TranCharge"] != DBNull.Value)
            {
                trancharge = Convert.ToDecimal(ds.Tables[5].Rows[0]["Temp_TranCharge"]);
                display_String1 = display_String1 + "<tr><td align=\"left\">Transaction Charges :</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[5].Rows[0]["Temp_TranCharge"].ToString())) + "</td><td style=\"width:55px;\"></td></tr>";
            }
            if (ds.Tables[5].Rows[0]["charges"] != DBNull.Value)
            {
                charges = Convert.ToDecimal(ds.Tables[5].Rows[0]["charges"]);
                display_String1 = display_String1 + "<tr><td align=\"left\">Serv Tax & Cess on Tran Charge:</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[5].Rows[0]["charges"].ToString())) + "</td><td style=\"width:55px;\"></td></tr>";
            }
            // Table 7 is optional. With no rows, both other-charge figures stay 0 and neither line
            // is printed. Its Temp_OtherchargesName text goes into the HTML unchanged, as the
            // label of both lines.
            if (ds.Tables[7].Rows.Count > 0)
            {
                if (ds.Tables[7].Rows[0]["Temp_OtherchargesResult"] != DBNull.Value)
                {
                    othercharge = Convert.ToDecimal(ds.Tables[7].Rows[0]["Temp_OtherchargesResult"]);
                }
                if (ds.Tables[7].Rows[0]["othercharges"] != DBNull.Value)
                {
                    STaxOnOtherCharges = Convert.ToDecimal(ds.Tables[7].Rows[0]["othercharges"]);
                }
                if (ds.Tables[7].Rows[0]["Temp_OtherchargesResult"] != DBNull.Value)
                {
                    display_String1 = display_String1 + "<tr><td align=\"left\">" + ds.Tables[7].Rows[0]["Temp_OtherchargesName"] + " :</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(othercharge) + "</td><td style=\"width:55px;\"></td></tr>";
                    display_String1 = display_String1 + "<tr><td align=\"left\">Service Tax & Cess  On " + ds.Tables[7].Rows[0]["Temp_OtherchargesName"] + " :</td><td align=\"right\"> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(STaxOnOtherCharges) + "</td><td style=\"width:55px;\"></td></tr>";
                }
            }
            // Total Charges adds tax on brokerage, SebiFee, transaction charges, tax on
            // transaction charges, the other charge and its tax. Example: 100 + 5 + 30 + 5 + 10 +
            // 0 = 150.
            display_String1 = display_String1 + "<tr><td align=\"left\">Total Charges :</td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee) + "</b></td><td style=\"width:55px;\"></td></tr>";
            // The net bill is the contracts' total minus all charges. With total 1000 and charges
            // 150 it is 850, shown in the right column. With total 100 it is -50, shown as 50 in
            // the middle column.
            if (total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee) < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\"><u>Net Bill Amount:</u></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee))) + "</b></td><td style=\"width:55px;\"></td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\"><u>Net Bill Amount:</u></td><td style=\"width:50px;\"></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee))) + "</b></td></tr>";
            }
            //Add Net  Fund For the Period If Exist
            DataTable NetAdjustment = new DataTable();
            // The fund adjustment is requested with the single date, or with both range ends in
            // range mode. When it returns no rows, the adjustment counts as 0 and no line is
            // printed.
            if (ddldate.SelectedItem.Value == "0")
            {
                NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", CID.Value, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
            }
            else
            {
                NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", CID.Value, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfrom.Value), Convert.ToDateTime(dtto.Value));
            }
            decimal FundAdjustment = 0;
            if (NetAdjustment.Rows.Count > 0)
            {
                FundAdjustment = Convert.ToDecimal(NetAdjustment.Rows[0][0].ToString());
                if (FundAdjustment < 0)
                {
                    display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Fund Adjustment For the Period</td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(FundAdjustment)) + "</b></td><td style=\"width:50px;\"></td></tr>";
                }
                else
                {
                    display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Fund Adjustment For the Period</td><td style=\"width:50px;\"></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(FundAdjustment) + "</b></td></tr>";
                }

            }
            // The final balance adds the opening ledger balance and the fund adjustment to the net
            // bill. Example: 1000 - 150 + (-300 + 50) = 600, printed as 'Net Amount Payable To
            // You'. A negative result prints its absolute value as 'Net Amount Receivable By Us'.
            // The margin summary uses this adjusted total.
            total = (total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee)) + (OpeningValue + FundAdjustment);
            if (total < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Amount Receivable By Us:</td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td><td style=\"width:50px;\"></td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Amount Payable To You:</td><td style=\"width:50px;\"></td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(total) + "</b></td></tr>";
            }
            display_String1 = display_String1 + "</table>";
            //*******Margin Obligation STARTED*******//

            Display_Margin = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            // The margin table uses the same 11-column layout, with one header row and one figure
            // row. The figure row is opened here and closed inside whichever branch below runs.
            Display_Margin += "<tr style=\"background-color: white;\">";
            Display_Margin += "<td align=\"left\" colspan=11><b>MARGIN OBLIGATION<b/></td></tr>";
            Display_Margin += "<tr style=\"background-color: #DBEEF3;\"><td align=\"center\">Initial Margin</td>";
            Display_Margin += "<td align=\"center\">Add. Margin</td>";
            Display_Margin += "<td align=\"center\">Tender Margin</td>";
            Display_Margin += "<td align=\"center\">Delivery Margin</td>";
            Display_Margin += "<td align=\"center\">Spread Margin</td>";
            Display_Margin += "<td align=\"center\">Total Margin</td>";
            Display_Margin += "<td align=\"center\">Cash & FDR Dep</td>";
            Display_Margin += "<td align=\"center\">Collaterals</td>";
            Display_Margin += "<td align=\"center\">Total Deposit</td>";
            Display_Margin += "<td align=\"center\">Shortage</td>";
            Display_Margin += "<td align=\"center\">Excess</td></tr>";
            Display_Margin += "<tr style=\"background-color: white;\">";
            // The six margin figures come from row 0 of table 6 and are converted directly.
            // Convert.ToDecimal throws on DBNull, so these fields must be non-null for the row to
            // render.
            if (ds.Tables[6].Rows.Count > 0)
            {
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_InitialMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_AdditionalMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TenderMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_DeliveryMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_SpreadMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"])) + "</td>";
                //---Total Deposit--// 
                DataTable Cash = new DataTable();
                // The cash deposit is the balance returned for the 'SYSTM00002','SYSTM00003'
                // argument for this client. It is read from column 0 of the first row, whereas the
                // opening balance above uses column 1.
                if (ddldate.SelectedItem.Value == "0")
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));

                }
                else
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
                }

                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Cash.Rows[0][0].ToString())) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["coleteral"])) + "</td>";
                decimal TotalDeposit = 0;
                // Total deposit is cash plus the 'coleteral' field of table 6. Example: cash 4000
                // and coleteral 1000 give 5000.
                TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(ds.Tables[6].Rows[0]["coleteral"]);
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(TotalDeposit) + "</td>";
                decimal shortage = 0;
                decimal TotalMargin = 0;
                if (ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"] != DBNull.Value)
                {
                    TotalMargin = Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"]);
                }
                // shortage is the deposit minus the required total margin. For example, 5000 -
                // 6000 = -1000 prints 1000 under Shortage, while 5000 - 4500 = 500 prints under
                // Excess. The same sign chooses the summary wording below.
                shortage = TotalDeposit - TotalMargin;
                if (shortage < 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(shortage)) + "</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\"></td></tr>";
                }
                else
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\"></td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(shortage) + "</td></tr>";
                }
                Display_Margin = Display_Margin + "</table>";
                Display_MarginSummary = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
                Display_MarginSummary = Display_MarginSummary + "<tr>";
                // With a shortage, the margin-adjusted figure is total + shortage. For example,
                // 600 + (-1000) = -400 prints 400 as 'Receivable BY Us', and 600 + (-200) = 400
                // prints as 'Payable'. With no shortage, the excess is not added; total is printed
                // alone and its sign chooses the wording. A total of exactly 0 reads as
                // receivable.
                if (shortage < 0)
                {
                    if (total + shortage > 0)
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable  After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                    else
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                }
                else if (total > 0)
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable To You After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                else
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                Display_MarginSummary = Display_MarginSummary + "<td align=\"right\" style=\"width:50px;\"></td></tr>";
                Display_MarginSummary = Display_MarginSummary + "</table>";
                shortage = 0;
                TotalMargin = 0;
            }
            else
            {
                // With no margin row, the six margin cells get the double literal 0.00 joined into
                // the string, which renders as '0', not as a formatted amount.
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                DataTable Cash = new DataTable();
                if (ddldate.SelectedItem.Value == "0")
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));

                }
                else
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
                }
                decimal TotalDeposit = 0;
                // If the cash query returns no rows, the cash and collateral cells are not
                // written, and TotalDeposit stays 0.
                if (Cash.Rows.Count > 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Cash.Rows[0][0].ToString())) + "</td>";
                    Display_Margin = Display_Margin + "<td  align=\"right\">" + 0.00 + "</td>";
                    TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(0.00);
                }
                Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(TotalDeposit) + "</td>";
                decimal shortage = 0;
                decimal TotalMargin = 0;
                TotalMargin = Convert.ToDecimal(0.00);

                // TotalMargin is fixed at 0 here, so shortage equals the deposit. A non-negative
                // deposit therefore lands under Excess, and the summary below uses total alone.
                shortage = TotalDeposit - TotalMargin;
                if (shortage < 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(shortage)) + "</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\"></td></tr>";
                }
                else
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\"></td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(shortage) + "</td></tr>";
                }
                Display_Margin = Display_Margin + "</table>";
                Display_MarginSummary = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
                Display_MarginSummary = Display_MarginSummary + "<tr>";
                if (shortage < 0)
                {
                    if (total + shortage > 0)
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable  After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                    else
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                }
                else if (total > 0)
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable To You After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                else
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\"><b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                Display_MarginSummary = Display_MarginSummary + "<td align=\"right\" style=\"width:50px;\"></td></tr>";
                Display_MarginSummary = Display_MarginSummary + "</table>";
                shortage = 0;
                TotalDeposit = 0;
            }
            if (ds.Tables[0].Rows.Count == 0)
            {
                display_String = string.Empty;
                display_String1 = string.Empty;
                Display_Margin = string.Empty;
                Display_MarginSummary = string.Empty;
            }
            // All four fragments are assigned together, replacing whatever the previous client's
            // render left in them.
            display.InnerHtml = display_String;
            displaySummary.InnerHtml = display_String1;
            displaymargin.InnerHtml = Display_Margin;
            displaymarginSummary.InnerHtml = Display_MarginSummary;
            // displaydate receives the period text: one arranged date, or two arranged dates
            // joined with ' to ' for a range. The displayresult script is queued after it.
            if (ddldate.SelectedItem.Value == "0")
            {
                string date = oconverter.ArrangeDate2(dtfor.Value.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
            }
            else
            {
                string date = oconverter.ArrangeDate2(dtfrom.Value.ToString()) + " to " + oconverter.ArrangeDate2(dtto.Value.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
            }
            ScriptManager.RegisterStartupScript(this, this.GetType(), "displaygrid", "displayresult();", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord(1);", true);
        }
    }
    /// <summary>
    /// Alternates row colours by parity: an even i gives #fff0f5, and an odd i gives White. The
    /// test reads i before its increment. Callers count rows from 1, so row 1 is White and row 2 is
    /// #fff0f5.
    /// </summary>
    protected string GetRowColor(int i)
    {
        if (i++ % 2 == 0)
        {
            return "#fff0f5";
        }
        return "White";
    }
    /// <summary>
    /// When LastPage is 0 or -1, all four paging buttons are hidden. Otherwise they are shown, and
    /// which ones are enabled depends on position: on the last row Next and Last are disabled; on
    /// the first row First and Previous are disabled; in between, all four are enabled. Example:
    /// with LastPage 2 and CurrentPage 2, only First and Previous are enabled.
    /// </summary>
    private void ShowHidePreviousNext_of_Clients()
    {
        if (LastPage == 0 || LastPage == -1)
        {
            ASPxFirst.Style["Display"] = "none";
            ASPxPrevious.Style["Display"] = "none";
            ASPxNext.Style["Display"] = "none";
            ASPxLast.Style["Display"] = "none";
        }
        else
        {
            ASPxFirst.Style["Display"] = "Display";
            ASPxPrevious.Style["Display"] = "Display";
            ASPxNext.Style["Display"] = "Display";
            ASPxLast.Style["Display"] = "Display";
        }

        // The LastPage != 0 guards keep a one-client list out of both end cases, so it falls to
        // the branch that enables all four buttons, which are hidden anyway.
        if (CurrentPage == LastPage && LastPage != 0)
        {
            ASPxFirst.Enabled = true;
            ASPxPrevious.Enabled = true;
            ASPxNext.Enabled = false;
            ASPxLast.Enabled = false;
        }
        else if (CurrentPage == 0 && LastPage != 0)
        {
            ASPxFirst.Enabled = false;
            ASPxPrevious.Enabled = false;
            ASPxNext.Enabled = true;
            ASPxLast.Enabled = true;
        }
        else
        {
            ASPxFirst.Enabled = true;
            ASPxPrevious.Enabled = true;
            ASPxNext.Enabled = true;
            ASPxLast.Enabled = true;
        }
    }
    /// <summary>
    /// Each paging handler moves CurrentPage and redraws through bind_ClientDetails. That runs
    /// Sp_ObligationStatement again for the newly selected client; only the client list is reused
    /// from ViewState.
    /// </summary>
    protected void ASPxFirst_Click(object sender, EventArgs e)
    {
        CurrentPage = 0;
        bind_ClientDetails();
    }

    protected void ASPxPrevious_Click(object sender, EventArgs e)
    {
        // Previous and Next check the bounds first, so a click at either end changes nothing and
        // skips the redraw.
        if (CurrentPage > 0)
        {
            CurrentPage -= 1;
            bind_ClientDetails();
        }
    }

    protected void ASPxNext_Click(object sender, EventArgs e)
    {
        if (CurrentPage < LastPage)
        {
            CurrentPage += 1;
            bind_ClientDetails();
        }
    }

    protected void ASPxLast_Click(object sender, EventArgs e)
    {
        CurrentPage = LastPage;
        bind_ClientDetails();
    }
    /// <summary>
    /// Segment lookup result split on commas by bind_Print. Only element 0 is used, as segmentname
    /// on each enriched report row.
    /// </summary>
    string[] idlist;
    protected void btnPrint_Click(object sender, EventArgs e)
    {
        // Print runs only while rbPrint is checked. displayCommClient then takes the bind_Print
        // path whenever rbScreen is not checked.
        if (rbPrint.Checked)
        {
            displayCommClient();
        }
    }
    #region Bind_Print/export
    /// <summary>
    /// Exports one PDF covering every client in dtClients through the obligationreport.rpt Crystal
    /// report. It runs Sp_ObligationStatement_CRYSTAL once for all clients and adds calculated
    /// columns to result table 0. It fills those columns client by client, rewrites the numeric
    /// columns as display text, attaches the logo bytes to every row, and streams the report into
    /// the current response.
    /// </summary>
    private void bind_Print()
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            // Builds a quoted, comma-separated ID list; for example, clients C1 and C2 give
            // 'C1','C2'. With no rows, clients would stay null, but displayCommClient calls this
            // only when dtClients has rows.
            string clients = null;

            for (int i = 0; i < dtClients.Rows.Count; i++)
            {
                if (clients == null)
                {
                    clients = "'" + dtClients.Rows[i]["ComCustomerTrades_CustomerID"].ToString() + "'";
                }
                else
                {
                    clients = clients + ",'" + dtClients.Rows[i]["ComCustomerTrades_CustomerID"].ToString() + "'";
                }
            }

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Sp_ObligationStatement_CRYSTAL]";
            cmd.CommandType = CommandType.StoredProcedure;
            if (ddldate.SelectedItem.Value == "0")
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfor.Value);
                cmd.Parameters.AddWithValue("@todate", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
                cmd.Parameters.AddWithValue("@todate", dtto.Value);
            }
            //fromdate,todate,segment,companyid,MasterSegment,ClientList

            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@MasterSegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            cmd.Parameters.AddWithValue("@ClientsID", clients);

            SqlDataAdapter sda = new SqlDataAdapter();
            cmd.CommandTimeout = 0;
            sda.SelectCommand = cmd;
            ds.Reset();
            sda.Fill(ds);

            // These columns are added for the report. They are filled below only on the first
            // matching row of each client and stay null on other rows. A name already present in
            // the result would make Columns.Add throw.
            ds.Tables[0].Columns.Add("segmentname", Type.GetType("System.String"));
            ds.Tables[0].Columns.Add("email", Type.GetType("System.String"));
            ds.Tables[0].Columns.Add("openingbalance", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("cashdep", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("totaldeposit", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("stortageexcesspositive", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("stortageexcessnegative", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("netfundpositive", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("netfundnegative", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("netbillpositive", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("netbillnegative", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("adjustmarginshortagepositive", Type.GetType("System.Decimal"));
            ds.Tables[0].Columns.Add("adjustmarginshortagenegative", Type.GetType("System.Decimal"));

            //get the segment details
            string[,] segname = oDBEngine.GetFieldValue("tbl_master_companyExchange", "(select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId as Comp", "tbl_master_companyExchange.exch_internalId='" + Convert.ToInt32(Session["usersegid"].ToString()) + "'", 1);
            // The text 'n' in cell [0,0] is treated as no result. Otherwise the first value is
            // split on commas. The email lookup below uses the same test; when that test fails,
            // idlistemail keeps its single empty-string entry.
            if (segname[0, 0] != "n")
                idlist = segname[0, 0].ToString().Split(',');
            //get the email
            string[,] emailID = oDBEngine.GetFieldValue("tbl_master_email", "eml_email", "eml_cntid='" + Session["LastCompany"].ToString() + "'", 1);
            if (emailID[0, 0] != "n")
                idlistemail = emailID[0, 0].ToString().Split(',');
            //****end******//
            string[] str = clients.Split(',');
            // lastIndex makes the scan forward-only. For each client, in list order, rows are
            // searched from just after the previous match, and only the first matching row is
            // enriched before the break. Example: with rows A, A, B and list A, B, client A
            // matches row 0, the search for B starts at row 1 and matches row 2, and row 1 keeps
            // null calculated columns. A client found nowhere leaves lastIndex unchanged.
            int lastIndex = 0;
            //get the data & set it to dataset
            for (int i = 0; i < str.Length; i++)
            {
                // Strips the quotes added when the list was built, so 'C1' becomes C1 for
                // comparison with tabcustomerID.
                clients = str[i].ToString().Replace("'", "");
                for (int j = lastIndex; j < ds.Tables[0].Rows.Count; j++)
                {
                    if (ds.Tables[0].Rows[j]["tabcustomerID"].ToString() == clients)
                    {
                        ds.Tables[0].Rows[j]["segmentname"] = idlist[0];
                        ds.Tables[0].Rows[j]["email"] = idlistemail[0];
                        //openingbalance 
                        DataTable OpeningBalance = new DataTable();
                        if (ddldate.SelectedItem.Value == "0")
                        {
                            OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", clients, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));

                        }
                        else
                        {
                            OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", clients, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));

                        }
                        // The formatted opening balance is stored in the Decimal column added
                        // above. It is read back with Convert.ToDecimal further down to compute
                        // totalpayreceive.
                        ds.Tables[0].Rows[j]["openingbalance"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(OpeningBalance.Rows[0][1].ToString()));
                        OpeningBalance.Clear();
                        OpeningBalance.Dispose();
                        //cash&depsoit
                        DataTable Cash = new DataTable();
                        if (ddldate.SelectedItem.Value == "0")
                        {
                            Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", clients, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));

                        }
                        else
                        {
                            Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", clients, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
                        }
                        // As on screen, the cash deposit comes from column 0 of the first row of
                        // the second balance query. Both balance queries must return a row for
                        // each client.
                        ds.Tables[0].Rows[j]["cashdep"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Cash.Rows[0][0].ToString()));
                        //totaldeposit
                        decimal TotalDeposit = 0;
                        // A null collateral counts as 0, so the total deposit is then just the
                        // cash figure.
                        if (ds.Tables[0].Rows[j]["coleteral"] != DBNull.Value)
                        {
                            TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(ds.Tables[0].Rows[j]["coleteral"]);
                        }
                        else
                        {
                            TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(0.00);
                        }
                        Cash.Clear();
                        Cash.Dispose();
                        ds.Tables[0].Rows[j]["totaldeposit"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(TotalDeposit);
                        //totaldeposit
                        //storate /excess
                        decimal storate = 0;
                        decimal totalmargin = 0;
                        if (ds.Tables[0].Rows[j]["TotalMargin"] != DBNull.Value)
                        {
                            totalmargin = Convert.ToDecimal(ds.Tables[0].Rows[j]["TotalMargin"]);
                        }
                        // storate is the deposit minus the margin. A positive value fills
                        // stortageexcesspositive and zeroes the negative column. Otherwise its
                        // absolute value, zero included, goes to stortageexcessnegative. Example:
                        // 5000 - 6000 puts 1000 in the negative column.
                        storate = TotalDeposit - totalmargin;
                        if (storate > 0)
                        {
                            ds.Tables[0].Rows[j]["stortageexcessnegative"] = 0.00;
                            ds.Tables[0].Rows[j]["stortageexcesspositive"] = storate;
                        }
                        else
                        {
                            ds.Tables[0].Rows[j]["stortageexcesspositive"] = 0.00;
                            ds.Tables[0].Rows[j]["stortageexcessnegative"] = Math.Abs(storate);

                        }
                        //storate /excess
                        //Net Funding (Delivery)
                        DataTable NetAdjustment = new DataTable();
                        if (ddldate.SelectedItem.Value == "0")
                        {
                            NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", clients, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
                        }
                        else
                        {
                            NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", clients, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfrom.Value), Convert.ToDateTime(dtto.Value));
                        }
                        decimal FundAdjustment = 0;
                        // Here the first row of the adjustment is read without a count check, so
                        // the query must return a row for each client.
                        FundAdjustment = Convert.ToDecimal(NetAdjustment.Rows[0][0].ToString());
                        // Only one of netfundnegative and netfundpositive is set for each client,
                        // holding the absolute value; the other stays null.
                        if (FundAdjustment < 0)
                        {
                            ds.Tables[0].Rows[j]["netfundnegative"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(FundAdjustment));
                        }
                        else
                        {
                            ds.Tables[0].Rows[j]["netfundpositive"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(FundAdjustment);
                        }
                        NetAdjustment.Clear();
                        NetAdjustment.Dispose();
                        //Net Funding (Delivery)//
                        //totalcharge
                        decimal total = 0;
                        // The net bill is mtmtotal minus TotalCharges, both taken from the
                        // procedure's row. Example: 1000 - 150 = 850 goes to netbillpositive. A
                        // result of 0 or less goes to netbillnegative as its absolute value.
                        total = Convert.ToDecimal(ds.Tables[0].Rows[j]["mtmtotal"]) - Convert.ToDecimal(ds.Tables[0].Rows[j]["TotalCharges"]);
                        if (total > 0)
                        {

                            ds.Tables[0].Rows[j]["netbillpositive"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total));
                        }
                        else
                        {
                            ds.Tables[0].Rows[j]["netbillnegative"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total));
                        }
                        //totalcharge
                        ds.Tables[0].Rows[j]["totalpayreceive"] = (total + Convert.ToDecimal(ds.Tables[0].Rows[j]["openingbalance"]) + FundAdjustment);
                        // totalpayreceive, a column the procedure must return, is overwritten with
                        // net bill + opening balance + fund adjustment. With an excess, that sum's
                        // sign alone chooses the adjust column; with a shortage or zero, storate
                        // is added first. Example: 600 with storate -1000 gives -400, stored as
                        // 400 in adjustmarginshortagenegative.
                        if (storate > 0)
                        {
                            if (Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"].ToString()) > 0)
                            {
                                ds.Tables[0].Rows[j]["adjustmarginshortagepositive"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"])));
                            }
                            else
                            {
                                ds.Tables[0].Rows[j]["adjustmarginshortagenegative"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"])));
                            }
                        }
                        else
                        {
                            if ((Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"].ToString())) + storate > 0)
                            {
                                ds.Tables[0].Rows[j]["adjustmarginshortagepositive"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(Convert.ToDecimal((Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"].ToString()) + storate))));
                            }
                            else
                            {
                                ds.Tables[0].Rows[j]["adjustmarginshortagenegative"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(Convert.ToDecimal((Convert.ToDecimal(ds.Tables[0].Rows[j]["totalpayreceive"].ToString()) + storate))));

                            }
                        }

                        // Setting lastIndex to j + 1 before the break means the next client's
                        // search starts after this row.
                        TotalDeposit = 0;
                        FundAdjustment = 0;
                        lastIndex = j + 1;
                        break;
                    }
                }
            }
            // This formatting pass covers every row of table 0, not only the enriched ones. Each
            // value that matches its column's zero text becomes DBNull so the report leaves it
            // blank, and each other value is replaced by converter-formatted output.
            if (ds.Tables[0].Rows.Count != 0)
            {
                System.Byte[] logobyte = null;
                int k;
                // The logo is loaded once. If getLogoImage returns anything other than 1, a 'Logo
                // not Found.' alert is queued, but logobyte is still written into every row.
                ds.Tables[0].Columns.Add("Image", Type.GetType("System.Byte[]"));
                if (oconverter.getLogoImage(System.Web.HttpContext.Current.Server.MapPath("..\\images\\logo.jpg"), out logobyte) != 1)
                {
                    ScriptManager.RegisterStartupScript(System.Web.HttpContext.Current.Handler as Page, (System.Web.HttpContext.Current).GetType(), "logo", "alert('Logo not Found.');", true);
                }

                for (k = 0; k < ds.Tables[0].Rows.Count; k++)
                {
                    // Each zero test compares the field's exact text with a fixed form for that
                    // column: '0.000000', '0.00' or '0.0'. It matches only when the column prints
                    // with exactly that many decimals.
                    if (ds.Tables[0].Rows[k]["BFDAYBUY"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["BFDAYBUY"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFDAYBUY"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFDAYBUY"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFBUYVALUE"].ToString() == "0.00")
                    {
                        ds.Tables[0].Rows[k]["BFBUYVALUE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFBUYVALUE"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFBUYVALUE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFDAYSELL"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["BFDAYSELL"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFDAYSELL"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFDAYSELL"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFSELLVALUE"].ToString() == "0.00")
                    {
                        ds.Tables[0].Rows[k]["BFSELLVALUE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFSELLVALUE"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFSELLVALUE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFSettlementPrice"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["BFSettlementPrice"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFSettlementPrice"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFSettlementPrice"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFNETRATE"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["BFNETRATE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFNETRATE"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFNETRATE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BFAMOUNTDR"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["BFAMOUNTDR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFAMOUNTDR"] = oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFAMOUNTDR"].ToString())));
                    }
                    if (ds.Tables[0].Rows[k]["BFAMOUNTCR"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["BFAMOUNTCR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BFAMOUNTCR"] = oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BFAMOUNTCR"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFDAYBUY"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["CFDAYBUY"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFDAYBUY"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFDAYBUY"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFBUYVALUE"].ToString() == "0.00")
                    {
                        ds.Tables[0].Rows[k]["CFBUYVALUE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFBUYVALUE"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFBUYVALUE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFDAYSELL"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["CFDAYSELL"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFDAYSELL"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFDAYSELL"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFSELLVALUE"].ToString() == "0.00")
                    {
                        ds.Tables[0].Rows[k]["CFSELLVALUE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFSELLVALUE"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFSELLVALUE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFSettlementPrice"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["CFSettlementPrice"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFSettlementPrice"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFSettlementPrice"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFNETRATE"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["CFNETRATE"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFNETRATE"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFNETRATE"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["CFAMOUNTDR"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["CFAMOUNTDR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFAMOUNTDR"] = oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFAMOUNTDR"].ToString())));
                    }
                    if (ds.Tables[0].Rows[k]["CFAMOUNTCR"].ToString() == "0.000000")
                    {
                        ds.Tables[0].Rows[k]["CFAMOUNTCR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["CFAMOUNTCR"] = oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[k]["CFAMOUNTCR"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BUYLOTS"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["BUYLOTS"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BUYLOTS"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BUYLOTS"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["BUYQUANTITY"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["BUYQUANTITY"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["BUYQUANTITY"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["BUYQUANTITY"].ToString()));
                    }

                    if (ds.Tables[0].Rows[k]["SELLLOTS"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["SELLLOTS"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["SELLLOTS"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["SELLLOTS"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["SELLQUANTITY"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["SELLQUANTITY"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["SELLQUANTITY"] = oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(ds.Tables[0].Rows[k]["SELLQUANTITY"].ToString()));
                    }
                    // Price and net rate are reformatted whenever they are not null, with no zero
                    // test. Brokerage is blanked when its text is '0.0'.
                    if (ds.Tables[0].Rows[k]["ComCustomerTrades_UnitPrice"] != DBNull.Value)
                    {
                        {
                            ds.Tables[0].Rows[k]["ComCustomerTrades_UnitPrice"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["ComCustomerTrades_UnitPrice"].ToString()));
                        }
                    }
                    if (ds.Tables[0].Rows[k]["ComCustomerTrades_UnitBrokerage"] != DBNull.Value)
                    {
                        if (ds.Tables[0].Rows[k]["ComCustomerTrades_UnitBrokerage"].ToString() == "0.0")
                        {
                            ds.Tables[0].Rows[k]["ComCustomerTrades_UnitBrokerage"] = System.DBNull.Value;
                        }
                        else
                        {
                            ds.Tables[0].Rows[k]["ComCustomerTrades_UnitBrokerage"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["ComCustomerTrades_UnitBrokerage"].ToString()));
                        }
                    }
                    if (ds.Tables[0].Rows[k]["ComCustomerTrades_NetRatePerUnit"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["ComCustomerTrades_NetRatePerUnit"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["ComCustomerTrades_NetRatePerUnit"].ToString()));
                    }
                    // Unlike on screen, AMOUNTDR is formatted with its sign kept instead of as an
                    // absolute value.
                    if (ds.Tables[0].Rows[k]["AMOUNTDR"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["AMOUNTDR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["AMOUNTDR"] = oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[k]["AMOUNTDR"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["AMOUNTCR"].ToString() == "0.0")
                    {
                        ds.Tables[0].Rows[k]["AMOUNTCR"] = System.DBNull.Value;
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["AMOUNTCR"] = oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(ds.Tables[0].Rows[k]["AMOUNTCR"].ToString()));
                    }
                    // Charge and MTM columns are reformatted only when present; null fields stay
                    // null.
                    if (ds.Tables[0].Rows[k]["Servicetaxonbrkg"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["Servicetaxonbrkg"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["Servicetaxonbrkg"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["trancharge"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["trancharge"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["trancharge"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["STaxOnTrnCharges"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["STaxOnTrnCharges"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["STaxOnTrnCharges"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["Temp_OtherchargesResult"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["Temp_OtherchargesResult"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["Temp_OtherchargesResult"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["othercharges"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["othercharges"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["othercharges"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["TotalCharges"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["TotalCharges"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[0].Rows[k]["TotalCharges"].ToString()));
                    }
                    if (ds.Tables[0].Rows[k]["mtm"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["mtm"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["mtm"])));
                    }
                    if (ds.Tables[0].Rows[k]["mtmtotal"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["mtmtotal"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["mtmtotal"])));
                    }
                    // Margin columns follow the opposite rule: a null becomes decimal 0, so the
                    // report shows a figure. SEBIFEE below is handled the same way.
                    if (ds.Tables[0].Rows[k]["InitialMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["InitialMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["InitialMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["InitialMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["AdditionalMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["AdditionalMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["AdditionalMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["AdditionalMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["TenderMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["TenderMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["TenderMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["TenderMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["DeliveryMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["DeliveryMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["DeliveryMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["DeliveryMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["SpreadMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["SpreadMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["SpreadMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["SpreadMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["TotalMargin"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["TotalMargin"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["TotalMargin"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["TotalMargin"] = Convert.ToDecimal(0.00);
                    }
                    if (ds.Tables[0].Rows[k]["SEBIFEE"] != DBNull.Value)
                    {
                        ds.Tables[0].Rows[k]["SEBIFEE"] = oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Convert.ToString(ds.Tables[0].Rows[k]["SEBIFEE"])));
                    }
                    else
                    {
                        ds.Tables[0].Rows[k]["SEBIFEE"] = Convert.ToDecimal(0.00);
                    }
                    ds.Tables[0].Rows[k]["Image"] = logobyte;
                }
                // The report is loaded from ..\Reports\obligationreport.rpt, relative to this
                // page, and bound to table 0 alone. Everything it prints must therefore come from
                // that table's columns.
                CrystalDecisions.CrystalReports.Engine.ReportDocument repModeNormal = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                string ReportPath = string.Empty;
                ReportPath = System.Web.HttpContext.Current.Server.MapPath("..\\Reports\\obligationreport.rpt");
                repModeNormal.Load(ReportPath);
                repModeNormal.SetDataSource(ds.Tables[0]);
                // ExportToHttpResponse writes the PDF into the current response as an attachment
                // named 'Bill Printing'. The finally block disposes the report document even when
                // the export throws.
                try
                {
                    repModeNormal.ExportToHttpResponse(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, System.Web.HttpContext.Current.Response, true, "Bill Printing");
                }
                finally
                {
                    repModeNormal.Dispose();
                }
                // Forces a full garbage collection once the report document has been released.
                GC.Collect();
            }
            else
            {
                // The distinct norecord1 key keeps this script from being treated as a duplicate
                // of the norecord script queued by the screen path.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord1", "norecord(1);", true);
            }
        }
    }
    #endregion
    /// <summary>
    /// Assigned by displayCommClient to the same table as dtClients. As a plain field it starts
    /// empty on every request, so LinkButton1_Click relies on displayCommClient running first.
    /// </summary>
    DataTable ClientTableEmail = new DataTable();
    /// <summary>
    /// Email lookup result filled by bind_Print. It starts as one empty string, so index 0 exists
    /// when the lookup yields no result.
    /// </summary>
    string[] idlistemail = { "" };
    /// <summary>
    /// Mails each listed client their statement. It first reloads the list through
    /// displayCommClient, which also renders the screen view or the PDF depending on rbScreen.
    /// Then, for each client, it renders bindTableEmail's HTML and passes it to SendReport with the
    /// client ID, the period text, and a 'Bill For Date:' subject.
    /// </summary>
    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        displayCommClient();
        // date holds the period text: one arranged date, or two joined with ' to ' for a range. It
        // is used both as Billdate and as the subject suffix.
        string date = "";
        if (ddldate.SelectedItem.Value == "0")
        {
            date = oconverter.ArrangeDate2(dtfor.Value.ToString());
            // ScriptManager emits a script only once per type and key, so this JSct call adds
            // nothing when bindTable has already registered JSct in this request. The calls inside
            // the loop use other keys.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
        }
        else
        {
            date = oconverter.ArrangeDate2(dtfrom.Value.ToString()) + " to " + oconverter.ArrangeDate2(dtto.Value.ToString());
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
        }


        // The loop bounds come from ClientTableEmail, while names and IDs are read from dtClients
        // at the same index. After displayCommClient, both refer to one table.
        DataTable dt = ClientTableEmail;
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            CName.Text = dtClients.Rows[i]["Name"].ToString();
            CID.Value = dtClients.Rows[i]["ComCustomerTrades_CustomerID"].ToString();
            // bindTableEmail also overwrites the four on-page fragments. After each send, the
            // first client is redrawn through bindTable so the page again shows row 0.
            bindTableEmail();
            string body = EmailTable.ToString();
            string Custid = CID.Value;
            string Billdate = date;
            string subject = "Bill For Date:" + date;

            // On success, MailsendT is queued. On failure, MailsendF is queued only when the list
            // has at most one client. Either way the page is reset to client 0, which costs one
            // extra Sp_ObligationStatement call per client.
            if (oDBEngine.SendReport(body, Custid, Billdate, subject) == true)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "jscript3", "MailsendT();", true);
                CName.Text = dtClients.Rows[0]["Name"].ToString();
                CID.Value = dtClients.Rows[0]["ComCustomerTrades_CustomerID"].ToString();
                bindTable();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct7", "displaydate('" + date + "');", true);
            }
            else
            {
                if (dt.Rows.Count <= 1)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "jscript3", "MailsendF();", true);
                }
                CName.Text = dtClients.Rows[0]["Name"].ToString();
                CID.Value = dtClients.Rows[0]["ComCustomerTrades_CustomerID"].ToString();
                bindTable();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct9", "displaydate('" + date + "');", true);
            }
        }

    }
    /// <summary>
    /// Produces the same statement as bindTable for the client in CID, with the same figures and
    /// sign rules, but styled for a mail body. The styling is a fixed 1050px width, 8pt text,
    /// bordered cells, inline colours, and a leading &amp;nbsp; in most cells. It writes the
    /// fragments into the page elements and also joins them into EmailTable.
    /// </summary>
    private void bindTableEmail()
    {

        decimal total = 0;
        decimal mtm_dr = 0;
        decimal mtm_cr = 0;
        mtm = 0;
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "Sp_ObligationStatement";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@MasterSegment", HttpContext.Current.Session["ExchangeSegmentID"].ToString());
            cmd.Parameters.AddWithValue("@ClientsID", CID.Value);
            if (ddldate.SelectedItem.Value == "0")
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfor.Value);
                cmd.Parameters.AddWithValue("@todate", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@fromdate", dtfrom.Value);
                cmd.Parameters.AddWithValue("@todate", dtto.Value);
            }
            // No CommandTimeout is set here, so the SqlCommand default of 30 seconds applies,
            // unlike the unlimited timeout in bindTable.
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            ds.Reset();
            sda.Fill(ds);
        }

        // With no series rows, only norecord(1) is queued, and EmailTable is not assigned.
        if (ds.Tables[0].Rows.Count != 0)
        {
            string display_String = string.Empty;
            display_String = "<table width=" + Convert.ToChar(34) + "1050px" + Convert.ToChar(34) + " style=\"font-size:8pt;\" cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + ">";
            display_String += "<tr style=\"background-color: white;\">";
            display_String += "<td align=\"left\" colspan=11><b>NORMAL OBLIGATION<b/></td></tr>";
            display_String += "<tr style=\"background-color:#BB694D;color:White;\"><td align=\"center\">Trade Date</td>";
            display_String += "<td align=\"center\">Ref No.</td>";
            display_String += "<td align=\"center\">Buy Lots</td>";
            display_String += "<td align=\"center\">Buy Price Units</td>";
            display_String += "<td align=\"center\">Sell Lots</td>";
            display_String += "<td align=\"center\">Sell Price Units</td>";
            display_String += "<td align=\"center\">Rate</td>";
            display_String += "<td align=\"center\">Brokerage</td>";
            display_String += "<td align=\"center\">Net Rate</td>";
            display_String += "<td align=\"center\">Amount Dr.</td>";
            display_String += "<td align=\"center\">Amount Cr.</td></tr>";
            if (ddldate.SelectedItem.Value == "0")
            {
                display_String = display_String + "<tr style=\"background-color:White;\"><td style=\"color:Blue;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none; \" align=\"right\" colspan=9><b>Opening Ledger Balance as on " + oconverter.ArrangeDate2(dtfor.Value.ToString()) + "<b/></td>";
            }
            else
            {
                display_String = display_String + "<tr style=\"background-color:White;\"><td style=\"color:Blue;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none; \" align=\"right\" colspan=9><b>Opening Ledger Balance as on " + oconverter.ArrangeDate2(dtfrom.Value.ToString()) + "<b/></td>";
            }
            DataTable OpeningBalance = new DataTable();
            if (ddldate.SelectedItem.Value == "0")
            {
                OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
            }
            else
            {
                OpeningBalance = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00001'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
            }

            decimal OpeningValue = 0;
            OpeningValue = Convert.ToDecimal(OpeningBalance.Rows[0][1].ToString());
            if (OpeningValue < 0)
            {
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none;border-left-style: none; \">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(OpeningValue)) + "</b></td>";
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-left-style: none; \">&nbsp;</td></tr>";
            }
            else
            {
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-right-style: none;border-left-style: none;  \">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\" style=\"color:Black;border-top:2px;border-bottom:2px;border-style: groove;border-left-style: none; \">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(OpeningValue) + "</b></td></tr>";
            }

            DataTable dtSeriesValue = new DataTable();
            dtSeriesValue = ds.Tables[1];
            DataTable dtBuyValue = new DataTable();
            dtBuyValue = ds.Tables[2];
            DataTable dtSettlementvalue = new DataTable();
            dtSettlementvalue = ds.Tables[3];
            DataView vbfseries = new DataView(dtSeriesValue);
            DataView vbuyvalue = new DataView(dtBuyValue);
            DataView vSettvalue = new DataView(dtSettlementvalue);
            mtm_dr = 0;
            mtm_cr = 0;
            mtm = 0;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                display_String = display_String + "<tr style=\"background-color: white\"><td style=\"color:Blue;\" align=\"center\"><b>" + dr["tabSymbol"].ToString() + "</b></td>";
                display_String = display_String + "<td  align=\"center\">" + dr["Commodity_ExpiryDate"].ToString() + "</td>";
                display_String = display_String + "<td style=\"color:Blue;\" align=\"center\"><b>Lot Size:</b></td>";
                display_String = display_String + "<td align=\"center\"> " + dr["LotsSize"].ToString() + "</td>";
                display_String = display_String + "<td style=\"color:Blue;\" align=\"center\"><b>Price Per:</b></td>";
                display_String = display_String + "<td align=\"center\">" + dr["Priceper"].ToString() + "</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                display_String = display_String + "<td align=\"center\">&nbsp;</td></tr>";
                //Also 2 new Row will be added for BF Position and C/F Position
                vbfseries.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                DataTable dtbfserise = new DataTable();
                dtbfserise = ds.Tables[1];
                dtbfserise = vbfseries.ToTable();
                foreach (DataRow drbf in dtbfserise.Rows)
                {
                    // In this mail version, B/F and C/F rows use a #FFD4AA background, and header
                    // rows use #BB694D with white text, instead of the screen colours.
                    display_String = display_String + "<tr style=\"background-color: #FFD4AA; color: Black;\"><td style=\"color:Black;\" align=\"left\"><b>B/F Position<b/></td>";
                    display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    if (drbf["BFDAYBUY"] != DBNull.Value)
                    {
                        //BUY LOTS
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFDAYBUY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFBUYVALUE"] != DBNull.Value)
                    {
                        //BUYQUANTITY Units
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFBUYVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFDAYSELL"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFDAYSELL"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFSELLVALUE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drbf["BFSELLVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFSettlementPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drbf["BFSettlementPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    if (drbf["BFNETRATE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drbf["BFNETRATE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFAMOUNTDR"] != DBNull.Value)
                    {
                        if (drbf["BFAMOUNTDR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(drbf["BFAMOUNTDR"]))) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    }
                    if (drbf["BFAMOUNTCR"] != DBNull.Value)
                    {
                        if (drbf["BFAMOUNTCR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(drbf["BFAMOUNTCR"].ToString())) + "</td></tr>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\">&nbsp;</td></tr>";
                    }
                    // The running sums follow the same rules as in bindTable: debit amounts as
                    // absolute values, credit amounts as stored, cleared only after a C/F row's
                    // total.
                    if (drbf["BFAMOUNTDR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Math.Abs(Convert.ToDecimal(drbf["BFAMOUNTDR"]));
                    }
                    if (drbf["BFAMOUNTCR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr + Convert.ToDecimal(drbf["BFAMOUNTCR"]);
                    }
                }
                //End BF position
                //For Buy And Sell Value
                vbuyvalue.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                DataTable dtdaybuy = new DataTable();
                dtdaybuy = ds.Tables[2];
                dtdaybuy = vbuyvalue.ToTable();
                int row_cnt = 0;//this is use to display alternatively color
                foreach (DataRow dtbuy in dtdaybuy.Rows)
                {
                    row_cnt = row_cnt + 1;
                    display_String = display_String + "<tr style=\"background-color: " + GetRowColor(row_cnt) + " ;text-align:center\">";
                    display_String = display_String + "<td align=\"center\">&nbsp;" + dtbuy["ComCustomerTrades_TradeDate"].ToString() + "</td>";
                    display_String = display_String + "<td align=\"center\">&nbsp;" + dtbuy["ComCustomerTrades_ID"].ToString() + "</td>";
                    //BUY LOTS
                    display_String = display_String + "<td align=\"right\">&nbsp;" + dtbuy["BUYLOTS"].ToString() + "</td>";
                    //BUYQUANTITY Units
                    if (dtbuy["BUYQUANTITY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(dtbuy["BUYQUANTITY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    //SellLots
                    display_String = display_String + "<td align=\"right\">&nbsp;" + dtbuy["SELLLOTS"].ToString() + "</td>";
                    //SellQuantity Unit
                    if (dtbuy["SELLQUANTITY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(dtbuy["SELLQUANTITY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_UnitPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_UnitPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_UnitBrokerage"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_UnitBrokerage"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["ComCustomerTrades_NetRatePerUnit"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dtbuy["ComCustomerTrades_NetRatePerUnit"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["AMOUNTDR"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(dtbuy["AMOUNTDR"].ToString()))) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (dtbuy["AMOUNTCR"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(dtbuy["AMOUNTCR"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    display_String = display_String + "</tr>";

                    if (dtbuy["AMOUNTDR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Math.Abs(Convert.ToDecimal(dtbuy["AMOUNTDR"]));
                    }
                    if (dtbuy["AMOUNTCR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr + Convert.ToDecimal(dtbuy["AMOUNTCR"]);
                    }
                }

                //F0R C/F DATA
                vSettvalue.RowFilter = "tabProductSeriesID = '" + dr["tabProductSeriesID"] + "'";
                DataTable dtSettBuy = new DataTable();
                dtSettBuy = ds.Tables[3];
                dtSettBuy = vSettvalue.ToTable();
                foreach (DataRow drSettbuy in dtSettBuy.Rows)
                {
                    display_String = display_String + "<tr style=\"background-color: #FFD4AA; color: Black;\"><td style=\"color:Black;\" align=\"left\"><b>C/F Position OR Expiry<b/></td>";
                    display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    // Same crosswise layout as the screen C/F row: sell figures first under the
                    // Buy headers, then buy figures, then CFAMOUNTCR before CFAMOUNTDR.
                    if (drSettbuy["CFDAYSELL"] != DBNull.Value)
                    {
                        //Buy Lots
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFDAYSELL"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFSELLVALUE"] != DBNull.Value)
                    {
                        //BUY Units
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFSELLVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFDAYBUY"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFDAYBUY"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFBUYVALUE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvalueWithounDecimalPlaceOriginalSign(Convert.ToDecimal(drSettbuy["CFBUYVALUE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFSettlementPrice"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drSettbuy["CFSettlementPrice"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                    if (drSettbuy["CFNETRATE"] != DBNull.Value)
                    {
                        display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(drSettbuy["CFNETRATE"].ToString())) + "</td>";
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFAMOUNTCR"] != DBNull.Value)
                    {
                        if (drSettbuy["CFAMOUNTCR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(drSettbuy["CFAMOUNTCR"].ToString())) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFAMOUNTDR"] != DBNull.Value)
                    {
                        if (drSettbuy["CFAMOUNTDR"].ToString() == "0.000000")
                        {
                            display_String = display_String + "<td align=\"center\">&nbsp;</td>";
                        }
                        else
                        {
                            display_String = display_String + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluewithoriginalsign(Math.Abs(Convert.ToDecimal(drSettbuy["CFAMOUNTDR"].ToString()))) + "</td>";
                        }
                    }
                    else
                    {
                        display_String = display_String + "<td align=\"center\"> &nbsp;</td>";
                    }
                    if (drSettbuy["CFAMOUNTCR"] != DBNull.Value)
                    {
                        mtm_dr = mtm_dr + Convert.ToDecimal(drSettbuy["CFAMOUNTCR"]);
                    }
                    if (drSettbuy["CFAMOUNTDR"] != DBNull.Value)
                    {
                        mtm_cr = mtm_cr - Convert.ToDecimal(drSettbuy["CFAMOUNTDR"]);
                    }

                    //allways show mtm
                    mtm = mtm + (mtm_cr - mtm_dr); //Make it to a common mtm.Also to be set to bind_Series row
                    // total takes each signed contract total before its sign is dropped for
                    // display. For example, contract totals 250 and -400 leave total at -150.
                    total = total + mtm;//this total will get set to main total;						
                    if (mtm < 0)
                    {
                        mtm = Math.Abs(mtm);
                        display_String = display_String + "<tr style=\"background-color: white;text-align:center\">";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\" colspan=9><u>Total MTM/FinSett for the Contract :</u></td>";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\">&nbsp;<b>" + oconverter.getFormattedvaluewithoriginalsign(mtm) + "</b></td>";
                        display_String = display_String + "<td align=\"right\">&nbsp;</td></tr>";
                    }
                    else
                    {
                        display_String = display_String + "<tr style=\"background-color: white;text-align:center\">";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\" colspan=9><u>Total MTM/FinSett for the Contract :</u></td>";
                        display_String = display_String + "<td align=\"right\">&nbsp;</td>";
                        display_String = display_String + "<td align=\"right\" style=\"color:black;\">&nbsp;<b>" + oconverter.getFormattedvaluewithoriginalsign(mtm) + "</b></td></tr>";
                    }
                    mtm_dr = 0;
                    mtm_cr = 0;
                    mtm = 0;
                }
            }
            display_String = display_String + "</table>";
            //*******TOTAL SUMMARY*******//
            string display_String1 = string.Empty;
            //Servicetaxonbrkg, Temp_TranCharge, Temp_ChargesResult,othercharges, charges
            decimal Servicetaxonbrkg = 0;
            decimal trancharge = 0;
            decimal charges = 0;
            decimal othercharge = 0;
            decimal STaxOnOtherCharges = 0;
            decimal SEBIFee = 0;
            // Charges are read into variables first and their lines are printed after the MTM
            // line, so the summary rows come out in the same order as in bindTable.
            if (ds.Tables[4].Rows[0]["Servicetaxonbrkg"] != DBNull.Value)
            {
                Servicetaxonbrkg = Convert.ToDecimal(ds.Tables[4].Rows[0]["Servicetaxonbrkg"]);
            }
            if (ds.Tables[4].Rows[0]["SebiFee"] != DBNull.Value)
            {
                SEBIFee = Convert.ToDecimal(ds.Tables[4].Rows[0]["SebiFee"]);
            }
            if (ds.Tables[5].Rows[0]["Temp_TranCharge"] != DBNull.Value)
            {
                trancharge = Convert.ToDecimal(ds.Tables[5].Rows[0]["Temp_TranCharge"]);
            }
            if (ds.Tables[5].Rows[0]["charges"] != DBNull.Value)
            {
                charges = Convert.ToDecimal(ds.Tables[5].Rows[0]["charges"]);
            }
            if (ds.Tables[7].Rows.Count > 0)
            {
                if (ds.Tables[7].Rows[0]["Temp_OtherchargesResult"] != DBNull.Value)
                {
                    othercharge = Convert.ToDecimal(ds.Tables[7].Rows[0]["Temp_OtherchargesResult"]);
                }
                if (ds.Tables[7].Rows[0]["othercharges"] != DBNull.Value)
                {
                    STaxOnOtherCharges = Convert.ToDecimal(ds.Tables[7].Rows[0]["othercharges"]);
                }
            }
            display_String1 = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            if (total < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\"><u>Total MTM/FinSett for All Contract :<u/></td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td><td style=\"width:50px;\">&nbsp;</td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\"><u>Total MTM/FinSett for All Contract :<u/></td><td style=\"width:50px;\">&nbsp;</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td></tr>";
            }
            if (ds.Tables[4].Rows[0]["Servicetaxonbrkg"] != DBNull.Value)
            { display_String1 = display_String1 + "<tr><td align=\"left\">Serv Tax & Cess on Brokerage :</td><td align=\"right\"> &nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[4].Rows[0]["Servicetaxonbrkg"].ToString())) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>"; }
            if (ds.Tables[4].Rows[0]["SebiFee"] != DBNull.Value)
            { display_String1 = display_String1 + "<tr><td align=\"left\">SEBI Fee :</td><td align=\"right\"> &nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[4].Rows[0]["SebiFee"].ToString())) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>"; }
            if (ds.Tables[5].Rows[0]["Temp_TranCharge"] != DBNull.Value)
            { display_String1 = display_String1 + "<tr><td align=\"left\">Transaction Charges :</td><td align=\"right\">&nbsp; " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[5].Rows[0]["Temp_TranCharge"].ToString())) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>"; }
            if (ds.Tables[5].Rows[0]["charges"] != DBNull.Value)
            { display_String1 = display_String1 + "<tr><td align=\"left\">Serv Tax & Cess on Tran Charge:</td><td align=\"right\"> &nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[5].Rows[0]["charges"].ToString())) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>"; }
            // The other-charge lines require both a row in table 7 and a non-null
            // Temp_OtherchargesResult, the same condition bindTable checks in two steps.
            if (ds.Tables[7].Rows.Count > 0 && ds.Tables[7].Rows[0]["Temp_OtherchargesResult"] != DBNull.Value)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\">&nbsp;" + ds.Tables[7].Rows[0]["Temp_OtherchargesName"] + " :</td><td align=\"right\">&nbsp; " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(othercharge) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>";
                display_String1 = display_String1 + "<tr><td align=\"left\">Service Tax & Cess  On " + ds.Tables[7].Rows[0]["Temp_OtherchargesName"] + " :</td><td align=\"right\">&nbsp; " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(STaxOnOtherCharges) + "</td><td style=\"width:55px;\">&nbsp;</td></tr>";
            }
            display_String1 = display_String1 + "<tr><td align=\"left\">Total Charges :</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee) + "</b></td><td style=\"width:55px;\">&nbsp;</td></tr>";
            if (total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee) < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\"><u>Net Bill Amount:</u></td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee))) + "</b></td><td style=\"width:55px;\">&nbsp;</td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\"><u>Net Bill Amount:</u></td><td style=\"width:50px;\">&nbsp;</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee))) + "</b></td></tr>";
            }
            //Add Net  Fund For the Period If Exist
            DataTable NetAdjustment = new DataTable();
            if (ddldate.SelectedItem.Value == "0")
            {
                NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", CID.Value, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
            }
            else
            {
                NetAdjustment = oDBEngine.NetFundAdjustment("'SYSTM00001'", CID.Value, Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfrom.Value), Convert.ToDateTime(dtto.Value));
            }
            decimal FundAdjustment = 0;
            if (NetAdjustment.Rows.Count > 0)
            {
                FundAdjustment = Convert.ToDecimal(NetAdjustment.Rows[0][0].ToString());
                if (FundAdjustment < 0)
                {
                    display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Fund Adjustment For the Period</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(FundAdjustment)) + "</b></td><td style=\"width:50px;\">&nbsp;</td></tr>";
                }
                else
                {
                    display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Fund Adjustment For the Period</td><td style=\"width:50px;\">&nbsp;</td><td align=\"right\" style=\"color:black;\"><b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(FundAdjustment) + "</b></td></tr>";
                }
            }
            // Same final balance formula as on screen: contracts minus charges, plus opening
            // balance and fund adjustment.
            total = (total - (Servicetaxonbrkg + trancharge + charges + othercharge + STaxOnOtherCharges + SEBIFee)) + (OpeningValue + FundAdjustment);
            if (total < 0)
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Amount Receivable By Us:</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td><td style=\"width:50px;\">&nbsp;</td></tr>";
            }
            else
            {
                display_String1 = display_String1 + "<tr><td align=\"left\" style=\"color:black;\">Net Amount Payable To You:</td><td style=\"width:50px;\">&nbsp;</td><td align=\"right\" style=\"color:black;\">&nbsp;<b> " + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(total) + "</b></td></tr>";
            }
            display_String1 = display_String1 + "</table>";
            //*******Margin Obligation STARTED*******//
            string Display_Margin = string.Empty;
            string Display_MarginSummary = string.Empty;

            Display_Margin = "<table width=" + Convert.ToChar(34) + "1050px" + Convert.ToChar(34) + " style=\"font-size:8pt;\" cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + ">";
            Display_Margin += "<tr style=\"background-color: white;\">";
            Display_Margin += "<td align=\"left\" colspan=11><b>MARGIN OBLIGATION<b/></td></tr>";
            Display_Margin += "<tr style=\"background-color:#BB694D;color:White;\"><td align=\"center\">Initial Margin</td>";
            Display_Margin += "<td align=\"center\">Add. Margin</td>";
            Display_Margin += "<td align=\"center\">Tender Margin</td>";
            Display_Margin += "<td align=\"center\">Delivery Margin</td>";
            Display_Margin += "<td align=\"center\">Spread Margin</td>";
            Display_Margin += "<td align=\"center\">Total Margin</td>";
            // This header reads 'Cash Dep' where the screen table reads 'Cash & FDR Dep'. The
            // figure under it comes from the same balance query.
            Display_Margin += "<td align=\"center\">Cash Dep</td>";
            Display_Margin += "<td align=\"center\">Collaterals</td>";
            Display_Margin += "<td align=\"center\">Total Deposit</td>";
            Display_Margin += "<td align=\"center\">Shortage</td>";
            Display_Margin += "<td align=\"center\">Excess</td></tr>";
            Display_Margin += "<tr style=\"background-color: white;\">";
            if (ds.Tables[6].Rows.Count > 0)
            {
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_InitialMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_AdditionalMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TenderMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_DeliveryMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_SpreadMargin"])) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"])) + "</td>";
                //---Total Deposit--// 
                DataTable Cash = new DataTable();
                if (ddldate.SelectedItem.Value == "0")
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
                }
                else
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
                }

                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Cash.Rows[0][0].ToString())) + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[6].Rows[0]["coleteral"])) + "</td>";
                decimal TotalDeposit = 0;
                // Total deposit and shortage use the same formulas as in bindTable: cash plus
                // coleteral, minus ComMarginSummary_TotalMargin.
                TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(ds.Tables[6].Rows[0]["coleteral"]);
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(TotalDeposit) + "</td>";
                decimal shortage = 0;
                decimal TotalMargin = 0;
                if (ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"] != DBNull.Value)
                {
                    TotalMargin = Convert.ToDecimal(ds.Tables[6].Rows[0]["ComMarginSummary_TotalMargin"]);
                }
                shortage = TotalDeposit - TotalMargin;
                if (shortage < 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(shortage)) + "</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">&nbsp;</td></tr>";
                }
                else
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(shortage) + "</td></tr>";
                }
                Display_Margin = Display_Margin + "</table>";
                Display_MarginSummary = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
                Display_MarginSummary = Display_MarginSummary + "<tr>";
                // Same wording rule as on screen. For example, total -100 with no shortage prints
                // 100 as 'Receivable BY Us', and total 300 with shortage -100 prints 200 as
                // 'Payable'.
                if (shortage < 0)
                {
                    if (total + shortage > 0)
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable  After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                    else
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                }
                else if (total > 0)
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable To You After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                else
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                Display_MarginSummary = Display_MarginSummary + "<td align=\"right\" style=\"width:50px;\">&nbsp;</td></tr>";
                Display_MarginSummary = Display_MarginSummary + "</table>";
                shortage = 0;
                TotalMargin = 0;
            }
            else
            {
                // The zero cells again come from the double literal 0.00 and render as '0'.
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                DataTable Cash = new DataTable();
                if (ddldate.SelectedItem.Value == "0")
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfor.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtfor.Value));
                }
                else
                {
                    Cash = oDBEngine.OpeningBalanceOnlyJournal("'SYSTM00002','SYSTM00003'", CID.Value, Convert.ToDateTime(dtfrom.Value), Session["usersegid"].ToString(), Session["LastCompany"].ToString(), Convert.ToDateTime(dtto.Value));
                }
                decimal TotalDeposit = 0;
                if (Cash.Rows.Count > 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(Cash.Rows[0][0].ToString())) + "</td>";
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + 0.00 + "</td>";
                    TotalDeposit = Convert.ToDecimal(Cash.Rows[0][0].ToString()) + Convert.ToDecimal(0.00);
                }
                Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(TotalDeposit) + "</td>";
                decimal shortage = 0;
                decimal TotalMargin = 0;
                TotalMargin = Convert.ToDecimal(0.00);

                shortage = TotalDeposit - TotalMargin;
                if (shortage < 0)
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(shortage)) + "</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">&nbsp;</td></tr>";
                }
                else
                {
                    Display_Margin = Display_Margin + "<td  align=\"right\">&nbsp;</td>";
                    Display_Margin = Display_Margin + "<td align=\"right\">&nbsp;" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(shortage) + "</td></tr>";
                }
                Display_Margin = Display_Margin + "</table>";
                Display_MarginSummary = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
                Display_MarginSummary = Display_MarginSummary + "<tr>";
                if (shortage < 0)
                {
                    if (total + shortage > 0)
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable  After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                    else
                    {
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                        Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total + shortage)) + "</b></td>";
                    }
                }
                else if (total > 0)
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Payable To You After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                else
                {
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"left\" colspan=9>Net Amount Receivable BY Us After Adjusting Margin Shortage :</td>";
                    Display_MarginSummary = Display_MarginSummary + "<td align=\"right\">&nbsp;<b>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Math.Abs(total)) + "</b></td>";
                }
                Display_MarginSummary = Display_MarginSummary + "<td align=\"right\" style=\"width:50px;\">&nbsp;</td></tr>";
                Display_MarginSummary = Display_MarginSummary + "</table>";
                shortage = 0;
                TotalDeposit = 0;
            }
            //*******Margin Obligation COMPLETED*******//
            if (ds.Tables[0].Rows.Count == 0)
            {
                display_String = string.Empty;
                display_String1 = string.Empty;
                Display_Margin = string.Empty;
                Display_MarginSummary = string.Empty;
            }
            display.InnerHtml = display_String;
            displaySummary.InnerHtml = display_String1;
            displaymargin.InnerHtml = Display_Margin;
            displaymarginSummary.InnerHtml = Display_MarginSummary;
            // EmailTable is the four fragments joined in on-page order. LinkButton1_Click sends it
            // as the body right after this method returns.
            EmailTable = display_String + display_String1 + Display_Margin + Display_MarginSummary;
            if (ddldate.SelectedItem.Value == "0")
            {
                string date = oconverter.ArrangeDate2(dtfor.Value.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
            }
            else
            {
                string date = oconverter.ArrangeDate2(dtfrom.Value.ToString()) + " to " + oconverter.ArrangeDate2(dtto.Value.ToString());
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + date + "');", true);
            }
            ScriptManager.RegisterStartupScript(this, this.GetType(), "displaygrid", "displayresult();", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "norecord", "norecord(1);", true);
        }
    }

    #region---Rate Date--------------
    //---For Rate Date Bind-----//
    private void RateDateFetch()
    {
        // Runs Report_RateDateFetch for the trimmed session segment and the company, and renders
        // whatever columns it returns into DivDateDisply. Column names become the header cells, so
        // the grid follows the shape of the procedure's first result set.
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            System.Data.DataSet dt1 = new System.Data.DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Report_RateDateFetch]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Segment", Session["usersegid"].ToString().Trim());
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());

            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            cmd.CommandTimeout = 0;

            // Fill creates one table per result set, but only the first table is drawn.
            dt1.Reset();
            dt1.Clear();
            sda.Fill(dt1);
            sda.Dispose();
            // With no rows, DivDateDisply is not assigned.
            if (dt1.Tables[0].Rows.Count > 0)
            {
                string display = string.Empty;
                display = "<table width=" + Convert.ToChar(34) + "100%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " cellspacing=" + Convert.ToChar(34) + "0" + Convert.ToChar(34) + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
                display += "<tr style=\"background-color: #DBEEF3;\">";
                for (int j = 0; j < dt1.Tables[0].Columns.Count; j++)
                {
                    display = display + "<td align=\"center\" style=\"font-size:smaller;\" nowrap=nowrap;><b>" + dt1.Tables[0].Columns[j].ColumnName + "</b></td>";
                }
                //closing Header Line
                display += "</tr>";
                int row_cnt = 0;
                foreach (DataRow dr1 in dt1.Tables[0].Rows)
                {
                    row_cnt = row_cnt + 1;
                    // Each row's id carries its number and its colour; for example, row 2 gets id
                    // 'tr_id2&#fff0f5'. A click passes that id to the client heightlight function,
                    // so the row's original colour goes with the id.
                    display += "<tr id=\"tr_id" + row_cnt + "&" + GetRowColor(row_cnt) + "\" onclick=heightlight(this.id) style=\"background-color: " + GetRowColor(row_cnt) + " ;text-align:center\">";
                    for (int k = 0; k < dt1.Tables[0].Columns.Count; k++)
                    {
                        // A null cell becomes a blank cell. Other values are written as their
                        // ToString text, with the column name as the cell's title tooltip.
                        if (dr1[k] != DBNull.Value)
                        {
                            display += "<td align=\"left\" style=\"font-size:smaller;\"  nowrap=nowrap; title=\"" + dt1.Tables[0].Columns[k].ColumnName + "\">" + dr1[k] + "</td>";
                        }
                        else
                        {
                            display += "<td>&nbsp;</td>";
                        }
                    }

                    display += "</tr>";//Closing Detail Line
                }
                display += "</table>";
                DivDateDisply.InnerHtml = display.ToString();
            }

        }

    }
    #endregion
}
