<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.GoodsGroupList, FENDANIA.Shop" %>
