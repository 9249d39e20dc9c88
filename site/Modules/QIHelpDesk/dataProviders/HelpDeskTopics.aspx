<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="FENDANIA.HelpDesk.Data.HelpDeskTopics" %>
