using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.WS.Commands;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using Xunit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// The AddField command of PortalService.Execute (ExtendedAttributesWSCommandExecutor, as QIPortal.config registers
	/// it): the field the QI system sends becomes an ext_ column of the entity's table, its import mapping is written to
	/// user_QIPortal.config, and the application restarts - so it runs in an ASP.NET application domain of the test.
	/// </summary>
	[Collection("SqlServer")]
	public class ExtendedAttributesCommandTests
	{
		private readonly StandIn _db;

		public ExtendedAttributesCommandTests(StandIn db)
		{
			_db = db;
		}

		[Fact]
		public void AddField_AddsTheColumnWritesItsImportAndRestartsTheApplication()
		{
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_Persons]') IS NOT NULL DROP TABLE [dbo].[qi_Persons]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_Persons] ([IC] bigint NOT NULL, [U] int NOT NULL, [FirstName] nvarchar(100) NULL, PRIMARY KEY ([IC], [U]))");
			}
			string root = Path.Combine(Path.GetTempPath(), "qiextattr-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "Modules", "QIPortal"));
			var host = InstallerTests.Application<CommandHost>(root);
			try
			{
				try
				{
					host.Execute(_db.ConnectionString, "<Execute Command=\"AddField\"><Field EntityName=\"Person\" TableName=\"qi_Persons\" "
						+ "FieldName=\"ShoeSize\" DataType=\"" + (int)PortalControlDataType.String + "\" CharSize=\"40\" /></Execute>");
				}
				catch (AppDomainUnloadedException) { }   // the restart may win the race with the answer

				using (var f = new QIPersonSQLFactory(_db.ConnectionString))
				{
					ExtendedColumnInfo column = f.GetExtendedColumnsInfo().Single();
					Assert.Equal("ShoeSize", column.Name);
					Assert.Equal(40, column.Length);
				}
				var config = new XmlDocument();
				config.Load(Path.Combine(root, "Modules", "QIPortal", "user_QIPortal.config"));
				var value = (XmlElement)config.SelectSingleNode("//Object[@Id='FENDANIA.Shop.DataImport']/Settings/Import[@Name='Persons']/Record/Value");
				Assert.Equal("ShoeSize", value.GetAttribute("ImportName"));
				Assert.Equal("ext_ShoeSize", value.GetAttribute("EntityName"));

				bool unloaded = false;
				for (int i = 0; i < 50 && !unloaded; i++)
				{
					try { host.Ping(); Thread.Sleep(100); }
					catch (AppDomainUnloadedException) { unloaded = true; }
				}
				Assert.True(unloaded, "the application was not restarted");
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		/// <summary>Runs in the test's ASP.NET application domain: the services the command reads, then the command.</summary>
		public class CommandHost : MarshalByRefObject
		{
			public override object InitializeLifetimeService() => null;

			public void Ping() { }

			public void Execute(string connectionString, string commandXml)
			{
				var sc = ServiceContainer.ApplicationServiceContainer;
				sc.AddService(typeof(IAppEventsController), new AppEventsController());
				sc.AddService(typeof(EntityDefinition[]), new[] { new EntityDefinition("Person", typeof(IQIPerson), typeof(QIPerson), typeof(QIPersonSQLFactory), null) });
				PortalController.Settings.ConnectionString = connectionString;
				HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
				var command = new XmlDocument();
				command.LoadXml(commandXml);
				new ExtendedAttributesWSCommandExecutor().Execute(command);
			}
		}
	}
}
