using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using QIPortal.Tests.SqlServer;
using Xunit;

namespace QIPortal.Tests.Site
{
	/// <summary>
	/// The site started as start.sh starts it (assemblies to bin, stand-ins, database through the product's installer,
	/// web host), from a copy of site/ whose connection strings start.sh points at a database of its own on the SQL Server
	/// stand-in.
	/// </summary>
	public sealed class RunningSite : IDisposable
	{
		readonly string _root, _run, _database, _standIn;
		public string Url { get; }
		public string ConnectionString { get; }

		public RunningSite()
		{
			var standIn = new StandIn();
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (repo != null && !File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string database = _database = "qiportal_site_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_standIn = standIn.ConnectionString;
			var csb = new SqlConnectionStringBuilder(standIn.ConnectionString);
			string port = csb.DataSource.Substring(csb.DataSource.IndexOf(',') + 1);
			csb.InitialCatalog = database;
			ConnectionString = csb.ConnectionString;

			_root = Path.Combine(Path.GetTempPath(), "qisite-" + Guid.NewGuid().ToString("N"));
			_run = Path.Combine(_root, ".run");
			string site = Path.Combine(_root, "site");
			Copy(Path.Combine(repo, "site"), site);
			int webPort = FreePort();
			Url = "http://127.0.0.1:" + webPort + "/";

			var psi = new ProcessStartInfo("bash", Path.Combine(repo, "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			psi.EnvironmentVariables["QIPORTAL_SITE"] = site;
			psi.EnvironmentVariables["QIPORTAL_RUN"] = _run;
			psi.EnvironmentVariables["QIPORTAL_WEB_PORT"] = webPort.ToString();
			psi.EnvironmentVariables["QIPORTAL_NO_BUILD"] = "1";
			psi.EnvironmentVariables["QIPORTAL_NO_APPSERVER"] = "1";
			psi.EnvironmentVariables["QIPORTAL_SQL_PORT"] = port;
			psi.EnvironmentVariables["QIPORTAL_SQL_DATABASE"] = database;
			using (var start = Process.Start(psi))
			{
				string output = start.StandardOutput.ReadToEnd() + start.StandardError.ReadToEnd();
				start.WaitForExit();
				if (start.ExitCode != 0)
				{
					Dispose();
					throw new Exception("start.sh failed:\n" + output);
				}
			}
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				if (Path.GetFileName(dir) != "bin") Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public HttpWebResponse Get(string path) => Send(WebRequest.CreateHttp(Url + path));

		public string Soap(string path, string ns, string operation, string parameters)
		{
			var request = WebRequest.CreateHttp(Url + path);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"" + ns.TrimEnd('/') + "/" + operation + "\"";
			byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ $"<{operation} xmlns=\"{ns}\">{parameters}</{operation}></soap:Body></soap:Envelope>");
			using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
			using (var response = Send(request)) return Text(response);
		}

		static HttpWebResponse Send(HttpWebRequest request)
		{
			request.Timeout = 120000;
			try { return (HttpWebResponse)request.GetResponse(); }
			catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
		}

		public static string Text(HttpWebResponse response)
		{
			using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
		}

		public object Scalar(string sql)
		{
			using (var connection = new SqlConnection(ConnectionString))
			{
				connection.Open();
				return new SqlCommand(sql, connection).ExecuteScalar();
			}
		}

		public void Dispose()
		{
			string pid = Path.Combine(_run, "site.pid");
			if (File.Exists(pid))
				try { Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())).Kill(); } catch (Exception) { }
			try { Directory.Delete(_root, true); } catch (Exception) { }
			try
			{
				using (var connection = new SqlConnection(_standIn))
				{
					connection.Open();
					new SqlCommand("DROP DATABASE IF EXISTS " + _database, connection).ExecuteNonQuery();
				}
			}
			catch (Exception) { }
		}
	}

	[Collection("SqlServer")]
	public partial class SiteTests : IClassFixture<RunningSite>
	{
		readonly RunningSite _site;
		public SiteTests(RunningSite site) { _site = site; }

		[Fact]
		public void PageAnswersWithTheNoLicenceResponseOfAPortalStartedFromTheInstalledDatabase()
		{
			using (var response = _site.Get(""))
			{
				Assert.NotNull(response.Headers["X-QIShop-Time-Init"]);
				// The no-licence page only: the transfer to it ends the page that asked for it.
				Assert.EndsWith("<body>You don't have correct license for the Portal.Core.</body></html>", RunningSite.Text(response).Trim());
			}
			// The portal stores its generated security key pair in qi_Configuration when it finds none there.
			Assert.Equal(1, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM qi_Configuration WHERE [Name] = 'PortalSecK'")));
		}

		[Fact]
		public void PortalServiceAnswersExecuteWithTheSyncQueue()
		{
			// a request queued as SyncRequest queues it, and one of another service the filter leaves out
			_site.Scalar("INSERT INTO qi_SyncQueue ([Date], [WSName], [Method], [Priority], [Request]) VALUES (GETDATE(), 'Orders', 3, 10, '<SyncRequest />'), (GETDATE(), 'Stock', 1, 10, '<SyncRequest />')");
			string xmlIn = WebUtility.HtmlEncode("<Execute Command=\"GetSyncQueue\" ExtAppID=\"QIPORTAL\"><SyncQueueParams WSNames=\"Orders\" /></Execute>");
			string answer = _site.Soap("PortalService.asmx", "urn:com-dralerel-portal", "Execute", $"<Password></Password><XmlIn>{xmlIn}</XmlIn><XmlOut />");
			Assert.Contains("Command=\"GetSyncQueue\"", answer);
			Assert.Contains("ExtAppID=\"QIPORTAL\"", answer);
			Assert.Contains("WSName=\"Orders\" Method=\"3\"", answer);
			Assert.DoesNotContain("Stock", answer);
		}

		[Fact]
		public void PortalServiceSyncRequestWithoutTheSyncLicenceQueuesNoRow()
		{
			string xmlIn = WebUtility.HtmlEncode("<SyncRequest ExtAppID=\"QIPORTAL\" WSName=\"Goods\"><Params Method=\"1\" Priority=\"5\" /></SyncRequest>");
			string answer = _site.Soap("PortalService.asmx", "urn:com-dralerel-portal", "SyncRequest", $"<Password></Password><XmlIn>{xmlIn}</XmlIn><XmlOut />");
			Assert.Contains("Incorrect license for QIPortal data synchronization.", answer);
			Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM qi_SyncQueue WHERE [WSName] = 'Goods'")));
		}

		[Fact]
		public void FormTestAnswersFormDataWithTheDataSetFile()
		{
			string answer = _site.Soap("FormTest.asmx", "http://tempuri.org/", "FormData_ex", "<login>a</login><pwd>b</pwd><data>c</data>");
			Assert.Contains("FormData_exResult", answer);
			Assert.Contains("NewDataSet", answer);
		}
	}
}
