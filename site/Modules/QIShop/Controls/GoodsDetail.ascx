<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.GoodsDetail, FENDANIA.Shop" %>
<asp:Repeater ID="dataList" runat="server" />
