<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Controls.SkinBase" %>
<div class="qiportal-skin">
	<div id="TopPane" runat="server" class="TopPane"></div>
	<div id="LeftPane" runat="server" class="LeftPane"></div>
	<div id="ContentPane" runat="server" class="ContentPane"></div>
	<div id="BottomPane" runat="server" class="BottomPane"></div>
</div>
