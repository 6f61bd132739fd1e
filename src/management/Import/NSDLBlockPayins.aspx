<%@ Page Language="C#" AutoEventWireup="true" Src="NSDLBlockPayins.aspx.cs" Inherits="management_Import_NSDLBlockPayins" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>NSDL Block Pay-ins Import</title>
  <script type="text/javascript">
    function SignOff() { window.location = '../../Login.aspx?signoff=1'; }
    function PageLoad() { HideShowGrid('0'); }
    function HideShowGrid(v) { document.getElementById('divMissingProducts').style.display = v == '1' ? '' : 'none'; }
  </script>
</head>
<body>
  <form id="form1" runat="server" enctype="multipart/form-data">
    <h3>NSDL Block Pay-ins Import</h3>
    <asp:Panel ID="Panelmain" runat="server">
      Block pay-ins file: <asp:FileUpload ID="OFDSelectFile" runat="server" />
      <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    </asp:Panel>
    <div id="divMissingProducts" style="display: none">
      <p>Products not found in the product master:</p>
      <dxwgv:ASPxGridView ID="GvMissingProducts" runat="server" ClientInstanceName="GvMissingProducts" />
    </div>
  </form>
</body>
</html>
