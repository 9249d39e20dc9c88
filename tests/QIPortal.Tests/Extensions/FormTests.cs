using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using FENDANIA.Portal;
using Moq;
using TELVINIA.QIPortal.Extensions.TemplateHandlers;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// The Form token: its inputs (the portal's Input token, typed into by the test) go into the WSTemplate XML sent to
	/// the configured web service, and into the MailTemplate sent by the portal's mail controller. The web service is a
	/// SOAP listener of the test, the SMTP server the mail sink; the portal's configuration is the test's.
	/// </summary>
	[Collection("EntityServices")]
	public class FormTests : IDisposable
	{
		readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly SoapListener _ws = new SoapListener();
		readonly QIPortal.Tests.Portal.SmtpSink _sink = new QIPortal.Tests.Portal.SmtpSink();
		readonly Forms _forms;

		public FormTests()
		{
			PortalServices.Start();
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue(It.IsAny<string>(), It.IsAny<string>()))
				.Returns((string section, string key) => _config.TryGetValue((section ?? "") + "|" + key, out string v) ? v : null);
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			var sc = ServiceContainer.ApplicationServiceContainer;
			sc.RemoveService(typeof(IMailController));
			sc.AddService(typeof(IMailController), new FENDANIA.Portal.Mail.MailController());
			_config["|CommSettings"] = _sink.CommSettings;
			_config["Contact|WSName"] = "SubmitForm_ex";
			_config["Contact|WSProxy"] = typeof(FormServiceProxy).AssemblyQualifiedName;
			_config["Contact|WSUrl"] = _ws.Url;
			_config["Contact|WSLogin"] = "forms";
			_config["Contact|WSPassword"] = "forms-pwd";
			_config["Contact|WSTemplate"] = "<Contact><Name>[$Form.Name]</Name><Email>[$Form.Email]</Email></Contact>";
			_config["Contact|MailTemplate"] = "<p>[$Form.Name] ([$Form.Email]) asks: [$Form.Question]</p><p>State: [WSState] [WSException]</p>";
			_config["Contact|Template"] = "[Input Attribute=Form.Name Required=1][Input Attribute=Form.Email][Input Attribute=Form.Question Type=Text Rows=4]"
				+ "[Submit Text=Send NoValidation=1]";
			_config["Contact|MailRecipient"] = "office@shop.example";
			_config["Contact|MailSender"] = "portal@shop.example";
			_config["Contact|MailSubject"] = "Contact form";

			TemplateHelper.AddGlobalTokenHandler(CommonTemplateTokenHandlers.ProcessToken);
			_forms = new Forms();
		}

		public void Dispose()
		{
			_forms.Dispose();
			TemplateHelper.RemoveGlobalTokenHandler(CommonTemplateTokenHandlers.ProcessToken);
			ServiceContainer.ApplicationServiceContainer.RemoveService(typeof(IMailController));
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Thread.SetData(Thread.GetNamedDataSlot("Context"), null);
			_ws.Dispose();
			_sink.Dispose();
		}

		/// <summary>
		/// A request of the session (in the portal's call context: System.Web's own current context would have its
		/// configuration read from a site that isn't there); gives the session's ticket items.
		/// </summary>
		internal static System.Collections.IDictionary request(System.Collections.IDictionary items = null)
		{
			var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/contact.aspx", ""), new HttpResponse(new StringWriter()));
			var ticket = new Mock<IInstanceTicket>();
			items = items ?? new System.Collections.Hashtable();
			ticket.Setup(t => t.Items).Returns(items);
			context.Items["System.Ticket"] = ticket.Object;
			Thread.SetData(Thread.GetNamedDataSlot("Context"), context);
			return items;
		}

		/// <summary>Renders the page's Form token, types into its inputs and presses its submit button.</summary>
		static void submit()
		{
			request();
			var page = new TemplateHelper(null, "~/", "<div>[Form Configuration=Contact]</div>", null);
			Control form = page.Process();
			var typed = new Dictionary<string, string> { { "qif_Form_Name", "Eva & Co" }, { "qif_Form_Email", "eva@home.example" }, { "qif_Form_Question", "Delivery & packing?" } };
			foreach (var input in typed) ((TextBox)TELVINIA.Web.Utils.FindControlByID(form, input.Key, true)).Text = input.Value;
			var buttons = new List<Button>();
			TELVINIA.Web.Utils.FindControlsByType(form, buttons, true);
			typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Assert.Single(buttons), new object[] { EventArgs.Empty });
		}

		[Fact]
		public void SubmittedValues_GoToTheWebServiceAsXml_AndAreMailed()
		{
			submit();

			var call = Assert.Single(_ws.Calls);
			Assert.Equal("forms", call["user"]);
			Assert.Equal("forms-pwd", call["password"]);
			var xml = XElement.Parse(call["xml"]);
			Assert.Equal("Eva & Co", (string)xml.Element("Name"));
			Assert.Equal("eva@home.example", (string)xml.Element("Email"));

			var mail = Assert.Single(_sink.Mails());
			Assert.Equal(("portal@shop.example", "office@shop.example", "Contact form"), (mail.From.Mailboxes.Single().Address, mail.To.Mailboxes.Single().Address, mail.Subject));
			Assert.Equal("<p>Eva &amp; Co (eva@home.example) asks: Delivery &amp; packing?</p><p>State: OK </p>", mail.HtmlBody.Trim());
		}

		[Fact]
		public void WebServiceFault_IsMailedWithItsState_WhenSendMailIsWSError()
		{
			_ws.Fault = "Customer register is locked";
			_config["Contact|SendMail"] = "WSError";

			submit();

			Assert.Single(_ws.Calls);
			Assert.EndsWith("<p>State: Error Customer register is locked</p>", Assert.Single(_sink.Mails()).HtmlBody.Trim());
		}

		[Fact]
		public void WebServiceAnswering_IsNotMailed_WhenSendMailIsWSError()
		{
			_config["Contact|SendMail"] = "WSError";

			submit();

			Assert.Single(_ws.Calls);
			Assert.Empty(_sink.Mails(0));
		}
	}

	/// <summary>
	/// A result kept for the page after the submit's redirect (ResultContentID) is shown by the FormResult token while
	/// the pages show forms; a request after one that showed no form drops the results.
	/// </summary>
	[Collection("EntityServices")]
	public class FormResultTests : IDisposable
	{
		readonly Forms _forms;

		public FormResultTests()
		{
			PortalServices.Start();
			_forms = new Forms();
		}

		public void Dispose()
		{
			_forms.Dispose();
			Thread.SetData(Thread.GetNamedDataSlot("Context"), null);
		}

		static string shown(System.Collections.IDictionary session)
		{
			FormTests.request(session);
			PortalController.Events.Invoke<FENDANIA.Portal.Events.IBeginRequestEvent>(new FENDANIA.Portal.Events.BeginRequestEvent(null));
			return new TemplateHelper(null, "~/", "[FormResult ResultContentID=contact]", null).ProcessAsHtml();
		}

		[Fact]
		public void KeptResult_IsShownAfterARequestWithAForm_AndDroppedAfterOneWithout()
		{
			var session = new System.Collections.Hashtable();
			session["System.FormResults"] = new Dictionary<string, Control> { { "contact", new LiteralControl("Thank you, Eva.") } };
			session["System.HasFormResults"] = "1";

			Assert.Equal("Thank you, Eva.", shown(session));
			Assert.Equal("", shown(session));
		}
	}

	/// <summary>The client of the form service, as wsdl.exe makes one: SubmitForm_ex(user, password, xml).</summary>
	[WebServiceBinding(Name = "FormService", Namespace = "urn:forms")]
	public class FormServiceProxy : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("urn:forms#SubmitForm_ex", RequestNamespace = "urn:forms", ResponseNamespace = "urn:forms")]
		public string SubmitForm_ex(string user, string password, string xml)
		{
			return (string)Invoke("SubmitForm_ex", new object[] { user, password, xml })[0];
		}
	}
}
