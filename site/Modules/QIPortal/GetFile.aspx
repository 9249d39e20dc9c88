<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="FENDANIA.Portal.Controls.GetFile" %>
