<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.TicketDetail, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
