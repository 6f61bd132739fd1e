<%@ Page Language="C#" AutoEventWireup="true" CodeFile="report_nsdl.aspx.cs" Inherits="management_report_nsdl" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>NSDL DP Batch File</title>
  <script type="text/javascript">
    function SignOff() { window.location = '../Login.aspx?signoff=1'; }
    function PageLoad() {
      var batch = document.getElementById('txtbatch');
      if (batch.value == '') batch.value = '<%= batchno + 1 %>';
    }
    function height() {
      if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px';
    }
    function validate(warn) {
      var ok = txtExecDate.GetValue() != '' && /^\d+$/.test(document.getElementById('txtbatch').value);
      if (!ok && warn) alert('Enter the execution date and the batch number.');
      return ok;
    }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3>NSDL DP Batch File</h3>
    <table>
      <tr><td>Execution date</td><td><dxe:ASPxDateEdit ID="txtExecDate" runat="server" ClientInstanceName="txtExecDate" EditFormatString="dd-MM-yyyy" /></td></tr>
      <tr><td>Batch number</td><td><asp:TextBox ID="txtbatch" runat="server" /></td></tr>
      <tr><td>File layout</td><td>
        <asp:DropDownList ID="DropDownList2" runat="server">
          <asp:ListItem Text="DPM (New Version)" Value="New" />
          <asp:ListItem Text="DPM (Old Version)" Value="Old" />
        </asp:DropDownList></td></tr>
    </table>
    <asp:Button ID="btnshow" runat="server" Text="Show" OnClick="btnshow_Click" OnClientClick="return validate(true);" />
    <asp:Button ID="btncreate" runat="server" Text="Create" OnClick="btncreate_Click" OnClientClick="return validate(true);" />
    <asp:Button ID="Download" runat="server" Text="Download" OnClick="Download_Click" />
    <asp:GridView ID="gridSummary" runat="server" AutoGenerateColumns="false" OnRowCommand="gridSummary_RowCommand">
      <Columns>
        <asp:TemplateField HeaderText="Select"><ItemTemplate><asp:CheckBox ID="chb1" runat="server" /></ItemTemplate></asp:TemplateField>
        <asp:BoundField DataField="ExecutionDate" HeaderText="Execution Date" />
        <asp:BoundField DataField="InstructionType" HeaderText="Instruction Type" />
        <asp:BoundField DataField="DpID" HeaderText="DP Id" />
        <asp:BoundField DataField="Quantity" HeaderText="Quantity" />
      </Columns>
    </asp:GridView>
  </form>
</body>
</html>
