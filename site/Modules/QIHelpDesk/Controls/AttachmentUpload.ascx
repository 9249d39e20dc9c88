<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.HelpDesk.Controls.AttachmentUpload, FENDANIA.HelpDesk" %>
