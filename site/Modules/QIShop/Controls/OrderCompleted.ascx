<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.OrderCompleted, FENDANIA.Shop" %>
<asp:Label ID="lbl_message" runat="server" />
<asp:PlaceHolder ID="orderCompletedPanel" runat="server" />
