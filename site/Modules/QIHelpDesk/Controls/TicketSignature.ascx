<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.TicketSignature, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
