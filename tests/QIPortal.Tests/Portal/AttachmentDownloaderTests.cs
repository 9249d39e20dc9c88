using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Security;
using FENDANIA.Publish;
using Moq;
using QIPortal.Tests.QIConnection;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Security;
using Xunit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// The attachment downloader, as the portal's start makes it (AutoCreate in QIPortal.config): the data of imported
	/// attachments (IsImported, FileSize &gt; 0) comes in parts from the QI system's DownloadAttachments (the ERP stand-in)
	/// and is stored in the row; a stored hash the QI system's file doesn't match takes the QI system's hash and state,
	/// and an attachment whose state is Invalid is not downloaded. It runs in an ASP.NET application domain of the test.
	/// </summary>
	[Collection("SqlServer")]
	public class AttachmentDownloaderTests : IClassFixture<QIAppServerFixture>
	{
		private readonly StandIn _db;
		private readonly QIAppServerFixture _qi;

		public AttachmentDownloaderTests(StandIn db, QIAppServerFixture qi)
		{
			_db = db;
			_qi = qi;
		}

		[Fact]
		public void ImportedAttachments_AreDownloadedAndStoredWithTheirState()
		{
			byte[] manual = Encoding.UTF8.GetBytes("user manual"), prices = Encoding.UTF8.GetBytes("price list 2026"), invalid = Encoding.UTF8.GetBytes("withdrawn");
			Directory.CreateDirectory(Path.Combine(_qi.ReceivedDir, "Attachments"));
			File.WriteAllBytes(Path.Combine(_qi.ReceivedDir, "Attachments", "7001_1_manual.txt"), manual);
			File.WriteAllBytes(Path.Combine(_qi.ReceivedDir, "Attachments", "7002_1_prices.txt"), prices);
			File.WriteAllBytes(Path.Combine(_qi.ReceivedDir, "Attachments", "7003_1_invalid.txt"), invalid);
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_PostAttachments]') IS NOT NULL DROP TABLE [dbo].[qi_PostAttachments]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_PostAttachments] ([InternalID] uniqueidentifier NULL, [IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, "
					+ "[Name] nvarchar(255) NULL, [FileName] nvarchar(255) NULL, [SearchCode] nvarchar(100) NULL, [Type] int NULL, [Data] varbinary(max) NULL, [DataEncoding] nvarchar(50) NULL, "
					+ "[MD5Hash] varchar(50) NULL, [FileSize] int NULL, [IsImported] bit NULL, [ISDataState] int NULL, [LastDataUpdate] datetime NULL, PRIMARY KEY ([IC], [U]))");
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_PostAttachmentRelations]') IS NOT NULL DROP TABLE [dbo].[qi_PostAttachmentRelations]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_PostAttachmentRelations] ([PostIC] bigint NOT NULL, [PostU] int NOT NULL, [AttachmentIC] bigint NOT NULL, [AttachmentU] int NOT NULL)");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_PostAttachmentRelations] ([PostIC], [PostU], [AttachmentIC], [AttachmentU]) VALUES (500, 1, 7001, 1), (500, 1, 7002, 1), (500, 1, 7003, 1)");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_PostAttachments] ([IC], [U], [Name], [FileName], [Type], [MD5Hash], [FileSize], [IsImported], [ISDataState]) VALUES "
					+ $"(7001, 1, 'Manual', 'manual.txt', {(int)QIAttachmentTypes.LinkToFile}, '{SecTools.GetMD5(manual)}', {manual.Length}, 1, NULL), "
					+ $"(7002, 1, 'Prices', 'prices.txt', {(int)QIAttachmentTypes.LinkToFile}, '00000000000000000000000000000000', 3, 1, NULL), "
					+ $"(7003, 1, 'Invalid', 'invalid.txt', {(int)QIAttachmentTypes.LinkToFile}, '{SecTools.GetMD5(invalid)}', {invalid.Length}, 1, {(int)QIAttachmentIntegrityState.Invalid})");
			}
			string root = Path.Combine(Path.GetTempPath(), "qidownload-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			File.WriteAllBytes(Path.Combine(root, "qidata.bin"), InstallerTests.NewDataKey());   // the site's data key (PasswordIS)
			var host = InstallerTests.Application<DownloadHost>(root);
			try
			{
				host.Start(_db.ConnectionString, _qi.Url);

				Dictionary<long, DataRow> rows;
				int waited = 0;
				do
				{
					Thread.Sleep(100);
					using (var sql = new SqlHelper(_db.ConnectionString))
						rows = sql.ExecSqlDataSet("SELECT [IC], [Data], [MD5Hash], [FileSize], [IsImported], [ISDataState] FROM [dbo].[qi_PostAttachments]")
							.Tables[0].Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt64(r["IC"]));
				}
				while (rows.Values.Any(r => r["IsImported"] is bool imported && imported) && ++waited < 300);

				Assert.Equal(manual, rows[7001]["Data"]);
				Assert.True(rows[7001]["ISDataState"] is DBNull);
				Assert.Equal(prices, rows[7002]["Data"]);
				Assert.Equal(SecTools.GetMD5(prices), (string)rows[7002]["MD5Hash"], StringComparer.OrdinalIgnoreCase);
				Assert.Equal(prices.Length, rows[7002]["FileSize"]);
				Assert.Equal((int)QIAttachmentIntegrityState.Validated, rows[7002]["ISDataState"]);
				Assert.True(rows[7003]["Data"] is DBNull);
				Assert.True(rows[7003]["IsImported"] is DBNull);
			}
			finally
			{
				host.Stop();
				Directory.Delete(root, true);
			}
		}

		/// <summary>Runs in the test's ASP.NET application domain: the services the downloader reads, then the downloader.</summary>
		public class DownloadHost : MarshalByRefObject
		{
			private AttachmentDownloader _downloader;

			public override object InitializeLifetimeService() => null;

			public void Start(string connectionString, string qiUrl)
			{
				var sc = ServiceContainer.ApplicationServiceContainer;
				sc.AddService(typeof(IAppEventsController), new AppEventsController());
				var factories = new EntityFactoriesManager();
				factories.AddFactory(typeof(IQIPublishPostAttachment), typeof(QIPublishPostAttachmentSQLFactory));
				sc.AddService(typeof(IEntityFactoriesManager), factories);
				var settings = new Dictionary<string, string> { ["UrlWSIS"] = qiUrl, ["FENDANIA.Proxy"] = "QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import",
					["LoginIS"] = "portal", ["PasswordIS"] = new AesQI().Encrypt("portal"), ["ExtAppID"] = "PORTAL-TEST", ["PortalVersion"] = "1.0" };
				var config = new Mock<IConfigManager>();
				config.Setup(c => c.GetValue((string)null, It.IsAny<string>())).Returns<string, string>((s, key) => settings.TryGetValue(key, out string v) ? v : null);
				sc.AddService(typeof(IConfigManager), config.Object);
				PortalController.Settings.ConnectionString = connectionString;
				_downloader = new AttachmentDownloader(new EntityDefinition("AttachmentDownloader", typeof(AttachmentDownloader), typeof(AttachmentDownloader), null, null));
			}

			public void Stop() => HttpRuntime.UnloadAppDomain();
		}
	}
}
