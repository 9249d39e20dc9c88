using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using Xunit;

namespace QIPortal.Tests.QIConnection
{
	/// <summary>Runs stubs/QIAppServer (the ERP stand-in) on a free port with its own received/ folder.</summary>
	public sealed class QIAppServerFixture : IDisposable
	{
		private readonly Process _process;
		public string Url { get; }
		public string ReceivedDir { get; }

		public QIAppServerFixture()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "QIAppServer", "qiappserver.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			ReceivedDir = Path.Combine(Path.GetTempPath(), "qiappserver-" + Guid.NewGuid().ToString("N"));
			var psi = new ProcessStartInfo("python3", "qiappserver.py")
			{
				WorkingDirectory = Path.Combine(dir, "stubs", "QIAppServer"),
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			psi.EnvironmentVariables["QI_APPSERVER_PORT"] = "0";
			psi.EnvironmentVariables["QI_APPSERVER_RECEIVED"] = ReceivedDir;
			_process = Process.Start(psi);
			// First line: "QIAppServer stand-in on http://127.0.0.1:<port>/ (...)"
			string line = _process.StandardOutput.ReadLine();
			Url = line.Split(' ')[3] + "?act=soap";
		}

		public void Dispose()
		{
			_process.Kill();
			_process.WaitForExit();
			Directory.Delete(ReceivedDir, true);
		}
	}

	public class AppServerServiceTests : IClassFixture<QIAppServerFixture>
	{
		// The type callers fall back to when config names no proxy (014 PortalWebForms, 012 PortalService).
		private const string DefaultProxy = "QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import";
		private readonly QIAppServerFixture _server;

		public AppServerServiceTests(QIAppServerFixture server)
		{
			_server = server;
		}

		// Built the way the callers build it: type from its name, Url and Timeout by reflection.
		private object createProxy(string url)
		{
			Type t = Type.GetType(DefaultProxy, true);
			object proxy = Activator.CreateInstance(t);
			t.GetProperty("Url").SetValue(proxy, url, null);
			t.GetProperty("Timeout").SetValue(proxy, 300000, null);
			return proxy;
		}

		private static object call(object proxy, string method, object[] args)
		{
			try
			{
				return proxy.GetType().GetMethod(method).Invoke(proxy, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		[Fact]
		public void LoginCallLogout_TicketServesCatalogueUntilLogout()
		{
			object proxy = createProxy(_server.Url);
			string ticket = call(proxy, "Login", new object[] { "portal", "portal" }) as string;
			Assert.False(string.IsNullOrEmpty(ticket));

			// Goods changed since 15 Jan: only the second of the two goods in the stand-in's data.
			var args = new object[] { ticket, "APP1", "1.0", "<Goods LastUpdate=\"2026-01-15\"/>", "" };
			call(proxy, "Goods", args);
			var doc = new XmlDocument();
			doc.LoadXml((string)args[4]);
			XmlNodeList goods = doc.DocumentElement.SelectNodes("Goods");
			Assert.Equal(1, goods.Count);
			Assert.Equal("2001", ((XmlElement)goods[0]).GetAttribute("IC"));

			call(proxy, "Logout", new object[] { ticket });
			var ex = Assert.Throws<SoapException>(() => call(proxy, "Goods", new object[] { ticket, "APP1", "1.0", "<Goods/>", "" }));
			Assert.Contains("Ticket is invalid", ex.Message);
		}

		[Fact]
		public void ExCall_SendsXmlAndReadsRefParameter_WrongPasswordIsSoapFault()
		{
			object proxy = createProxy(_server.Url);
			var args = new object[] { "portal", "portal", "APP1", "1.0",
				"<NewOrder ExtAppID=\"APP1\"><Order InternalID=\"7\"><OrderItem GoodsIC=\"2000\" GoodsU=\"1\" Quantity=\"2\"/></Order></NewOrder>", "" };
			call(proxy, "CreateOrder_ex", args);
			var doc = new XmlDocument();
			doc.LoadXml((string)args[5]);
			XmlElement order = doc.DocumentElement["Order"];
			Assert.Equal("7", order.GetAttribute("InternalID"));
			Assert.NotEqual("", order.GetAttribute("IC"));
			Assert.True(Directory.GetFiles(Path.Combine(_server.ReceivedDir, "CreateOrder")).Length > 0);

			args[1] = "wrong";
			var ex = Assert.Throws<SoapException>(() => call(proxy, "CreateOrder_ex", args));
			Assert.Contains("Invalid user name or password", ex.Message);
		}

		[Fact]
		public void AttachmentUpload_BytesArriveWholeAndComeBackNumbered()
		{
			object proxy = createProxy(_server.Url);
			byte[] data = System.Text.Encoding.UTF8.GetBytes("attachment body");
			string md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "");
			var args = new object[] { "portal", "portal", "APP1", "1.0",
				"<NewAttachment><HelpDeskAttachment InternalID=\"5\" Name=\"a\" FileName=\"a.txt\" BytesSent=\"0\" MD5HashPart=\"" + md5
				+ "\" MD5HashFull=\"" + md5 + "\" IsLastPart=\"1\"/></NewAttachment>", "", data };
			call(proxy, "CreateAttachment_ex", args);
			var doc = new XmlDocument();
			doc.LoadXml((string)args[5]);
			XmlElement att = doc.DocumentElement["HelpDeskAttachment"];
			Assert.Equal("0", att.GetAttribute("ResponseStatus"));
			Assert.NotEqual("", att.GetAttribute("IC"));
		}

		// The web forms' client (QISession of the QI stand-in) against the ERP stand-in: the main menu named by
		// MCLGetConfiguration comes through MCLGetFunction; a refused ticket is a session error (015 logs in again).
		[Fact]
		public void QISession_LogsInAndGetsMainMenu_StaleTicketIsSessionError()
		{
			var session = new global::QI.QISession();
			session.SetUrl(_server.Url);
			Assert.Contains("incorrect password", session.LoginAsync("portal", "wrong", "APP1", false).Result.Exception.Message);

			Assert.True(session.LoginAsync("portal", "portal", "APP1", false).Result.IsOK());
			string menu = session.Configuration.SessionConfiguration.MainMenuID;
			var result = session.GetFormAsync(menu, null, true, true, null).Result;
			Assert.True(result.IsOK(), result.Exception?.ToString());
			var ds = result.Form.DataModule.Datasets.Single();
			Assert.Equal(new[] { "PFPFID", "Caption" }, ds.Fields.Select(f => f.Name));
			Assert.Contains(ds.Records, r => r.FieldValues.Any(v => v.Name == "Caption" && v.Value == "Partners"));

			session.Configuration.SessionTicket = "stale";
			Assert.Equal(global::QI.QISession.ResultStatusEnum.Error_SessionError, session.GetFormAsync(menu, null, false, true, null).Result.Status);
		}

		[Fact]
		public void ServerUnreachable_IsWebException()
		{
			var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			listener.Stop();
			object proxy = createProxy("http://" + listener.LocalEndpoint + "/?act=soap");
			Assert.Throws<WebException>(() => call(proxy, "Login", new object[] { "portal", "portal" }));
		}
	}
}
