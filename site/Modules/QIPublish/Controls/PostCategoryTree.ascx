<%@ Control Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Publish.Controls.PostCategoryTree, FENDANIA.Publish" %>
<asp:TreeView ID="Nav" runat="server" />
