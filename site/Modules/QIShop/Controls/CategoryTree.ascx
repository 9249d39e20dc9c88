<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Shop.Controls.CategoryTree, FENDANIA.Shop" %>
