<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="FENDANIA.Portal.Payments.PayPal.PayPalIPN, FENDANIA.Shop" %>
