<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_TransInsuranceGI.aspx.cs" Inherits="management_frm_TransInsuranceGI" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>General Insurance Transactions</title>
  <script type="text/javascript" src="../js/lookup.js"></script>
  <script type="text/javascript">
    function SignOff() { window.location = '../Login.aspx?signoff=1'; }
    function height() {
      if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px';
    }
    function netAmount() {
      var gross = parseFloat(document.getElementById('txtGrossPremium').value) || 0;
      var tax = parseFloat(document.getElementById('txtTaxAmt').value) || 0;
      document.getElementById('txtNetAmount').value = (gross - tax).toFixed(2);
    }
    // State after each postback: cpLast is "n" (list), "Open~new" (adding) or "Edit~bank~code~mode~branch~contact~insurer".
    var loaded = false;
    window.addEventListener('load', function () { Page_Load(); height(); });
    function Page_Load() {
      if (loaded) return;
      loaded = true;
      var state = ASPxCallbackPanel1.cpLast || 'n';
      document.getElementById('divForm').style.display = state == 'n' ? 'none' : '';
      document.getElementById('divList').style.display = state == 'n' ? '' : 'none';
      document.getElementById('txtApplicant').onpicked = function (id) {
        drpBranch.PerformCallback(id);
        drpAppBank.PerformCallback(id);
      };
      document.getElementById('txtInsurerCompany').onpicked = function (id) { cmbBrokingCode.PerformCallback(id); };
      if (state.indexOf('Edit~') == 0) {
        var part = state.split('~');
        if (sessionStorage.getItem('filled') != state) {
          sessionStorage.setItem('filled', state);
          drpBranch.PerformCallback(part[5]);
          drpAppBank.PerformCallback(part[5]);
          cmbBrokingCode.PerformCallback(part[6]);
          return;
        }
        drpAppBank.SetValue(part[1]);
        cmbBrokingCode.SetValue(part[2]);
        drpBranch.SetValue(part[4]);
      }
      if (state == 'n' && sessionStorage.getItem('saved')) {
        sessionStorage.removeItem('saved');
        grdInsurance.PerformCallback('');
      }
    }
    function OnAdd() { sessionStorage.removeItem('filled'); ASPxCallbackPanel1.PerformCallback('AddNew'); }
    function OnEdit() {
      var key = grdInsurance.GetRowKey(grdInsurance.GetFocusedRowIndex());
      if (!key) { alert('Select a row first.'); return; }
      sessionStorage.setItem('editId', key);
      sessionStorage.removeItem('filled');
      ASPxCallbackPanel1.PerformCallback('Edit~' + key);
    }
    function OnDelete() {
      var key = grdInsurance.GetRowKey(grdInsurance.GetFocusedRowIndex());
      if (key && confirm('Delete this transaction?')) grdInsurance.PerformCallback('Delete~' + key);
    }
    function OnSave() {
      if (document.getElementById('txtApplicant_hidden').value == '' || !/^\d+(\.\d+)?$/.test(document.getElementById('txtGrossPremium').value)) {
        alert('Pick an applicant and enter the premium.');
        return;
      }
      sessionStorage.setItem('saved', '1');
      var state = ASPxCallbackPanel1.cpLast || '';
      ASPxCallbackPanel1.PerformCallback(state.indexOf('Edit~') == 0 ? 'SaveOld~' + sessionStorage.getItem('editId') : 'SaveNew');
    }
    function OnCancel() { document.getElementById('divForm').style.display = 'none'; document.getElementById('divList').style.display = ''; }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <h3>General Insurance Transactions</h3>
    <div id="divList">
      <input type="button" value="Add New" onclick="OnAdd()" />
      <input type="button" value="Edit" onclick="OnEdit()" />
      <input type="button" value="Delete" onclick="OnDelete()" />
      <dxwgv:ASPxGridView ID="grdInsurance" runat="server" ClientInstanceName="grdInsurance" KeyFieldName="Id"
        OnCustomCallback="grdInsurance_CustomCallback" OnHtmlDataCellPrepared="grdInsurance_HtmlDataCellPrepared">
        <Columns>
          <dxwgv:GridViewDataTextColumn FieldName="Name" Caption="Applicant" />
          <dxwgv:GridViewDataTextColumn FieldName="Branch" Caption="Branch" />
          <dxwgv:GridViewDataTextColumn FieldName="TransDate" Caption="Date" />
          <dxwgv:GridViewDataTextColumn FieldName="InsuredAmt" Caption="Sum Insured" />
          <dxwgv:GridViewDataTextColumn FieldName="PremiumAmt" Caption="Premium" />
          <dxwgv:GridViewDataTextColumn FieldName="AppNo" Caption="Application No." />
          <dxwgv:GridViewDataTextColumn FieldName="PolicyNo" Caption="Policy No." />
          <dxwgv:GridViewDataTextColumn FieldName="Products" Caption="Scheme" />
          <dxwgv:GridViewDataTextColumn FieldName="IssueDate" Caption="Issue Date" />
          <dxwgv:GridViewDataTextColumn FieldName="Status" Caption="Status" />
          <dxwgv:GridViewDataTextColumn FieldName="Mode" Caption="Payment Mode" />
        </Columns>
      </dxwgv:ASPxGridView>
    </div>
    <div id="divForm" style="display: none">
      <dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel1" runat="server" ClientInstanceName="ASPxCallbackPanel1"
        OnCallback="ASPxCallbackPanel1_Callback" OnCustomJSProperties="ASPxCallbackPanel1_CustomJSProperties">
        <table>
          <tr><td>Date</td><td><dxe:ASPxDateEdit ID="TranDate" runat="server" /></td>
              <td>Transaction type</td><td><asp:DropDownList ID="cmbTransactionType" runat="server">
                <asp:ListItem Value="New">New</asp:ListItem><asp:ListItem Value="Renewal">Renewal</asp:ListItem></asp:DropDownList></td></tr>
          <tr><td>Applicant</td><td><asp:TextBox ID="txtApplicant" runat="server" autocomplete="off" /><asp:TextBox ID="txtApplicant_hidden" runat="server" style="display:none" /></td>
              <td>Branch</td><td><dxe:ASPxComboBox ID="drpBranch" runat="server" ClientInstanceName="drpBranch" DataSourceID="Branch" TextField="branch_name" ValueField="branch_id" OnCallback="drpBranch_Callback" /></td></tr>
          <tr><td>Application no.</td><td><asp:TextBox ID="txtAppNo" runat="server" /></td>
              <td>Policy no.</td><td><asp:TextBox ID="txtPolicyNo" runat="server" /></td></tr>
          <tr><td>Business class</td><td><asp:DropDownList ID="cmbbusinessClass" runat="server">
                <asp:ListItem Value="Motor">Motor</asp:ListItem><asp:ListItem Value="Health">Health</asp:ListItem><asp:ListItem Value="Fire">Fire</asp:ListItem>
                <asp:ListItem Value="Marine">Marine</asp:ListItem><asp:ListItem Value="Travel">Travel</asp:ListItem><asp:ListItem Value="Other">Other</asp:ListItem></asp:DropDownList></td>
              <td>Insurer</td><td><asp:TextBox ID="txtInsurerCompany" runat="server" autocomplete="off" /><asp:TextBox ID="txtInsurerCompany_hidden" runat="server" style="display:none" /></td></tr>
          <tr><td>Broking code</td><td><dxe:ASPxComboBox ID="cmbBrokingCode" runat="server" ClientInstanceName="cmbBrokingCode" DataSourceID="BrokingCode" TextField="bc_code" ValueField="bc_code" OnCallback="cmbBrokingCode_Callback" /></td>
              <td>Scheme</td><td><asp:TextBox ID="txtScheme" runat="server" autocomplete="off" /><asp:TextBox ID="txtScheme_hidden" runat="server" style="display:none" /></td></tr>
          <tr><td>Sum insured</td><td><asp:TextBox ID="txtSumInsured" runat="server" /></td>
              <td>Gross premium</td><td><asp:TextBox ID="txtGrossPremium" runat="server" /></td></tr>
          <tr><td>Tax</td><td><asp:TextBox ID="txtTaxAmt" runat="server" /></td>
              <td>Net premium</td><td><asp:TextBox ID="txtNetAmount" runat="server" ReadOnly="true" /></td></tr>
          <tr><td>Payment mode</td><td><asp:DropDownList ID="drpPayMode" runat="server">
                <asp:ListItem Value="1">Cheque</asp:ListItem><asp:ListItem Value="2">Draft</asp:ListItem><asp:ListItem Value="3">Credit Card</asp:ListItem>
                <asp:ListItem Value="4">ECS</asp:ListItem><asp:ListItem Value="5">Direct Debit</asp:ListItem></asp:DropDownList></td>
              <td>Applicant's bank</td><td><dxe:ASPxComboBox ID="drpAppBank" runat="server" ClientInstanceName="drpAppBank" DataSourceID="dsgrdClientbank" TextField="bank_name" ValueField="cbd_id" OnCallback="drpAppBank_Callback" OnCustomJSProperties="drpAppBank_CustomJSProperties" /></td></tr>
          <tr><td>Cheque/Draft no.</td><td><asp:TextBox ID="txtChqNo" runat="server" /></td>
              <td>Instrument date</td><td><dxe:ASPxDateEdit ID="InstDt" runat="server" /></td></tr>
          <tr><td>Draft issuing bank</td><td><asp:TextBox ID="txtDraftIssuingbank" runat="server" autocomplete="off" /><asp:TextBox ID="txtDraftIssuingbank_hidden" runat="server" style="display:none" /></td>
              <td>Credit card no.</td><td><asp:TextBox ID="txtCreditCardNo" runat="server" /></td></tr>
          <tr><td>Card expiry</td><td><dxe:ASPxDateEdit ID="CreditExpiry" runat="server" /></td>
              <td>Policy status</td><td><asp:DropDownList ID="drpPolicyStatus" runat="server">
                <asp:ListItem Value="1">Business in Hand</asp:ListItem><asp:ListItem Value="2">Login</asp:ListItem><asp:ListItem Value="3">Issued</asp:ListItem>
                <asp:ListItem Value="4">Cancelled by Insurer</asp:ListItem><asp:ListItem Value="5">Cancelled by Insured</asp:ListItem><asp:ListItem Value="6">Cheque Bounced</asp:ListItem></asp:DropDownList></td></tr>
          <tr><td>Login date</td><td><dxe:ASPxDateEdit ID="LoginDate" runat="server" /></td>
              <td>Issue date</td><td><dxe:ASPxDateEdit ID="IssueDate" runat="server" /></td></tr>
          <tr><td>Expiry date</td><td><dxe:ASPxDateEdit ID="ExpiryDate" runat="server" /></td>
              <td>Cancel date</td><td><dxe:ASPxDateEdit ID="CancelDate" runat="server" /></td></tr>
          <tr><td>Cancel reason</td><td><asp:TextBox ID="txtCancelReason" runat="server" /></td>
              <td>Policy remarks</td><td><asp:TextBox ID="txtPolicyRemarks" runat="server" /></td></tr>
          <tr><td>Notes</td><td><asp:TextBox ID="txtNotes" runat="server" /></td>
              <td>Tele-caller</td><td><asp:TextBox ID="txtTeleCaller" runat="server" autocomplete="off" /><asp:TextBox ID="txtTeleCaller_hidden" runat="server" style="display:none" /></td></tr>
          <tr><td>FOS</td><td><asp:TextBox ID="txtFOS" runat="server" autocomplete="off" /><asp:TextBox ID="txtFOS_hidden" runat="server" style="display:none" /></td>
              <td>Referral</td><td><asp:TextBox ID="txtReferal" runat="server" autocomplete="off" /><asp:TextBox ID="txtReferal_hidden" runat="server" style="display:none" /></td></tr>
          <tr><td>Sub-broker</td><td><asp:TextBox ID="txtSubBroaker" runat="server" autocomplete="off" /><asp:TextBox ID="txtSubBroaker_hidden" runat="server" style="display:none" /></td>
              <td>Delivery mode</td><td><asp:DropDownList ID="cmbDeliverMode" runat="server">
                <asp:ListItem Value="Hand">By Hand</asp:ListItem><asp:ListItem Value="Courier">Courier</asp:ListItem><asp:ListItem Value="Post">Post</asp:ListItem></asp:DropDownList></td></tr>
          <tr><td>Delivered by</td><td><asp:TextBox ID="txtDeliveryBy" runat="server" autocomplete="off" /><asp:TextBox ID="txtDeliveryBy_hidden" runat="server" style="display:none" /></td>
              <td>Delivery date</td><td><dxe:ASPxDateEdit ID="DeliveryDate" runat="server" /></td></tr>
          <tr><td>Delivery reference</td><td><asp:TextBox ID="txtDeliveryreference" runat="server" /></td><td></td><td></td></tr>
        </table>
        <input type="button" value="Save" onclick="OnSave()" />
        <input type="button" value="Cancel" onclick="OnCancel()" />
      </dxcp:ASPxCallbackPanel>
    </div>
    <asp:SqlDataSource ID="Branch" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      SelectCommand="select b.branch_id, b.branch_description + ' [' + b.branch_code + ']' as branch_name from tbl_master_branch b join tbl_master_contact c on c.cnt_branchId = b.branch_id where c.cnt_internalId = @contact">
      <SelectParameters><asp:Parameter Name="contact" Type="String" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="BrokingCode" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      SelectCommand="select bc_code from tbl_master_brokingCode where bc_insurerId = @insurer order by bc_code">
      <SelectParameters><asp:Parameter Name="insurer" Type="String" /></SelectParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="dsgrdClientbank" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      SelectCommand="select d.cbd_id, b.bnk_bankName + ' - ' + d.cbd_accountNumber as bank_name from tbl_trans_contactBankDetails d join tbl_master_Bank b on b.bnk_id = d.cbd_bankId where d.cbd_cntId = @contact">
      <SelectParameters><asp:Parameter Name="contact" Type="String" /></SelectParameters>
    </asp:SqlDataSource>
  </form>
</body>
</html>
