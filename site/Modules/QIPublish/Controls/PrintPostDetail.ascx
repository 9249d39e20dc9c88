<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Publish.Controls.PrintPostDetail, FENDANIA.Publish" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
