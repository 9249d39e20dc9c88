using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENDANIA.Portal;
using FENDANIA.Portal.Mail;
using Moq;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Configuration;
using Xunit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// The portal's MailController (run on Mono) sends through the SMTP server of its CommSettings: here the mail sink.
	/// </summary>
	[Collection("EntityServices")]
	public class MailTests : IDisposable
	{
		readonly SmtpSink _sink = new SmtpSink();
		readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public MailTests()
		{
			PortalServices.Start();
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue(It.IsAny<string>(), It.IsAny<string>()))
				.Returns((string section, string key) => _config.TryGetValue((section ?? "") + "|" + key, out string v) ? v : null);
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			_config["|CommSettings"] = _sink.CommSettings;
		}

		public void Dispose()
		{
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			_sink.Dispose();
		}

		[Fact]
		public void MailSentByThePortal_ArrivesInTheSink()
		{
			var mail = new MailController();
			mail.SendMail(mail.Settings.SenderAddress, mail.Settings.SenderName, "eva@home.example", "Eva Nová", "Objednávka 12", "<p>Děkujeme, Evo</p>", true, false);

			var received = Assert.Single(_sink.Mails());
			Assert.Equal("portal@shop.example", received.From.Mailboxes.Single().Address);
			Assert.Equal("Eva Nová", received.To.Mailboxes.Single().Name);
			Assert.Equal("Objednávka 12", received.Subject);
			Assert.Contains("<p>Děkujeme, Evo</p>", received.HtmlBody);
		}

		[Fact]
		public void RecipientsWithoutAName_AreAListSeparatedBySemicolons()
		{
			new MailController().SendMail("portal@shop.example", "Shop", "office@shop.example;stock@shop.example", null, "Stock", "Low stock", false, false);

			Assert.Equal(new[] { "office@shop.example", "stock@shop.example" }, Assert.Single(_sink.Mails()).To.Mailboxes.Select(m => m.Address));
		}

		[Fact]
		public void SettingsAreReadAgain_WhenTheConfigurationIsInitialised()
		{
			var mail = new MailController();
			mail.SendMail("portal@shop.example", "office@shop.example", "First", "to the first server");
			using (var second = new SmtpSink())
			{
				_config["|CommSettings"] = second.CommSettings;
				mail.SendMail("portal@shop.example", "office@shop.example", "Second", "still to the first server");
				PortalController.Events.Invoke<FENDANIA.Portal.Events.IConfigManagerInitializedEvent>(
					new FENDANIA.Portal.Events.ConfigManagerInitializedEvent(null, PortalController.Configuration.GetConfigurationManager()));
				mail.SendMail("portal@shop.example", "office@shop.example", "Third", "to the second server");

				Assert.Equal(new[] { "First", "Second" }, _sink.Mails(2).Select(m => m.Subject));
				Assert.Equal("Third", Assert.Single(second.Mails()).Subject);
			}
		}

		[Fact]
		public void NoServerInTheSettings_IsAnError()
		{
			_config["|CommSettings"] = "<CommSettings><Settings Type=\"1\" ServerAddress=\"127.0.0.1\" /><Settings Type=\"0\" ServerAddress=\"\" /></CommSettings>";

			var ex = Assert.Throws<ApplicationException>(() => new MailController().SendMail("portal@shop.example", "office@shop.example", "Stock", "Low stock"));
			Assert.Equal("No SMTP Server defined in configuration.", ex.Message);
		}
	}
}
