<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.GoodsFilter, FENDANIA.Shop" %>
<asp:PlaceHolder ID="filterTemplate" runat="server" />
<asp:PlaceHolder ID="localFilters" runat="server" />
