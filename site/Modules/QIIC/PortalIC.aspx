<%@ Page Language="C#" AutoEventWireup="false" Inherits="FENDANIA.IC.PortalIC, FENDANIA.IC" %>
<html>
<head runat="server">
	<title>QI Portal IC</title>
</head>
<body id="body" runat="server">
</body>
</html>
