using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using FENDANIA.Portal;
using FENDANIA.Portal.Installer;
using ICSharpCode.SharpZipLib.Zip;
using QIPortal.Tests.SqlServer;
using Xunit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// The web installer (009) against a database of its own on the SQL Server stand-in, in a request of an ASP.NET
	/// application rooted in a folder of the test (the installer maps its paths there; bin is the tests' own folder).
	/// </summary>
	[Collection("EntityServices")]
	public class InstallerTests : IDisposable
	{
		readonly string _standIn, _database, _root = Path.Combine(Path.GetTempPath(), "qiinstall-" + Guid.NewGuid().ToString("N"));
		readonly string _connectionString;

		public InstallerTests()
		{
			_standIn = QIPortal.Tests.Extensions.PortalServices.Start().ConnectionString;
			_database = "qiportal_inst_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			execute(_standIn, "CREATE DATABASE " + _database);
			_connectionString = new SqlConnectionStringBuilder(_standIn) { InitialCatalog = _database }.ConnectionString;
			Directory.CreateDirectory(_root);
			var context = new HttpContext(new SimpleWorkerRequest("/", _root, "WebInstaller.aspx", "", new StringWriter()));
			Thread.SetData(Thread.GetNamedDataSlot("Context"), context);
		}

		public void Dispose()
		{
			Thread.SetData(Thread.GetNamedDataSlot("Context"), null);
			try { execute(_standIn, "DROP DATABASE IF EXISTS " + _database); } catch (SqlException) { }
			try { Directory.Delete(_root, true); } catch (IOException) { }
		}

		static object execute(string connectionString, string sql)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				connection.Open();
				return new SqlCommand(sql, connection).ExecuteScalar();
			}
		}

		/// <summary>
		/// An object of an ASP.NET application rooted in <paramref name="root"/> (its bin: the tests' own folder), where the
		/// product's code maps its paths and reads the application's configuration.
		/// </summary>
		internal static T Application<T>(string root) where T : MarshalByRefObject
		{
			File.WriteAllText(Path.Combine(root, "web.config"), "<configuration />");
			System.Diagnostics.Process.Start("ln", $"-s \"{AppDomain.CurrentDomain.BaseDirectory}\" \"{Path.Combine(root, "bin")}\"").WaitForExit();
			return (T)ApplicationHost.CreateApplicationHost(typeof(T), "/", root);
		}

		/// <summary>An installation's data key (~/qidata.bin, read by AesQI), made as start.sh makes it.</summary>
		internal static byte[] NewDataKey()
		{
			using (var aes = new System.Security.Cryptography.RijndaelManaged { Key = new byte[32], IV = new byte[16] })
			{
				byte[] key = new byte[32];
				System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(key);
				return aes.CreateEncryptor().TransformFinalBlock(key, 0, 32);
			}
		}

		Hashtable variables() => new Hashtable { { "ZIPFile", "QIPortal.zip" }, { "ConnectionString", _connectionString }, { "DBOwner", "dbo" },
			{ "DBCollate", "" }, { "PortalVersion", "1.12.0" } };

		[Fact]
		public void InstallDB_RunsTheSiteScripts_WhoseFunctionsAndTextsThePortalReads()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string scripts = Path.Combine(_root, "Install", "QIPortal", "Install", "DB");
			Directory.CreateDirectory(scripts);
			foreach (string file in Directory.GetFiles(Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB"), "*.sql"))
				File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)));

			File.WriteAllBytes(Path.Combine(_root, "qidata.bin"), NewDataKey());
			var host = Application<InstallerHost>(_root);
			string result = host.InstallDB(variables());

			Assert.Equal(_database, new SqlConnectionStringBuilder(result).InitialCatalog);
			Assert.Equal("1.12.0", execute(_connectionString, "SELECT [Value] FROM [dbo].[qi_Configuration] WHERE [Name] = 'PortalVersion'"));
			using (var functions = new QIFunctionSQLFactory(_connectionString))
				Assert.Equal(("Function.MainPage", 2), functions.GetEntities("FunctionID", "MainPage").Select(f => (f.TextID, f.ProgramType)).Single());
			using (var texts = new QIUITextSQLFactory(_connectionString))
				Assert.Equal(("Main page", "1"), texts.GetEntities("PortalID", "Function.MainPage").Select(t => (t.Text, t.LangID)).Single());
		}

		[Fact]
		public void Package_IsUnzippedAndItsScriptRunsItsSqlScripts()
		{
			string package = Path.Combine(_root, "Pack.zip"), target = Path.Combine(_root, "Pack") + Path.DirectorySeparatorChar;
			using (var zip = new ZipOutputStream(File.Create(package)))
			{
				void add(string name, string text)
				{
					zip.PutNextEntry(new ZipEntry(name));
					byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
					zip.Write(bytes, 0, bytes.Length);
				}
				add("Pack.config", "<Installation><SetVar Name=\"ConnectionString\" Value=\"" + _connectionString + "\" /><SetVar Name=\"DBOwner\" Value=\"dbo\" />"
					+ "<SetVar Name=\"PortalVersion\" Value=\"1.12.1\" />"
					+ "<ExecMethod Class=\"FENDANIA.Portal.Installer.Install, FENDANIA.Portal.Installer\" Method=\"ExecuteAllSqlScripts\" Args=\"${$variables},${TargetDir}\" /></Installation>");
				add("1_table.sql", "CREATE TABLE {DBOwner}[qi_PackageInfo] ([Name] nvarchar(50) NOT NULL, [Version] nvarchar(20) NULL)\n");
				add("2_row.sql", "INSERT INTO {DBOwner}[qi_PackageInfo] ([Name], [Version]) VALUES ('Pack', '{PortalVersion}')\n");
			}

			Directory.CreateDirectory(target);
			new Install().DoInstall(package, target);

			Assert.True(File.Exists(Path.Combine(target, "2_row.sql")));
			Assert.Equal("1.12.1", execute(_connectionString, "SELECT [Version] FROM [dbo].[qi_PackageInfo] WHERE [Name] = 'Pack'"));
		}
	}

	/// <summary>Runs the installer in a request of the application it is made in (ApplicationHost).</summary>
	public class InstallerHost : MarshalByRefObject
	{
		public string InstallDB(Hashtable variables)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("WebInstaller.aspx", "", new StringWriter()));
			return new Install().InstallDB(variables);
		}
	}
}
