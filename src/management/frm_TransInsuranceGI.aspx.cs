/*
 * Lists, adds, edits and deletes general-insurance transactions in Trans_GeneralInsurance, using
 * DevExpress callbacks instead of full postbacks. The first request checks page access, wires
 * client key handlers, sets date limits from the session's financial year and binds the grid. Grid
 * callbacks delete a row and rebind. Callback-panel commands load a row into the form, clear the
 * form, or write an insert or update built as SQL text. The session keys LastFinYear, LastCompany,
 * userbranchHierarchy and userid scope every read and write. Session["KeyVal"] carries the panel's
 * state back to client script as cpLast.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;

public partial class management_frm_TransInsuranceGI : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// One DBEngine per page instance, opened with the connection string stored under
    /// DBConnectionDefault in app settings; every query and write on this page goes through it.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    string data = "";
    /// <summary>
    /// Supplies the edit format for the date editors and the sign-keeping number format of the
    /// grid's amount cells.
    /// </summary>
    Converter objConverter = new Converter();
    protected void Page_PreInit(object sender, EventArgs e)
    {

        // Access is checked only on the first request; callbacks and postbacks skip it. DBEngine
        // receives the full requested URL, query string included.
        if (!IsPostBack)
        {
            string strPageName = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(strPageName);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {

            // Resets the state that the callback panel reports to client script as cpLast. "n" is
            // also written back after every save, and Edit or AddNew replace it with their own
            // value.
            Session["KeyVal_InternalID"] = "";
            Session["KeyVal"] = "n";


            // Each lookup box calls a client-side function on every key press. The second argument
            // names the lookup to run, and for the insurer box the fourth narrows it to general
            // insurance. The server only attaches these handlers.
            txtApplicant.Attributes.Add("onkeyup", "show_Detail(this,'ContactName',event,'contact')");
            txtTeleCaller.Attributes.Add("onkeyup", "showEmployee(this,'SearchByEmployees',event)");
            txtFOS.Attributes.Add("onkeyup", "showEmployee(this,'SearchByEmployees',event)");
            txtReferal.Attributes.Add("onkeyup", "showEmployee(this,'SearchByEmployeesReferal',event)");
            txtSubBroaker.Attributes.Add("onkeyup", "showEmployee(this,'SearchByEmployeesSubBrokerFranchise',event)");
            txtDeliveryBy.Attributes.Add("onkeyup", "showDeliveryBy(this,'t',event)");
            txtInsurerCompany.Attributes.Add("onkeyup", "InsurerCompany(this,'getCompanyByLetters',event,'Insurance-General')");
            txtScheme.Attributes.Add("onkeyup", "show_Scheme(this,'SchemeDetail_new',event)");
            txtDraftIssuingbank.Attributes.Add("onkeyup", "show_Bank(this,'SearchByIssuingBank',event)");

            // Both amount boxes call netAmount() as the user types. Saving ignores the net box and
            // recomputes net as gross minus tax.
            txtGrossPremium.Attributes.Add("onkeyup", "netAmount()");
            txtTaxAmt.Attributes.Add("onkeyup", "netAmount()");
            // LastFinYear must have the form "start-end"; a missing key throws here. Split('-')
            // yields the two years, and each becomes a 31 March bound. For a value "X-Y" the
            // window is 3/31/X to 3/31/Y.
            string FinYear = Session["LastFinYear"].ToString();
            string[] SpliFinYear = FinYear.Split('-');
            string startdate = "3/31/" + SpliFinYear[0];
            string enddate = "3/31/" + SpliFinYear[1];

            FillGridData();



            // Only the transaction, instrument and issue dates get the financial-year limits. The
            // expiry, login, credit-card expiry, cancel and delivery editors get the display
            // format and no range.
            TranDate.EditFormatString = objConverter.GetDateFormat("Date");
            TranDate.MinDate = Convert.ToDateTime(startdate);
            TranDate.MaxDate = Convert.ToDateTime(enddate);

            InstDt.EditFormatString = objConverter.GetDateFormat("Date");
            InstDt.MinDate = Convert.ToDateTime(startdate);
            InstDt.MaxDate = Convert.ToDateTime(enddate);

            ExpiryDate.EditFormatString = objConverter.GetDateFormat("Date"); 
            IssueDate.EditFormatString = objConverter.GetDateFormat("Date"); 
            IssueDate.MinDate = Convert.ToDateTime(startdate);
            IssueDate.MaxDate = Convert.ToDateTime(enddate);

            LoginDate.EditFormatString = objConverter.GetDateFormat("Date");

            CreditExpiry.EditFormatString = objConverter.GetDateFormat("Date");

            CancelDate.EditFormatString = objConverter.GetDateFormat("Date");

            DeliveryDate.EditFormatString = objConverter.GetDateFormat("Date");
            // Runs the client functions Page_Load and height once the page has rendered. This
            // happens only on the first request, because callbacks do not re-enter this block.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "jscript", "<script language='JavaScript'> Page_Load();height();</script>");
        }
    }
    /// <summary>
    /// Rebuilds the grid from scratch on every call: after the first load and after every grid
    /// callback. Contact, branch and product names come from correlated subqueries. CASE turns
    /// status codes 1–6 and payment codes 1–5 into text, and any other code shows as N/A. Rows are
    /// limited to the user's branch list, the current company and the current financial year,
    /// newest creation time first.
    /// </summary>
    public void FillGridData()
    {
        DataTable DT;
        // userbranchHierarchy is pasted unquoted inside IN (...), so it must already be a
        // comma-separated SQL list. LastCompany and LastFinYear go inside quotes. RTRIM on the
        // branch id lets stored values with trailing blanks match the list.
        DT = oDBEngine.GetDataTable(" Trans_GeneralInsurance ", " GeneralInsurance_ID as Id,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_UCC,'')+']' from tbl_master_contact where cnt_internalid=GeneralInsurance_ContactID) as Name, (select branch_description+'['+branch_code+']' from tbl_master_branch where branch_id=GeneralInsurance_BranchID) as Branch, GeneralInsurance_TransactionDate as TransDate,GeneralInsurance_SumInsured as InsuredAmt, GeneralInsurance_GrossPremium as PremiumAmt,GeneralInsurance_ApplicationNumber as AppNo, GeneralInsurance_PolicyNumber as PolicyNo,(select prds_description from tbl_master_products where prds_internalId=GeneralInsurance_ProductID) as Products, GeneralInsurance_IssueDate as IssueDate,case GeneralInsurance_PolicyStatus when 1 then 'Business in Hand' when 2 then 'Login' when 3 then 'Issued' when 4 then 'Canclled by Insurer' when 5 then 'Cancelled by Insured' when 6 then 'Cheque Bounced' else 'N/A' end as Status,(case GeneralInsurance_PaymentMode when 1 then 'Cheque' when 2 then 'Draft' when 3 then 'Credit Card' when 4 then 'ECS' when 5 then 'Direct Debit' else 'N/A' end) as Mode", " RTRIM(GeneralInsurance_BranchID) IN (" + System.Web.HttpContext.Current.Session["userbranchHierarchy"].ToString() + ") And  GeneralInsurance_CompanyID = '" + Session["LastCompany"].ToString() + "' and GeneralInsurance_FinYear='" + Session["LastFinYear"].ToString() + "'", " cast(GeneralInsurance_CreateDateTime as datetime) desc");
        grdInsurance.DataSource = DT.DefaultView;
        grdInsurance.DataBind();


    }
    /// <summary>
    /// Doubles every single quote so the text can sit between the quotes of a SQL literal; for
    /// example it's becomes it''s. Null becomes an empty string through Convert.ToString. It does
    /// nothing else, so it only fits values placed inside quotes.
    /// </summary>
    private static string SqlValue(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }
    /// <summary>Keeps a statement to the company's rows in the user's branches, as the grid lists them.</summary>
    private string OwnRows()
    {
        // Appended after an id condition in delete, edit-load and update, so an id sent by the
        // client only matches rows of the session's company within its branch list. It starts with
        // And and must follow another condition. Unlike FillGridData, it has no financial-year
        // condition.
        return " And RTRIM(GeneralInsurance_BranchID) IN (" + Session["userbranchHierarchy"].ToString() + ") And GeneralInsurance_CompanyID = '" + Session["LastCompany"].ToString() + "'";
    }
    /// <summary>
    /// The grid callback's parameter is a command split on '~'. Only "Delete~id" changes data. Any
    /// other text, or a null parameter, just rebinds the grid and re-runs the client height
    /// function.
    /// </summary>
    protected void grdInsurance_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        if (e.Parameters != null)
        {
            String str = e.Parameters;
            string[] strSplitCommand = str.Split('~');
            // A "Delete" with no "~id" part has no second element, so indexing [1] throws before
            // anything is deleted.
            if (strSplitCommand[0] == "Delete")
            {
                oDBEngine.DeleteValue(" Trans_GeneralInsurance", " GeneralInsurance_ID='" + SqlValue(strSplitCommand[1]) + "'" + OwnRows());
            }
        }
        FillGridData();
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Jscript", "<script language='JavaScript'>height();</script>");
    }
    /// <summary>
    /// The parameter is split on '~'. "Edit~id" loads a row into the controls, "AddNew" clears
    /// them, "SaveNew" inserts and "SaveOld~id" updates. Any other command does nothing. Whatever
    /// Session["KeyVal"] holds afterwards is sent to the client as cpLast by
    /// ASPxCallbackPanel1_CustomJSProperties.
    /// </summary>
    protected void ASPxCallbackPanel1_Callback(object source, CallbackEventArgsBase e)
    {
        DataTable dt = new DataTable();
        string strVal = e.Parameter;
        string[] strSplitCom = strVal.Split('~');
        if (strSplitCom[0] == "Edit")
        {
            // Fetches one row by id, limited by OwnRows. Contact, insurer, product, bank and staff
            // names come from subqueries and are null when the lookup has no match, which shows as
            // an empty box. BranchID is trimmed of trailing blanks.
            dt = oDBEngine.GetDataTable(" Trans_GeneralInsurance ", " [GeneralInsurance_TransactionDate],[GeneralInsurance_TransactionNumber],[GeneralInsurance_CompanyID],RTRIM([GeneralInsurance_BranchID]) as GeneralInsurance_BranchID,[GeneralInsurance_ContactID],[GeneralInsurance_TransactionType],[GeneralInsurance_ApplicationNumber],[GeneralInsurance_PolicyNumber],[GeneralInsurance_BusinessClass],[GeneralInsurance_InsuranceCompany],[GeneralInsurance_BrokingCode],[GeneralInsurance_ProductID],[GeneralInsurance_SumInsured],[GeneralInsurance_GrossPremium],[GeneralInsurance_TaxAmount],[GeneralInsurance_NetPremium],[GeneralInsurance_PaymentMode],[GeneralInsurance_ContactBankID],[GeneralInsurance_DraftIssuingBankID],[GeneralInsurance_InstrumentNumber],[GeneralInsurance_InstrumentDate],[GeneralInsurance_CreditCardNumber],[GeneralInsurance_CreditCardExpiry],[GeneralInsurance_PolicyStatus],[GeneralInsurance_CancelReason],[GeneralInsurance_LoginDate],[GeneralInsurance_IssueDate],[GeneralInsurance_ExpiryDate],[GeneralInsurance_CancelDate],[GeneralInsurance_PolicyRemarks],[GeneralInsurance_UserRemarks],[GeneralInsurance_DeliveryMode],[GeneralInsurance_DeliveryDate],[GeneralInsurance_DeliveryReference],(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_UCC,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_ContactID]) as applicants,(select insu_nameOfCompany from tbl_master_insurerName where insu_internalId=[GeneralInsurance_InsuranceCompany]) as InsurenceComppany,(select prds_description from tbl_master_products where prds_internalId=GeneralInsurance_ProductID) as Product ,(select (isnull(bnk_bankName,'')+ '-'+ isnull(bnk_micrno,'') ) as BankName from tbl_master_Bank where bnk_id=GeneralInsurance_DraftIssuingBankID) as Bank ,GeneralInsurance_TeleCaller,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_shortName,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_TeleCaller]) as TeleCallet,GeneralInsurance_SalesRep,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_shortName,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_SalesRep]) as SalesRep,GeneralInsurance_Associates,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_shortName,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_Associates]) as Associate,GeneralInsurance_BrokerFranchise,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_shortName,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_BrokerFranchise]) as SubBroker,GeneralInsurance_DeliveredBy,(select isnull(RTRIM(cnt_firstName),'')+' '+isnull(RTRIM(cnt_middleName),'')+' '+isnull(RTRIM(cnt_lastName),'')+' ['+isnull(cnt_shortName,'')+']' from tbl_master_contact where cnt_internalid=[GeneralInsurance_DeliveredBy]) as DeliveredBy", " GeneralInsurance_ID='" + SqlValue(strSplitCom[1]) + "'" + OwnRows());
            // If no row matches, the form is left as it was and KeyVal keeps its previous value.
            if (dt.Rows.Count > 0)
            {
                // Visible boxes get display names, and each *_hidden box gets the stored id.
                // Saving reads the hidden ids, so the two halves of a pair must be set together.
                TranDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_TransactionDate"].ToString());
                txtApplicant.Text = dt.Rows[0]["applicants"].ToString();
                txtApplicant_hidden.Text = dt.Rows[0]["GeneralInsurance_ContactID"].ToString();
                cmbTransactionType.SelectedValue = dt.Rows[0]["GeneralInsurance_TransactionType"].ToString();
                txtAppNo.Text = dt.Rows[0]["GeneralInsurance_ApplicationNumber"].ToString();
                txtPolicyNo.Text = dt.Rows[0]["GeneralInsurance_PolicyNumber"].ToString();
                cmbbusinessClass.SelectedValue = dt.Rows[0]["GeneralInsurance_BusinessClass"].ToString();
                txtInsurerCompany.Text = dt.Rows[0]["InsurenceComppany"].ToString();

                txtInsurerCompany_hidden.Text = dt.Rows[0]["GeneralInsurance_InsuranceCompany"].ToString();
                txtScheme.Text = dt.Rows[0]["Product"].ToString();
                txtScheme_hidden.Text = dt.Rows[0]["GeneralInsurance_ProductID"].ToString(); 
                txtSumInsured.Text = dt.Rows[0]["GeneralInsurance_SumInsured"].ToString();
                txtGrossPremium.Text = dt.Rows[0]["GeneralInsurance_GrossPremium"].ToString();
                txtTaxAmt.Text = dt.Rows[0]["GeneralInsurance_TaxAmount"].ToString();
                txtNetAmount.Text = dt.Rows[0]["GeneralInsurance_NetPremium"].ToString();
                drpPayMode.SelectedValue = dt.Rows[0]["GeneralInsurance_PaymentMode"].ToString();

                txtDraftIssuingbank.Text = dt.Rows[0]["Bank"].ToString();
                txtDraftIssuingbank_hidden.Text = dt.Rows[0]["GeneralInsurance_DraftIssuingBankID"].ToString();
                txtChqNo.Text = dt.Rows[0]["GeneralInsurance_InstrumentNumber"].ToString();

                // A database null becomes an empty string through ToString, so optional dates are
                // set only when present. Otherwise the editor keeps whatever value it had before
                // this callback.
                if (dt.Rows[0]["GeneralInsurance_InstrumentDate"].ToString() != "") InstDt.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_InstrumentDate"].ToString());
                txtCreditCardNo.Text = dt.Rows[0]["GeneralInsurance_CreditCardNumber"].ToString();
                if (dt.Rows[0]["GeneralInsurance_CreditCardExpiry"].ToString() != "") CreditExpiry.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_CreditCardExpiry"].ToString());

                drpPolicyStatus.SelectedValue = dt.Rows[0]["GeneralInsurance_PolicyStatus"].ToString();
                txtCancelReason.Text = dt.Rows[0]["GeneralInsurance_CancelReason"].ToString();
                if (dt.Rows[0]["GeneralInsurance_LoginDate"].ToString() != "") LoginDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_LoginDate"].ToString());
                if (dt.Rows[0]["GeneralInsurance_IssueDate"].ToString() != "") IssueDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_IssueDate"].ToString());
                if (dt.Rows[0]["GeneralInsurance_ExpiryDate"].ToString() != "") ExpiryDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_ExpiryDate"].ToString());
                if (dt.Rows[0]["GeneralInsurance_CancelDate"].ToString() != "") CancelDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_CancelDate"].ToString());
                txtNotes.Text = dt.Rows[0]["GeneralInsurance_UserRemarks"].ToString();
                txtPolicyRemarks.Text = dt.Rows[0]["GeneralInsurance_PolicyRemarks"].ToString();
                cmbDeliverMode.SelectedValue = dt.Rows[0]["GeneralInsurance_DeliveryMode"].ToString();

                txtDeliveryBy_hidden.Text = dt.Rows[0]["GeneralInsurance_DeliveredBy"].ToString();
                txtDeliveryBy.Text = dt.Rows[0]["DeliveredBy"].ToString();

                if (dt.Rows[0]["GeneralInsurance_DeliveryDate"].ToString() != "") DeliveryDate.Value = Convert.ToDateTime(dt.Rows[0]["GeneralInsurance_DeliveryDate"].ToString());
                txtDeliveryreference.Text = dt.Rows[0]["GeneralInsurance_DeliveryReference"].ToString();

                // Staff fields are filled only when the row holds an id. Otherwise the boxes keep
                // their current text instead of being cleared.
                if (dt.Rows[0]["GeneralInsurance_TeleCaller"].ToString() != "")
                {

                    txtTeleCaller.Text = dt.Rows[0]["TeleCallet"].ToString();
                    txtTeleCaller_hidden.Text = dt.Rows[0]["GeneralInsurance_TeleCaller"].ToString();
                }
                if (dt.Rows[0]["GeneralInsurance_SalesRep"].ToString() != "")
                {

                    txtFOS.Text = dt.Rows[0]["SalesRep"].ToString();
                    txtFOS_hidden.Text = dt.Rows[0]["GeneralInsurance_SalesRep"].ToString(); 
                }
                if (dt.Rows[0]["GeneralInsurance_Associates"].ToString() != "")
                {
                    txtReferal.Text = dt.Rows[0]["Associate"].ToString(); 
                    txtReferal_hidden.Text = dt.Rows[0]["GeneralInsurance_Associates"].ToString(); 
                }
                if (dt.Rows[0]["GeneralInsurance_BrokerFranchise"].ToString() != "")
                {
                    txtSubBroaker.Text = dt.Rows[0]["SubBroker"].ToString();
                    txtSubBroaker_hidden.Text = dt.Rows[0]["GeneralInsurance_BrokerFranchise"].ToString();
                }
                // Client bank, broking code and branch are not set on their combo boxes here. They
                // travel with payment mode, contact and insurer in KeyVal as
                // Edit~contactBank~brokingCode~payMode~branch~contact~insurer, which reaches the
                // client as cpLast. For example, payment mode 1 and branch 12 place ~1~12~ in the
                // middle of that string. The combo boxes are refilled through their own callbacks.
                Session["KeyVal"] = "Edit~" + dt.Rows[0]["GeneralInsurance_ContactBankID"].ToString().Trim() + "~" + dt.Rows[0]["GeneralInsurance_BrokingCode"].ToString().Trim() + "~" + dt.Rows[0]["GeneralInsurance_PaymentMode"] + "~" + dt.Rows[0]["GeneralInsurance_BranchID"] + "~" + dt.Rows[0]["GeneralInsurance_ContactID"] + "~" + dt.Rows[0]["GeneralInsurance_InsuranceCompany"];

            }

        }

        else
        {

            // AddNew resets the form and sets KeyVal to Open~new.
            if (strSplitCom[0] == "AddNew")
            {
                clearField();
                Session["KeyVal"] = "Open~new";
            }

            else if (strSplitCom[0] == "SaveNew")
            {
                // A transaction number is G, a two-digit month, the last two digits of the year
                // and a seven-digit sequence, so numbering restarts each month. The query takes
                // the highest number with this month's prefix; with a fixed width, descending
                // string order equals numeric order. TranDate must hold a value, or ToString
                // throws.
                dt = oDBEngine.GetDataTable(" Trans_GeneralInsurance ", " TOP 1 GeneralInsurance_TransactionNumber ", " GeneralInsurance_TransactionNumber LIKE 'G" + string.Format("{0:00}", Convert.ToDateTime(TranDate.Value.ToString()).Month) + Convert.ToDateTime(TranDate.Value.ToString()).Year.ToString().Substring(2) + "%'", "  GeneralInsurance_TransactionNumber DESC");

                int OSNum = 0;
                if (dt.Rows.Count > 0)
                {

                    // Substring(5) skips the five-character prefix. For example, a top number
                    // G07250000041 gives 0000041, then 41, then 42, and the next lines build
                    // G07250000042. With no number under the prefix, the sequence starts at 1,
                    // giving G07250000001.
                    OSNum = Convert.ToInt32(dt.Rows[0][0].ToString().Substring(5));
                    OSNum++;
                }
                else
                {
                    OSNum = 1;
                }

                string Num = "G" + string.Format("{0:00}", Convert.ToDateTime(TranDate.Value.ToString()).Month) + Convert.ToDateTime(TranDate.Value.ToString()).Year.ToString().Substring(2) + string.Format("{0:0000000}", OSNum);

                // Net premium is gross minus tax; for example 1000 − 180 gives 820. Both boxes
                // must parse as decimals under the current culture, or the save throws before
                // anything is written.
                decimal netamount=0;
                netamount = Decimal.Parse(txtGrossPremium.Text) - Decimal.Parse(txtTaxAmt.Text);
                // Columnlist and values grow in lockstep. Every column appended must be matched by
                // exactly one value at the same position, or the insert no longer lines up.
                string Columnlist = "GeneralInsurance_FinYear,GeneralInsurance_TransactionDate,GeneralInsurance_TransactionNumber,GeneralInsurance_CompanyID,GeneralInsurance_BranchID,GeneralInsurance_ContactID,GeneralInsurance_TransactionType,GeneralInsurance_ApplicationNumber,GeneralInsurance_PolicyNumber,GeneralInsurance_BusinessClass,GeneralInsurance_InsuranceCompany,GeneralInsurance_BrokingCode,GeneralInsurance_ProductID,GeneralInsurance_SumInsured,GeneralInsurance_GrossPremium,GeneralInsurance_TaxAmount,GeneralInsurance_NetPremium,GeneralInsurance_PaymentMode";
                // FinYear and CompanyID come from the session, and form text goes through
                // SqlValue. Dates are written with DateTime's ToString, so the database must
                // accept that text format.
                string values = "'" + Session["LastFinYear"].ToString() + "','" + TranDate.Value.ToString() + "','" + Num + "','" + Session["LastCompany"].ToString() + "','" + SqlValue(drpBranch.Value) + "','" + SqlValue(txtApplicant_hidden.Text) + "','" + SqlValue(cmbTransactionType.SelectedItem.Value) + "','" + SqlValue(txtAppNo.Text) + "','" + SqlValue(txtPolicyNo.Text) + "','" + SqlValue(cmbbusinessClass.SelectedItem.Value) + "','" + SqlValue(txtInsurerCompany_hidden.Text) + "','" + SqlValue(cmbBrokingCode.Value.ToString()) + "','" + SqlValue(txtScheme_hidden.Text) + "','" + SqlValue(txtSumInsured.Text) + "','" + SqlValue(txtGrossPremium.Text) + "','" + SqlValue(txtTaxAmt.Text) + "','" + netamount + "','" + SqlValue(drpPayMode.SelectedValue) + "'";




                // Payment-mode codes match the grid's CASE. 1 (cheque) adds instrument number,
                // date and client bank; 2 (draft) adds issuing bank, number and date; 4 (ECS) and
                // 5 (direct debit) add the client bank; 3 (credit card) adds client bank, card
                // number and expiry. The editors for the chosen mode must hold values, since
                // Value.ToString() on null throws.
                if (drpPayMode.SelectedItem.Value.Trim() == "1")
                {
                    Columnlist += ",GeneralInsurance_InstrumentNumber,GeneralInsurance_InstrumentDate,GeneralInsurance_ContactBankID";

                    values += ",'" + SqlValue(txtChqNo.Text) + "','" + InstDt.Value.ToString() + "','" + SqlValue(drpAppBank.Value.ToString()) + "'";
                }
                if (drpPayMode.SelectedItem.Value.Trim() == "2")
                {
                    Columnlist += ",GeneralInsurance_DraftIssuingBankID,GeneralInsurance_InstrumentNumber,GeneralInsurance_InstrumentDate";
                    values += ",'" + SqlValue(txtDraftIssuingbank_hidden.Text) + "','" + SqlValue(txtChqNo.Text) + "','" + InstDt.Value.ToString() + "'";
                }

                if (drpPayMode.SelectedItem.Value.Trim() == "4" || drpPayMode.SelectedItem.Value.Trim() == "5")
                {
                    Columnlist += ",GeneralInsurance_ContactBankID ";
                    values += ",'" + SqlValue(drpAppBank.Value.ToString()) + "'";
                }
                if (drpPayMode.SelectedItem.Value.Trim() == "3")
                {
                    Columnlist += ",GeneralInsurance_ContactBankID,GeneralInsurance_CreditCardNumber,GeneralInsurance_CreditCardExpiry ";
                    values += ",'" + SqlValue(drpAppBank.Value.ToString()) + "','" + SqlValue(txtCreditCardNo.Text) + "','" + CreditExpiry.Value.ToString() + "'";
                } 
                // Status codes follow the grid's CASE. 2 (Login) adds the login date, 3 (Issued)
                // adds issue and expiry dates, and 4 and 5 (cancelled) add the reason and cancel
                // date. Status 1, 6 and any other code add nothing extra.
                Columnlist += ",GeneralInsurance_PolicyStatus";
                values += ",'" + SqlValue(drpPolicyStatus.SelectedValue) + "'";
                if (drpPolicyStatus.SelectedValue == "2")
                {
                    Columnlist += ",GeneralInsurance_LoginDate";
                    values += ",'" + LoginDate.Value.ToString() + "'";
                }
                if (drpPolicyStatus.SelectedValue == "3")
                {
                    Columnlist += ",GeneralInsurance_IssueDate,GeneralInsurance_ExpiryDate";
                    values += ",'" + IssueDate.Value.ToString() + "','" + ExpiryDate.Value.ToString() + "'";
                }
                if (drpPolicyStatus.SelectedValue == "4" || drpPolicyStatus.SelectedValue == "5")
                {
                    Columnlist += ",GeneralInsurance_CancelReason,GeneralInsurance_CancelDate";
                    values += ",'" + SqlValue(txtCancelReason.Text) + "','" + CancelDate.Value.ToString() + "'";
                }
                Columnlist += ",GeneralInsurance_PolicyRemarks,GeneralInsurance_UserRemarks,GeneralInsurance_DeliveryMode, GeneralInsurance_DeliveryReference,GeneralInsurance_CreateUser,GeneralInsurance_CreateDateTime ";
                // Session userid goes in unquoted, so it must be numeric text. The creation time
                // is the database server's getdate(), which is also the grid's sort key.
                values += ",'" + SqlValue(txtPolicyRemarks.Text) + "','" + SqlValue(txtNotes.Text) + "','" + SqlValue(cmbDeliverMode.SelectedItem.Value) + "','" + SqlValue(txtDeliveryreference.Text) + "'," + Session["userid"].ToString() + ",getdate() ";
                // The delivery date is written whenever the editor holds any value.
                if (DeliveryDate.Value != null)
                {
                    Columnlist += ",GeneralInsurance_DeliveryDate ";
                    values += ",'" + DeliveryDate.Value.ToString() + "'";
                }
                // A staff link is saved only when its hidden id is neither empty nor the lookup's
                // "No Record Found" text; otherwise the column is left out of the insert.
                if (txtTeleCaller_hidden.Text != "" && txtTeleCaller_hidden.Text != "No Record Found")
                {
                    Columnlist += ",GeneralInsurance_TeleCaller ";
                    values += ",'" + SqlValue(txtTeleCaller_hidden.Text) + "'";
                }
                if (txtFOS_hidden.Text != "" && txtFOS_hidden.Text != "No Record Found")
                {
                    Columnlist += ",GeneralInsurance_SalesRep ";
                    values += ",'" + SqlValue(txtFOS_hidden.Text) + "'";
                }
                if (txtReferal_hidden.Text != "" && txtReferal_hidden.Text != "No Record Found")
                {
                    Columnlist += ",GeneralInsurance_Associates ";
                    values += ",'" + SqlValue(txtReferal_hidden.Text) + "'";
                }
                if (txtSubBroaker_hidden.Text != "" && txtSubBroaker_hidden.Text != "No Record Found")
                {
                    Columnlist += ",GeneralInsurance_BrokerFranchise ";
                    values += ",'" + SqlValue(txtSubBroaker_hidden.Text) + "'";

                }
                if (txtDeliveryBy_hidden.Text != "" && txtDeliveryBy_hidden.Text != "No Record Found")
                {
                    Columnlist += ",GeneralInsurance_DeliveredBy ";
                    values += ",'" + SqlValue(txtDeliveryBy_hidden.Text) + "'";
                }
                // The grid is not rebound here. KeyVal returns to "n" so the client sees the idle
                // state.
                oDBEngine.InsurtFieldValue(" Trans_GeneralInsurance ", Columnlist, values);
                Session["KeyVal"] = "n";

            }
            else if (strSplitCom[0] == "SaveOld")
            {
                // Follows the same rules as SaveNew but as an UPDATE. Transaction number, company
                // and financial year are not touched, and modifier fields replace creator fields.
                // Only the columns of the chosen payment mode and status are set, so columns of
                // other modes or statuses keep their stored values.
                decimal netamount = 0;
                netamount = Decimal.Parse(txtGrossPremium.Text) - Decimal.Parse(txtTaxAmt.Text);
                
                string ExecValues = " GeneralInsurance_TransactionDate='" + TranDate.Value.ToString() + "',GeneralInsurance_BranchID='" + SqlValue(drpBranch.Value) + "',GeneralInsurance_ContactID='" + SqlValue(txtApplicant_hidden.Text) + "',GeneralInsurance_TransactionType='" + SqlValue(cmbTransactionType.SelectedItem.Value) + "',GeneralInsurance_ApplicationNumber='" + SqlValue(txtAppNo.Text) + "',GeneralInsurance_PolicyNumber='" + SqlValue(txtPolicyNo.Text) + "',GeneralInsurance_BusinessClass='" + SqlValue(cmbbusinessClass.SelectedItem.Value) + "',GeneralInsurance_InsuranceCompany='" + SqlValue(txtInsurerCompany_hidden.Text) + "',GeneralInsurance_BrokingCode='" + SqlValue(cmbBrokingCode.Value.ToString()) + "',GeneralInsurance_ProductID='" + SqlValue(txtScheme_hidden.Text) + "',GeneralInsurance_SumInsured='" + SqlValue(txtSumInsured.Text) + "',GeneralInsurance_GrossPremium='" + SqlValue(txtGrossPremium.Text) + "',GeneralInsurance_TaxAmount='" + SqlValue(txtTaxAmt.Text) + "',GeneralInsurance_NetPremium='" + netamount + "',GeneralInsurance_PaymentMode='" + SqlValue(drpPayMode.SelectedValue) + "'";

                if (drpPayMode.SelectedItem.Value.Trim() == "1")
                {
                    ExecValues += ",GeneralInsurance_InstrumentNumber='" + SqlValue(txtChqNo.Text) + "',GeneralInsurance_InstrumentDate='" + InstDt.Value.ToString() + "',GeneralInsurance_ContactBankID='" + SqlValue(drpAppBank.Value.ToString()) + "'";
                }
                if (drpPayMode.SelectedItem.Value.Trim() == "2")
                {
                    ExecValues += ",GeneralInsurance_DraftIssuingBankID='" + SqlValue(txtDraftIssuingbank_hidden.Text) + "',GeneralInsurance_InstrumentNumber='" + SqlValue(txtChqNo.Text) + "',GeneralInsurance_InstrumentDate='" + InstDt.Value.ToString() + "'";
                }

                if (drpPayMode.SelectedItem.Value.Trim() == "4" || drpPayMode.SelectedItem.Value.Trim() == "5")
                {
                    ExecValues += ",GeneralInsurance_ContactBankID='" + SqlValue(drpAppBank.Value.ToString()) + "' ";
                }
                if (drpPayMode.SelectedItem.Value.Trim() == "3")
                {
                    ExecValues += ",GeneralInsurance_ContactBankID='" + SqlValue(drpAppBank.Value.ToString()) + "',GeneralInsurance_CreditCardNumber='" + SqlValue(txtCreditCardNo.Text) + "',GeneralInsurance_CreditCardExpiry='" + CreditExpiry.Value.ToString() + "' ";

                }
                ExecValues += ",GeneralInsurance_PolicyStatus='" + SqlValue(drpPolicyStatus.SelectedValue) + "'";
                if (drpPolicyStatus.SelectedValue == "2")
                {
                    ExecValues += ",GeneralInsurance_LoginDate='" + LoginDate.Value.ToString() + "'";
                }
                if (drpPolicyStatus.SelectedValue == "3")
                {
                    ExecValues += ",GeneralInsurance_IssueDate='" + IssueDate.Value.ToString() + "',GeneralInsurance_ExpiryDate='" + ExpiryDate.Value.ToString() + "'";
                }
                if (drpPolicyStatus.SelectedValue == "4" || drpPolicyStatus.SelectedValue == "5")
                {
                    ExecValues += ",GeneralInsurance_CancelReason='" + SqlValue(txtCancelReason.Text) + "',GeneralInsurance_CancelDate='" + CancelDate.Value.ToString() + "'";
                }
                ExecValues +=",GeneralInsurance_PolicyRemarks='" + SqlValue(txtPolicyRemarks.Text) + "',GeneralInsurance_UserRemarks='" + SqlValue(txtNotes.Text) + "',GeneralInsurance_DeliveryMode='" + SqlValue(cmbDeliverMode.SelectedItem.Value) + "', GeneralInsurance_DeliveryReference='" + SqlValue(txtDeliveryreference.Text) + "',GeneralInsurance_ModifyUser=" + Session["userid"].ToString() + ",GeneralInsurance_ModifyDateTime=getdate() ";
                if (DeliveryDate.Value != null)
                {
                    ExecValues += ",GeneralInsurance_DeliveryDate='" + DeliveryDate.Value.ToString() + "'";
                }
                // An empty or "No Record Found" staff id leaves the stored link untouched instead
                // of clearing it.
                if (txtTeleCaller_hidden.Text != "" && txtTeleCaller_hidden.Text != "No Record Found")
                {
                    ExecValues += ",GeneralInsurance_TeleCaller='" + SqlValue(txtTeleCaller_hidden.Text) + "' ";
                }
                if (txtFOS_hidden.Text != "" && txtFOS_hidden.Text != "No Record Found")
                {
                    ExecValues += ",GeneralInsurance_SalesRep='" + SqlValue(txtFOS_hidden.Text) + "' ";
                }
                if (txtReferal_hidden.Text != "" && txtReferal_hidden.Text != "No Record Found")
                {
                    ExecValues += ",GeneralInsurance_Associates ='" + SqlValue(txtReferal_hidden.Text) + "'";
                }
                if (txtSubBroaker_hidden.Text != "" && txtSubBroaker_hidden.Text != "No Record Found")
                {
                    ExecValues += ",GeneralInsurance_BrokerFranchise ='" + SqlValue(txtSubBroaker_hidden.Text) + "'";
                }
                if (txtDeliveryBy_hidden.Text != "" && txtDeliveryBy_hidden.Text != "No Record Found")
                {
                    ExecValues += ",GeneralInsurance_DeliveredBy='" + SqlValue(txtDeliveryBy_hidden.Text) + "'";
                }
                // The row is matched by the command's id plus OwnRows, so an id outside the
                // session's company or branch list updates no row.
                oDBEngine.SetFieldValue(" Trans_GeneralInsurance ", ExecValues, " GeneralInsurance_ID='" + SqlValue(strSplitCom[1]) + "'" + OwnRows());
                Session["KeyVal"] = "n";

            }
        }

    }
    /// <summary>
    /// Resets the form for a new entry. Date editors first get the fixed string "01-01-0100"; the
    /// transaction and instrument dates are then overwritten from the financial year. The branch,
    /// broking code and client bank lists are emptied for their callbacks to refill. Gross, tax and
    /// net start at "0", which parses as a decimal on save.
    /// </summary>
    private void clearField()
    {
        TranDate.Value = "01-01-0100";
        InstDt.Value = "01-01-0100";
        txtApplicant.Text = "";
        drpBranch.Items.Clear(); drpBranch.Text = "";
        cmbTransactionType.SelectedIndex = 0;
        txtAppNo.Text = "";
        txtPolicyNo.Text = "";
        cmbbusinessClass.SelectedIndex = 0;
        txtInsurerCompany.Text = "";
        cmbBrokingCode.Items.Clear(); cmbBrokingCode.Text = "";
        txtScheme.Text = "";
        txtScheme_hidden.Text = "";
        txtSumInsured.Text = "";
        txtGrossPremium.Text = "0";
        txtTaxAmt.Text = "0";
        txtNetAmount.Text = "0";
        drpPayMode.SelectedIndex = 0;
        drpPolicyStatus.SelectedIndex = 0;
        txtCancelReason.Text = "";
        txtNotes.Text = "";
        cmbDeliverMode.SelectedIndex = 0;
        txtDeliveryBy.Text = "";
        txtDeliveryBy_hidden.Text = "";
        DeliveryDate.Value = "01-01-0100";
        txtDeliveryreference.Text = "";
        txtPolicyRemarks.Text = "";

        string FinYear = "";
        // Derives the current financial year from the database server's date, with years starting
        // in April. Month 5 of year N gives "N-(N+1)", and month 2 of year N gives "(N-1)-N".
        if (oDBEngine.GetDate().Month > 3)
        {
            FinYear = oDBEngine.GetDate().Year + "-" + (oDBEngine.GetDate().Year + 1);
        }
        else
        {
            FinYear = (oDBEngine.GetDate().Year - 1) + "-" + oDBEngine.GetDate().Year;
        }
        // If that matches the session's year, the transaction and instrument dates default to
        // today. Otherwise they default to 31 March of the session year's end, which lies inside
        // the editors' range.
        if (FinYear == Session["LastFinYear"].ToString().Trim())
        {
            TranDate.Value = oDBEngine.GetDate();
            InstDt.Value = oDBEngine.GetDate();
        }
        if (FinYear != Session["LastFinYear"].ToString().Trim())
        {
            string[] SpliFinYear = Session["LastFinYear"].ToString().Split('-');
            TranDate.Value = Convert.ToDateTime("3/31/" + SpliFinYear[1]);
            InstDt.Value = Convert.ToDateTime("3/31/" + SpliFinYear[1]);
        }

        drpAppBank.Items.Clear(); drpAppBank.Text = "";
        txtChqNo.Text = "";
        txtDraftIssuingbank.Text = "";
        txtDraftIssuingbank_hidden.Text = "";
        txtCreditCardNo.Text = "";
        CreditExpiry.Value = "01-01-0100";

        txtTeleCaller.Text ="";
        txtTeleCaller_hidden.Text="";
        txtFOS.Text="";
        txtFOS_hidden.Text = "";
        txtReferal.Text = "";
        txtReferal_hidden.Text = ""; 
        txtSubBroaker.Text = "";
        txtSubBroaker_hidden.Text = ""; 
        IssueDate.Value = "01-01-0100";
        ExpiryDate.Value = "01-01-0100";

    }
    /// <summary>
    /// Cascading list: the callback parameter becomes the first select parameter of
    /// dsgrdClientbank. The list is then cleared and re-queried with it.
    /// </summary>
    protected void drpAppBank_Callback(object source, CallbackEventArgsBase e)
    {
        string strValue = e.Parameter;
        dsgrdClientbank.SelectParameters[0].DefaultValue = strValue;
        drpAppBank.Items.Clear();
        drpAppBank.DataBind();
    }

    /// <summary>
    /// Same pattern for broking codes through the BrokingCode data source.
    /// </summary>
    protected void cmbBrokingCode_Callback(object source, CallbackEventArgsBase e)
    {
        string strValue = e.Parameter;
        BrokingCode.SelectParameters[0].DefaultValue = strValue;
        cmbBrokingCode.Items.Clear();
        cmbBrokingCode.DataBind();
    }

    /// <summary>
    /// Same pattern for branches. After rebinding, the first branch is selected, and that branch is
    /// saved unless the user picks another.
    /// </summary>
    protected void drpBranch_Callback(object source, CallbackEventArgsBase e)
    {
        string strValue = e.Parameter;
        Branch.SelectParameters[0].DefaultValue = strValue;
        drpBranch.Items.Clear();
        drpBranch.DataBind();
        drpBranch.SelectedIndex = 0;
    }
    /// <summary>
    /// Sends Session["KeyVal"] to the client as cpLast on each render of the panel, including
    /// callback responses. The client therefore sees the value left by the command that just ran.
    /// </summary>
    protected void ASPxCallbackPanel1_CustomJSProperties(object sender, DevExpress.Web.ASPxClasses.CustomJSPropertiesEventArgs e)
    {
        e.Properties["cpLast"] = Session["KeyVal"].ToString();
    }
    /// <summary>
    /// Adds a constant cpBank property, the char 'a', to every render of drpAppBank.
    /// </summary>
    protected void drpAppBank_CustomJSProperties(object sender, DevExpress.Web.ASPxClasses.CustomJSPropertiesEventArgs e)
    {
        e.Properties["cpBank"] = 'a';
    }

    /// <summary>
    /// Formats the two amount columns through the converter, keeping the sign. Each cell must hold
    /// a number: a null sum or premium turns into an empty string, which decimal.Parse rejects.
    /// </summary>
    protected void grdInsurance_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e)
    {

        if (e.DataColumn.FieldName == "InsuredAmt")
        {
            e.Cell.Text = objConverter.getFormattedvaluewithoriginalsign(decimal.Parse(e.CellValue.ToString()));
        }

        if (e.DataColumn.FieldName == "PremiumAmt")
        {
            e.Cell.Text = objConverter.getFormattedvaluewithoriginalsign(decimal.Parse(e.CellValue.ToString()));
        }
    }

}
