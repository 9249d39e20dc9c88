<%@ WebService Language="C#" Class="FENDANIA.Portal.Web.FormTest, FENDANIA.Portal.Web" %>
