<%@ Page Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.PrintTicketDetailPage, FENDANIA.HelpDesk" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<meta charset="utf-8" />
	<title></title>
</head>
<body id="Body" runat="server" onload="window.print();">
	<form id="form" runat="server">
		<asp:PlaceHolder ID="ContentBody" runat="server" />
	</form>
</body>
</html>
