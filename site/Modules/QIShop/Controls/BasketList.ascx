<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.BasketList, FENDANIA.Shop" %>
<div id="basketListPanel" class="BasketList" runat="server">
	<asp:Repeater ID="basketList" runat="server" />
	<div id="pnl_noPriceGoodsInBasket" class="NoPriceGoods" visible="false" runat="server"></div>
	<div id="pnl_buttons" class="BasketButtons" runat="server"></div>
</div>
<div id="emptyInfo" class="EmptyBasket" visible="false" runat="server"></div>
