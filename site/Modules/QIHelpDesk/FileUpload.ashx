<%@ WebHandler Language="C#" Class="FENDANIA.HelpDesk.Controls.Handler" %>
