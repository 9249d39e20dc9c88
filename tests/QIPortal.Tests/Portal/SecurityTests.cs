using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using FENDANIA.Portal;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Portal
{
	/// <summary>
	/// Logins and access rights through the portal's security code, over the tables of the site's Portal_schema_logins.sql
	/// on the SQL Server stand-in, in a request of the session.
	/// </summary>
	[Collection("EntityServices")]
	public class SecurityTests : IDisposable
	{
		readonly string _cs;

		public SecurityTests()
		{
			_cs = PortalServices.Start().ConnectionString;
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string schema = File.ReadAllText(Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB", "Portal_schema_logins.sql"));
			using (var sql = new SqlHelper(_cs))
			{
				foreach (string table in new[] { "qi_Logins", "qi_AccessRights", "qi_ExternalLoginRelations" })
					sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{table}]') IS NOT NULL DROP TABLE [dbo].[{table}]");
				foreach (string statement in Regex.Split(schema.Replace("{DBOwner}", "dbo.").Replace("{DBCollate}", ""), @"^GO\s*$", RegexOptions.Multiline))
					if (statement.Trim().Length > 0) sql.ExecSqlNonQuery(statement);
			}
			var factories = ServiceContainer.ApplicationServiceContainer.GetService<IEntityFactoriesManager>();
			factories.AddFactory(typeof(IUser), typeof(QIUserSQLFactory));
			factories.AddFactory(typeof(IQIAccessRights), typeof(QIAccessRightsSQLFactory));
			factories.AddFactory(typeof(IQIExternalLoginRelations), typeof(QIExternalLoginRelationsSQLFactory));
			var mappers = ServiceContainer.ApplicationServiceContainer.GetService<IEntityPropertyMappingManager>();
			if (mappers == null) ServiceContainer.ApplicationServiceContainer.AddService(typeof(IEntityPropertyMappingManager), mappers = new EntityPropertyMappingManager());
			mappers.AddMapper(typeof(QIUser), new QIUserPropertyMapper());
			// a request of the session from 127.0.0.1
			HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", Path.GetTempPath(), "Default.aspx", "", new StringWriter()));
			System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Context"), HttpContext.Current);
			var ticket = new Moq.Mock<TELVINIA.Utils.Web.IInstanceTicket>();
			ticket.Setup(t => t.Items).Returns(new System.Collections.Hashtable());
			ticket.Setup(t => t.SyncRoot).Returns(new object());
			HttpContext.Current.Items["System.Ticket"] = ticket.Object;
			// the installation's data key (qidata.bin, which AesQI finds beside the site; here there is no site)
			var dataKey = typeof(FENDANIA.Portal.Security.AesQI).GetField("encKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			if (dataKey.GetValue(null) == null) dataKey.SetValue(null, InstallerTests.NewDataKey());
		}

		public void Dispose()
		{
			var factories = ServiceContainer.ApplicationServiceContainer.GetService<IEntityFactoriesManager>();
			foreach (Type type in new[] { typeof(IUser), typeof(IQIAccessRights), typeof(IQIExternalLoginRelations) }) factories.RemoveFactory(type);
			ServiceContainer.ApplicationServiceContainer.GetService<IEntityPropertyMappingManager>().RemoveMapper(typeof(QIUser));
			HttpContext.Current = null;
			System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Context"), null);
		}

		QIUser user(long ic, string login, string password, UsersActive active)
		{
			using (var f = new QIUserSQLFactory(_cs))
			{
				QIUser u = f.CreateNewEntity();
				u["IC"] = ic;
				u["U"] = 1;
				u["Login"] = login;
				u["LoginType"] = 0;
				u["Active"] = (int)active;
				u["ClearPassword"] = password;
				f.SaveEntity(u);
				return f.GetEntityByICU(ic, 1);
			}
		}

		void rights(long loginIC, string function, AccessTypes rights)
		{
			using (var sql = new SqlHelper(_cs))
				sql.ExecSqlNonQuery($"INSERT INTO [dbo].[qi_AccessRights] ([LoginIC], [LoginU], [FunctionName], [AccessRights]) VALUES ({loginIC}, 1, '{function}', {(int)rights})");
		}

		[Fact]
		public void Login_IsCheckedAgainstTheUsersRow()
		{
			QIUser eva = user(10, "eva", "Tajne-123", UsersActive.Active);
			Assert.False(string.IsNullOrEmpty(eva.Password));
			Assert.NotEqual("Tajne-123", eva.Password); // the stored hash

			// the login sets the forms authentication cookie, which takes an ASP.NET application: one rooted in a folder of
			// the test (bin is the tests' own folder), whose request logs in against the same database
			string root = Path.Combine(Path.GetTempPath(), "qilogin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			var host = InstallerTests.Application<LoginHost>(root);
			string error;
			bool authCookie;
			try { Assert.True(host.Login(_cs, "eva", "Tajne-123", out error, out authCookie), error); }
			finally { Directory.Delete(root, true); }
			Assert.True(authCookie);
			Assert.Null(error);
		}

		[Fact]
		public void Login_FailsForAWrongPasswordAnUnknownLoginAndAnInactiveOrUnconfirmedUser()
		{
			user(10, "eva", "Tajne-123", UsersActive.Active);
			user(11, "petr", "Heslo-456", UsersActive.NotActive);

			Assert.False(PortalController.Security.Login("eva", "tajne-123", false, out string wrongPassword));
			Assert.False(PortalController.Security.Login("nobody", "Tajne-123", false, out string unknown));
			Assert.False(PortalController.Security.Login("petr", "Heslo-456", false, out string inactive));
			Assert.Equal("Přihlášení se nezdařilo.", wrongPassword);
			Assert.Equal(wrongPassword, unknown);
			Assert.StartsWith("Váš účet není aktivní.", inactive);
		}

		[Fact]
		public void AccessRights_AreTheLoginsOwnOverThoseItsParentLoginsJoin()
		{
			QIUser eva = user(10, "eva", "Tajne-123", UsersActive.Active);
			user(20, "office", "x", UsersActive.Active);
			user(21, "sales", "x", UsersActive.Active);
			using (var sql = new SqlHelper(_cs))
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_ExternalLoginRelations] ([LoginIC], [LoginU], [ParentLoginIC], [ParentLoginU]) VALUES (10, 1, 20, 1), (10, 1, 21, 1)");
			rights(20, "Orders", AccessTypes.Full);
			rights(20, "Reports", AccessTypes.Read);
			rights(21, "Reports", AccessTypes.Create);
			rights(10, "Orders", AccessTypes.Read);

			var all = PortalController.Security.GetUserAccessRights(eva).ToDictionary(r => r.FunctionName, r => (AccessTypes)r.AccessRights);
			Assert.Equal(AccessTypes.Read, all["Orders"]);
			Assert.Equal(AccessTypes.Read | AccessTypes.Create, all["Reports"]);

			// the rights of the request's user, kept on its ticket: by function name in any case, none for other functions
			Assert.Equal((int)(AccessTypes.Read | AccessTypes.Create), PortalController.Security.GetAccessRights("reports", eva));
			Assert.Equal((int)AccessTypes.None, PortalController.Security.GetAccessRights("Invoices", eva));
		}
	}

	/// <summary>A login in a request of the ASP.NET application it is made in, with the portal's user services.</summary>
	public class LoginHost : MarshalByRefObject
	{
		public bool Login(string connectionString, string login, string password, out string error, out bool authCookie)
		{
			HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
			var sc = ServiceContainer.ApplicationServiceContainer;
			sc.AddService(typeof(TELVINIA.Utils.Events.IAppEventsController), new FENDANIA.Portal.Events.AppEventsController());
			var factories = new EntityFactoriesManager();
			factories.AddFactory(typeof(IUser), typeof(QIUserSQLFactory));
			sc.AddService(typeof(IEntityFactoriesManager), factories);
			var mappers = new EntityPropertyMappingManager();
			mappers.AddMapper(typeof(QIUser), new QIUserPropertyMapper());
			sc.AddService(typeof(IEntityPropertyMappingManager), mappers);
			PortalController.Settings.ConnectionString = connectionString;
			bool result = PortalController.Security.Login(login, password, false, out error);
			authCookie = !string.IsNullOrEmpty(HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName]?.Value);
			return result;
		}
	}
}
