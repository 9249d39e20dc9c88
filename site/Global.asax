<%@ Application Inherits="FENDANIA.Portal.Web.Global" Language="C#" %>
