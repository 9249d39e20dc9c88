<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.EditTicket, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
