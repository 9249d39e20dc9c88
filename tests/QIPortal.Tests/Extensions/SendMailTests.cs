using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using Moq;
using TELVINIA.QIPortal.Extensions.TemplateHandlers;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using Xunit;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// The SendMail token: its template's inputs (the portal's Input token) are mailed by the portal's mail controller to
	/// the token's recipient, the sender's address as the reply address; the SMTP server is the mail sink. The token
	/// registers its script on the page, so it runs in a request of an ASP.NET application of the test.
	/// </summary>
	public class SendMailTests : IDisposable
	{
		readonly QIPortal.Tests.Portal.SmtpSink _sink = new QIPortal.Tests.Portal.SmtpSink();
		readonly string _root = Path.Combine(Path.GetTempPath(), "qisendmail-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			_sink.Dispose();
			try { Directory.Delete(_root, true); } catch (IOException) { }
		}

		[Fact]
		public void TypedValues_AreMailedToTheRecipient_WithTheSenderToReplyTo()
		{
			string templates = Path.Combine(_root, "Modules", "QIPortal", "Templates");
			Directory.CreateDirectory(templates);
			File.WriteAllText(Path.Combine(templates, "ContactMail.htm"), "[Input Attribute=Mail.SenderEmail][Input Attribute=Mail.SenderName]"
				+ "[Input Attribute=Mail.Subject][MailText Value=\"A question from the web:\"][Input Attribute=Mail.Body Type=Text][SendMailButton Text=Send]");
			var host = QIPortal.Tests.Portal.InstallerTests.Application<SendMailHost>(_root);

			host.Submit(_sink.CommSettings, "<div>[SendMail Template=ContactMail.htm FunctionModule=QIPortal RecipientMail=office@shop.example SendAsHtml=0]</div>",
				new Dictionary<string, string> { { "qif_Mail_SenderEmail", "eva@home.example" }, { "qif_Mail_SenderName", "Eva" },
					{ "qif_Mail_Subject", "Delivery" }, { "qif_Mail_Body", "When will my order arrive?" } });

			var mail = Assert.Single(_sink.Mails());
			Assert.Equal(("office@shop.example", "eva@home.example", "portal@shop.example"),
				(mail.To.Mailboxes.Single().Address, mail.ReplyTo.Mailboxes.Single().Address, mail.From.Mailboxes.Single().Address));
			Assert.Equal("Delivery", mail.Subject);
			Assert.Contains("A question from the web:", mail.TextBody);
			Assert.Contains("Mail.Body When will my order arrive?", mail.TextBody);
		}
	}

	/// <summary>
	/// A page of the application it is made in, with the portal's services the token asks for (events, configuration with
	/// the mail settings, mail controller, the portal's token handlers): the template processed, typed into and submitted.
	/// </summary>
	public class SendMailHost : MarshalByRefObject
	{
		public void Submit(string commSettings, string template, Dictionary<string, string> typed)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
			HttpContext.Current.Handler = new Page { AppRelativeVirtualPath = "~/Default.aspx" };
			var ticket = new Mock<TELVINIA.Utils.Web.IInstanceTicket>();
			ticket.Setup(t => t.Items).Returns(new System.Collections.Hashtable());
			HttpContext.Current.Items["System.Ticket"] = ticket.Object;
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue(It.IsAny<string>(), "CommSettings")).Returns(commSettings);
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			var sc = ServiceContainer.ApplicationServiceContainer;
			sc.AddService(typeof(TELVINIA.Utils.Events.IAppEventsController), new FENDANIA.Portal.Events.AppEventsController());
			sc.AddService(typeof(IMailController), new FENDANIA.Portal.Mail.MailController());
			TemplateHelper.AddGlobalTokenHandler(CommonTemplateTokenHandlers.ProcessToken);
			new SendMail();

			Control form = new TemplateHelper(null, "~/", template, null).Process();
			foreach (var input in typed) ((TextBox)TELVINIA.Web.Utils.FindControlByID(form, input.Key, true)).Text = input.Value;
			var buttons = new List<Button>();
			TELVINIA.Web.Utils.FindControlsByType(form, buttons, true);
			typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(buttons.Single(), new object[] { EventArgs.Empty });
		}
	}
}
