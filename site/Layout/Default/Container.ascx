<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Controls.ContainerBase" %>
<div class="qiportal-container">
	<h2><asp:Label ID="title" runat="server" /></h2>
	<div id="ContentPane" runat="server"></div>
</div>
