<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.PrintTicketDetail, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
