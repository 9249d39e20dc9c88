<%@ Control Language="C#" AutoEventWireup="false" Inherits="TELVINIA.QIPortal.Extensions.TemplateHandlers.SendMailControl, TELVINIA.QIPortalExtensions" %>
<div class="SendMailArea">
	<asp:Label ID="sendStatus" runat="server" CssClass="Normal SendStatus" />
	<div><asp:Label ID="senderLabel" runat="server" CssClass="Normal Label" Text="E-mail:" />
		<asp:TextBox ID="senderEmail" runat="server" CssClass="Normal Sender" />
		<asp:RequiredFieldValidator ID="SenderEmailValidator" runat="server" ControlToValidate="senderEmail" ErrorMessage="*" SetFocusOnError="true" /></div>
	<div><asp:Label ID="senderNameLabel" runat="server" CssClass="Normal Label" Text="Jméno:" />
		<asp:TextBox ID="senderName" runat="server" CssClass="Normal SenderName" /></div>
	<div><asp:Label ID="senderPhoneLabel" runat="server" CssClass="Normal Label" Text="Telefon:" />
		<asp:TextBox ID="senderPhone" runat="server" CssClass="Normal SenderPhone" /></div>
	<div><asp:Label ID="subjectLabel" runat="server" CssClass="Normal Label" Text="Předmět:" />
		<asp:TextBox ID="subject" runat="server" CssClass="Normal Subject" /></div>
	<div><asp:Label ID="bodyLabel" runat="server" CssClass="Normal Label" Text="Text:" />
		<asp:TextBox ID="body" runat="server" CssClass="Normal Body" TextMode="MultiLine" Rows="10" Columns="50" /></div>
	<asp:Button ID="sendBtn" runat="server" CssClass="StandardButton" Text="Odeslat" />
</div>
