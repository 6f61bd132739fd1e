<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ObligationStatement.aspx.cs" Inherits="management_ObligationStatement" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Obligation Statement</title>
  <script type="text/javascript" src="../js/lookup.js"></script>
  <script type="text/javascript">
    function SignOff() { window.location = '../Login.aspx?signoff=1'; }
    function show(id, visible) { document.getElementById(id).style.display = visible ? '' : 'none'; }
    function Page_Load() { DateChange(); show('divResult', false); }
    function DateChange() {
      var single = document.getElementById('ddldate').value == '0';
      show('trFor', single);
      show('trRange', !single);
    }
    function ClientChange() { show('trClient', document.getElementById('rbUser_1').checked); }
    function norecord(n) { show('divResult', false); document.getElementById('spanMessage').innerHTML = 'No record found.'; }
    function displaydate(text) { document.getElementById('spanDate').innerHTML = 'Obligation statement for ' + text; }
    function displayresult() { show('divResult', true); document.getElementById('spanMessage').innerHTML = ''; }
    function MailsendT() { document.getElementById('spanMessage').innerHTML = 'Mail sent successfully.'; }
    function MailsendF() { document.getElementById('spanMessage').innerHTML = 'Mail could not be sent.'; }
    function heightlight(id) {
      var rows = document.getElementById('DivDateDisply').getElementsByTagName('tr');
      for (var i = 1; i < rows.length; i++) rows[i].style.backgroundColor = rows[i].id.split('&')[1];
      document.getElementById(id).style.backgroundColor = '#ffe8a0';
    }
    window.addEventListener('load', function () { DateChange(); ClientChange(); });
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3>Obligation Statement</h3>
    <table>
      <tr><td>Period</td><td><asp:DropDownList ID="ddldate" runat="server" onchange="DateChange()">
        <asp:ListItem Value="0">For a date</asp:ListItem><asp:ListItem Value="1">For a period</asp:ListItem></asp:DropDownList></td></tr>
      <tr id="trFor"><td>Date</td><td><dxe:ASPxDateEdit ID="dtfor" runat="server" ClientInstanceName="dtfor" /></td></tr>
      <tr id="trRange"><td>From / To</td><td><dxe:ASPxDateEdit ID="dtfrom" runat="server" ClientInstanceName="dtfrom" />
        <dxe:ASPxDateEdit ID="dtto" runat="server" ClientInstanceName="dtto" /></td></tr>
      <tr><td>Clients</td><td><dxe:ASPxRadioButtonList ID="rbUser" runat="server" SelectedIndex="0" onclick="ClientChange()">
        <Items><dxe:ListEditItem Text="All" Value="A" /><dxe:ListEditItem Text="Selected" Value="S" /></Items></dxe:ASPxRadioButtonList></td></tr>
      <tr id="trClient"><td>Client</td><td><asp:TextBox ID="txtClient" runat="server" autocomplete="off" /><asp:HiddenField ID="clientid" runat="server" /></td></tr>
      <tr><td>Output</td><td><asp:RadioButton ID="rbScreen" runat="server" GroupName="output" Text="Screen" Checked="true" />
        <asp:RadioButton ID="rbPrint" runat="server" GroupName="output" Text="Print" /></td></tr>
    </table>
    <asp:Button ID="btnScreen" runat="server" Text="Show" OnClick="btnScreen_Click" />
    <asp:Button ID="btnPrint" runat="server" Text="Print" OnClick="btnPrint_Click" />
    <asp:LinkButton ID="LinkButton1" runat="server" Text="E-mail to clients" OnClick="LinkButton1_Click" />
    <p><span id="spanMessage"></span></p>
    <div id="divResult">
      <p><span id="spanDate"></span></p>
      <p><b><asp:Label ID="CName" runat="server" /></b> <asp:HiddenField ID="CID" runat="server" />
        <asp:Label ID="listRecord" runat="server" /></p>
      <asp:Button ID="ASPxFirst" runat="server" Text="First" OnClick="ASPxFirst_Click" />
      <asp:Button ID="ASPxPrevious" runat="server" Text="Previous" OnClick="ASPxPrevious_Click" />
      <asp:Button ID="ASPxNext" runat="server" Text="Next" OnClick="ASPxNext_Click" />
      <asp:Button ID="ASPxLast" runat="server" Text="Last" OnClick="ASPxLast_Click" />
      <div id="display" runat="server"></div>
      <div id="displaySummary" runat="server"></div>
      <div id="displaymargin" runat="server"></div>
      <div id="displaymarginSummary" runat="server"></div>
    </div>
    <h4>Settlement rates</h4>
    <div id="DivDateDisply" runat="server"></div>
  </form>
</body>
</html>
