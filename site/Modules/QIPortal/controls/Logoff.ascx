<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Controls.Logoff" %>
