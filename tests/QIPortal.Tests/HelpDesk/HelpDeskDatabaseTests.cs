using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using FENDANIA.HelpDesk;
using FENDANIA.HelpDesk.Data;
using FENDANIA.Portal;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// The help desk as the site joins it: the entities and services of QIPortal.config (registered as the portal's start
	/// registers them) on the tables of the site's Portal_schema_helpdesk.sql, installed on the SQL Server stand-in.
	/// </summary>
	[Collection("EntityServices")]
	public class HelpDeskDatabaseTests : HelpDeskTestBase
	{
		/// <summary>NewTicket's save of its ticket; true when the ticket is stored (its description then belongs to it).</summary>
		private static bool save(IQIHelpDeskTicket newTicket, IQIHelpDeskTicketDesc firstDescription)
		{
			new NewTicketDuplicateTests.NewTicketForm().Save(newTicket, firstDescription);
			firstDescription.TicketIC = newTicket.IC;
			firstDescription.TicketU = newTicket.U;
			return newTicket.IC != 0 && EntityHelper.GetEntitiesCount<IQIHelpDeskTicket>(PortalUtils.AddICUCondition("IC", "U", newTicket)) == 1;
		}

		private readonly List<EntityDefinition> _definitions;
		private readonly string _tempDir = PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk);

		public HelpDeskDatabaseTests()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			_definitions = config.SelectNodes("/Configuration/Entities/Entity").Cast<XmlElement>()
				.Select(e => new EntityDefinition(e, name => Type.GetType(name, false)))
				.Where(d => d.ClassType?.Assembly == typeof(HelpDeskController).Assembly).ToList();
			foreach (EntityDefinition def in _definitions.Where(d => d.FactoryType != null))
			{
				Factories.AddFactory(def.EntityType, def.FactoryType);
				Factories.AddFactory(def.ClassType, def.FactoryType);
			}

			string cs = new StandIn().ConnectionString;
			PortalController.Settings.ConnectionString = cs;
			string db = Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB");
			using (var sql = new SqlHelper(cs))
			{
				foreach (string ddl in statements(Path.Combine(db, "Portal_schema_helpdesk.sql")))
				{
					string table = Regex.Match(ddl, @"CREATE TABLE \[dbo\]\.\[(\w+)\]").Groups[1].Value;
					sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{table}]') IS NOT NULL DROP TABLE [dbo].[{table}]");
					sql.ExecSqlNonQuery(ddl);
				}
				// From Portal_schema.sql: the temporary keys of new tickets, descriptions and attachments (qi_CreateTempID) and
				// the attributes a ticket's save reads its full-text attributes from.
				foreach (string ddl in statements(Path.Combine(db, "Portal_schema.sql")).Where(s => s.Contains("[qi_NumberSeries] (") || s.Contains("[qi_CreateTempID]") || s.Contains("[qi_Attributes] (")))
					try { sql.ExecSqlNonQuery(ddl); }
					catch (System.Data.SqlClient.SqlException) { }   // installed by an earlier run
				sql.ExecSqlNonQuery("IF NOT EXISTS (SELECT * FROM [dbo].[qi_NumberSeries] WHERE [Name] = 'TempID') INSERT INTO [dbo].[qi_NumberSeries] ([Name], [Value]) VALUES ('TempID', 0)");
			}
			PortalController.User.ThreadCurrentUser = null;
			HelpDeskController.IsF4Attribute("subject", out string _);   // its start-up clean-up of the temp directory is done
			Directory.CreateDirectory(_tempDir);
		}

		private static IEnumerable<string> statements(string script)
		{
			return Regex.Split(File.ReadAllText(script), @"^GO\s*$", RegexOptions.Multiline)
				.Select(s => Regex.Replace(s, "^--.*$", "", RegexOptions.Multiline).Replace("{DBOwner}", "[dbo].").Replace("{DBCollate}", "").Trim())
				.Where(s => s.Contains("CREATE "));
		}

		/// <summary>A ticket and a description as NewTicket makes them: LastUpdate 1800-01-01, temporary keys for the description only.</summary>
		private static QIHelpDeskTicket ticket()
		{
			return new QIHelpDeskTicket { LoginIC = 10, LoginU = 1, Subject = "Printer jams", RegistrationDate = DateTime.Now, TicketStatus = 1, LastUpdate = new DateTime(1800, 1, 1) };
		}

		private static QIHelpDeskTicketDesc description(string text)
		{
			var desc = new QIHelpDeskTicketDesc { Description = text, IsFirst = true, Date = DateTime.Now, LastUpdate = new DateTime(1800, 1, 1) };
			PortalController.Entity.CreateTempICU(out long ic, out int u);
			desc.IC = ic;
			desc.U = u;
			return desc;
		}

		[Fact]
		public void TheSiteRegistersTheHelpDeskServices()
		{
			Type[] services = { typeof(IHelpDeskSecurity), typeof(IHelpDeskFilterController), typeof(IHelpDeskFileProvider), typeof(ITokenHandler<IQIHelpDeskTicket>) };
			var registered = _definitions.Where(d => d.RegisterAsService).ToList();
			Assert.Equal(services, registered.Select(d => d.EntityType).ToArray());
			Assert.All(registered, d => Assert.IsAssignableFrom(d.EntityType, d.GetNewInstance()));
		}

		[Fact]
		public void NewTicket_IsStoredWithItsFirstDescriptionAndItsUploadedAttachment()
		{
			QIHelpDeskTicket newTicket = ticket();
			QIHelpDeskTicketDesc first = description("It jams on every page.");
			string upload = Guid.NewGuid() + "_jam.txt";
			File.WriteAllText(Path.Combine(_tempDir, upload), "page 3");

			Assert.True(save(newTicket, first));
			HelpDeskController.Attachments.HandleUploadedAttachments(first, upload);
			EntityHelper.InsertEntity(first);

			IQIHelpDeskTicket stored = EntityHelper.GetEntity<IQIHelpDeskTicket>(PortalUtils.AddICUCondition("IC", "U", newTicket));
			Assert.Equal("Printer jams", stored.Subject);
			IQIHelpDeskTicketDesc storedDesc = Assert.Single(EntityHelper.GetEntities<IQIHelpDeskTicketDesc>(PortalUtils.AddICUCondition("TicketIC", "TicketU", stored)));
			Assert.Equal("It jams on every page.", storedDesc.Description);
			IQIHelpDeskAttachment attachment = Assert.Single(EntityHelper.GetEntities<IQIHelpDeskAttachment>(PortalUtils.AddICUCondition("TicketDescIC", "TicketDescU", storedDesc)));
			Assert.Equal("jam.txt", attachment.Name);
			Assert.Equal(6, attachment.FileSize);
			Assert.True(File.Exists(Path.Combine(_tempDir, HelpDeskController.Attachments.GetAttachmentFileName(null as IQIHelpDeskTicket, attachment))));
		}

		[Fact]
		public void TwoNewTickets_GetTheirOwnKeys_AndAreFoundAgainByTheSavesThatFollow()
		{
			var request = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", Path.GetTempPath(), "Default.aspx", "", new StringWriter()));
			try
			{
				QIHelpDeskTicket first = ticket(), second = ticket();
				new NewTicketDuplicateTests.NewTicketForm().SaveNew(first, description("It jams on every page."), request);
				HttpContext.Current = null;
				second.Subject = "Toner low";
				new NewTicketDuplicateTests.NewTicketForm().SaveNew(second, description("The toner is low."), request);

				Assert.NotEqual(0, first.IC);
				Assert.NotEqual(first.IC, second.IC);
				Assert.NotEqual(first.InternalID, second.InternalID);
				foreach (QIHelpDeskTicket saved in new[] { first, second })
				{
					// SaveData's last update (ProcessStatus 0, ready to send) found the row it inserted
					IQIHelpDeskTicket stored = EntityHelper.GetEntity<IQIHelpDeskTicket>("InternalID", saved.InternalID);
					Assert.Equal(saved.IC, stored.IC);
					Assert.Equal(0, stored.ProcessStatus);
					IQIHelpDeskTicketDesc desc = Assert.Single(EntityHelper.GetEntities<IQIHelpDeskTicketDesc>(PortalUtils.AddICUCondition("TicketIC", "TicketU", stored)));
					Assert.NotNull(desc.InternalID);
				}
			}
			finally { HttpContext.Current = null; }
		}

		[Fact]
		public void TheSameTicketSentAgain_IsNotStoredTwice()
		{
			QIHelpDeskTicket newTicket = ticket();
			QIHelpDeskTicketDesc first = description("It jams on every page.");
			Assert.True(save(newTicket, first));
			EntityHelper.InsertEntity(first);

			QIHelpDeskTicket again = ticket();
			Assert.False(save(again, description("It jams on every page.")));
			QIHelpDeskTicket other = ticket();
			Assert.True(save(other, description("It jams on the first page only.")));
		}

		[Fact]
		public void LookupPage_GivesThePageOfTheTicketTypesImportancesFromTheDatabase()
		{
			for (int i = 1; i <= 5; i++)
				EntityHelper.InsertEntity(new QIHelpDeskImportance { IC = i, U = 1, ImportanceName = "Level " + i, TicketType = i == 3 ? 1 : 2, Order = 10 - i });
			var list = new List<IQIHelpDeskImportance>();

			int count = new HelpDeskImportances().ReadData(new NameValueCollection { { "act", "rData" }, { "ticketType", "2" } }, list, 2, 2);

			Assert.Equal(4, count);
			Assert.Equal(new[] { "Level 2", "Level 1" }, list.ConvertAll(i => i.ImportanceName));
		}
	}
}
