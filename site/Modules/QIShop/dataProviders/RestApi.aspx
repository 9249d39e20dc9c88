<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="FENDANIA.Shop.Data.RestApi" %>
