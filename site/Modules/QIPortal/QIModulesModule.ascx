<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Controls.QIModulesModule" %>
<asp:Label ID="lbl_err" runat="server" CssClass="qishop-error" />
<asp:Panel ID="contentPanel" runat="server" />
