<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.PrintTicketList, FENDANIA.HelpDesk" %>
<asp:PlaceHolder ID="ContentHeader" runat="server" />
<asp:PlaceHolder ID="ContentBody" runat="server" />
<asp:PlaceHolder ID="ContentFooter" runat="server" />
