<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Publish.Controls.PostDetail, FENDANIA.Publish" %>
<asp:PlaceHolder ID="ContentBody" runat="server" />
