<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.OrderList, FENDANIA.Shop" %>
