<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.GoodsList, FENDANIA.Shop" %>
<asp:Repeater ID="dataList" runat="server" />
