<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Controls.Main" %>
<asp:HiddenField ID="currentPagePos" runat="server" />
<asp:Label ID="lbl_err" runat="server" CssClass="qishop-error" />
<asp:Panel ID="contentPanel" runat="server" />
