<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.QuickBasket, FENDANIA.Shop" %>
