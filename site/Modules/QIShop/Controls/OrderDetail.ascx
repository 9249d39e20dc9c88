<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.OrderDetail, FENDANIA.Shop" %>
