<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.NewTicketDesc, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
