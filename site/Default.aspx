<%@ Page Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Web.DefaultPage" %>
<asp:Literal ID="documentType" runat="server" />
<html>
<head id="head" runat="server">
	<meta id="metaDescription" runat="server" name="description" />
	<meta id="metaKeywords" runat="server" name="keywords" />
	<meta id="metaCopyright" runat="server" name="copyright" />
	<meta id="metaGenerator" runat="server" name="generator" />
	<link id="shortcutIcon" runat="server" rel="shortcut icon" href="~/favicon.ico" />
	<asp:PlaceHolder ID="cssContainer" runat="server" />
</head>
<body id="body" runat="server">
	<form id="mainForm" runat="server"></form>
</body>
</html>
