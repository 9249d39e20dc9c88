<%@ WebService Language="C#" Class="FENDANIA.Portal.WS.PortalService, FENDANIA.Shop" %>
