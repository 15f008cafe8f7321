<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BackOfficeForNetNet.aspx.cs" Inherits="BackOfficeforNetNet" %>
<!DOCTYPE html>
<html>
<head>
    <title>Back Office</title>
    <%= strCSS %>
</head>
<body>
    <form id="frBackOffice" runat="server">
        <asp:HiddenField ID="hidLink" runat="server" />
        <asp:HiddenField ID="hidBackOfficeEncode" runat="server" />
        <asp:HiddenField ID="hidMethod" runat="server" />
        <asp:HiddenField ID="hidUserId" runat="server" />
        <asp:HiddenField ID="hidSessionId" runat="server" />
        <asp:HiddenField ID="hidCallingApp" runat="server" />
        <asp:HiddenField ID="hidTargetApp" runat="server" />
        <asp:HiddenField ID="hidBackOffURL" runat="server" />
        <asp:HiddenField ID="hidQueryStr" runat="server" />
        <asp:HiddenField ID="hidAlaisid" runat="server" />
    </form>
    <script type="text/javascript">
        // Sends the form to the back office as soon as the page has loaded; without a back-office URL it stays here.
        window.onload = function () {
            var url = document.getElementById('hidBackOffURL').value;
            if (url !== '') {
                var form = document.getElementById('frBackOffice');
                form.action = url + document.getElementById('hidQueryStr').value;
                form.submit();
            }
        };
    </script>
</body>
</html>
