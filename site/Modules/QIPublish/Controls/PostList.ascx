<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Publish.Controls.PostList, FENDANIA.Publish" %>
<asp:PlaceHolder ID="ContentHeader" runat="server" />
<asp:PlaceHolder ID="ContentBody" runat="server" />
<asp:PlaceHolder ID="ContentFooter" runat="server" />
