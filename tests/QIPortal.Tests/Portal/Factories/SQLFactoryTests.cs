using System.Linq;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Portal.Factories
{
	[Collection("SqlServer")]
	public class SQLFactoryTests
	{
		private readonly StandIn _db;

		public SQLFactoryTests(StandIn db)
		{
			_db = db;
			// qi_Countries as QICountriesSQLFactory maps it: the common QI columns and the country's own.
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_Countries]') IS NOT NULL DROP TABLE [dbo].[qi_Countries]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_Countries] ([IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, "
					+ "[CodeA2] nvarchar(2) NOT NULL, [CodeA3] nvarchar(3) NULL, [ISOName] nvarchar(100) NULL, [ShortName] nvarchar(100) NULL, "
					+ "[FullName] nvarchar(200) NULL, [UserName] nvarchar(100) NULL, [Default] tinyint NULL, PRIMARY KEY ([IC], [U]))");
			}
		}

		private QICountriesSQLFactory factory()
		{
			return new QICountriesSQLFactory(_db.ConnectionString);
		}

		private static QICountry country(QICountriesSQLFactory f, long ic, string codeA2, string name)
		{
			QICountry c = f.CreateNewEntity();
			c.IC = ic;
			c.U = 1;
			c.CodeA2 = codeA2;
			c.ShortName = name;
			return c;
		}

		[Fact]
		public void Country_SavedLoadedPagedCountedAndDeleted()
		{
			using (var f = factory())
			{
				foreach (var c in new[] { country(f, 1, "CZ", "Czechia"), country(f, 2, "SK", "Slovakia"), country(f, 3, "AT", "Austria") })
					f.SaveEntity(c);

				QICountry cz = f.GetEntityByICU(1, 1);
				Assert.Equal("Czechia", cz.ShortName);
				Assert.Equal(EntityState.Loaded, cz.State);
				cz.FullName = "Czech Republic";
				f.SaveEntity(cz);
				Assert.Equal(3, f.GetEntitiesCount((Condition)null));
				Assert.Equal("Czech Republic", f.GetEntities("CodeA2", "CZ").Single().FullName);
				Assert.Equal("Czechia", f.GetEntityByICU(1, 1).ShortName);

				Assert.Equal(new[] { "AT", "CZ" }, f.GetEntitiesOnPage((Condition)null, "CodeA2", 1, 2).Select(c => c.CodeA2));
				Assert.Equal(new[] { "SK" }, f.GetEntitiesOnPage((Condition)null, "CodeA2", 2, 2).Select(c => c.CodeA2));
				Assert.Equal(new[] { "AT" }, f.GetEntitiesOnPage((Condition)null, "ShortName DESC", 2, 2).Select(c => c.CodeA2));
				Assert.Null(f.GetEntitiesOnPage((Condition)null, "CodeA2", 3, 2));
				Assert.Equal(1, f.GetEntitiesCount(new SqlEntityCondition("ShortName", "S%", ComparsionOperator.Like)));
				Assert.True(f.EntityExists("CodeA2", "AT"));
				var args = new SelectQueryArgs { Where = new SqlEntityCondition("CodeA2", "AT", ComparsionOperator.Unequal), Top = 1 };
				Assert.Equal("SK", f.GetEntities(args.AddOrderBy("CodeA2 DESC")).Single().CodeA2);

				f.RemoveEntity(cz);
				Assert.Null(f.GetEntityByICU(1, 1));
				f.RemoveEntities(new SqlEntityCondition("CodeA2", "SK", ComparsionOperator.Equals));
				Assert.Equal(new[] { "AT" }, f.GetAllEntities().Select(c => c.CodeA2));
			}
		}
	
		[Fact]
		public void IcuListsAndNextPrevPaging_KeepToTheListAndTheOrder()
		{
			using (var f = factory())
			{
				foreach (var c in new[] { country(f, 1, "CZ", "Czechia"), country(f, 2, "SK", "Slovakia"), country(f, 3, "AT", "Austria"), country(f, 4, "DE", "Germany") })
					f.SaveEntity(c);
				var list = new[] { new QIObjectID(1, 1), new QIObjectID(3, 1), new QIObjectID(4, 1), new QIObjectID(9, 1) };

				Assert.Equal(new[] { "DE", "AT" }, f.GetEntitiesByICUList(list, new SqlEntityCondition("IC", 1, ComparsionOperator.GreaterThan), "ShortName DESC", 10).Select(c => c.CodeA2));
				Assert.Equal(3, f.GetEntitiesCount(list, null));
				Assert.Equal(new[] { "DE" }, f.GetEntitiesOnPage(list, null, "CodeA2", 2, 2).Select(c => c.CodeA2));

				QICountry cz = f.GetEntityByICU(1, 1);
				Assert.Equal(new[] { "DE", "SK" }, f.GetNextEntities(cz, (Condition)null, "CodeA2", 10, false).Select(c => c.CodeA2));
				Assert.Equal(new[] { "AT", "CZ" }, f.GetPrevEntities(cz, (Condition)null, "CodeA2", 10, true).Select(c => c.CodeA2));
				Assert.Equal(1, f.GetPrevEntitiesCount(cz, list, null, "CodeA2", false));
			}
		}

		[Fact]
		public void Save_UpdatesTheStoredRowOrInsertsAndLeavesNullsOfRequiredColumnsOut()
		{
			using (var f = factory())
			{
				f.SaveEntity(country(f, 1, "CZ", "Czechia"));
				// Not new: the stored row is updated; a null CodeA2 (NOT NULL column) keeps the stored code.
				var changed = new QICountry { IC = 1, U = 1, ShortName = "Cesko" };
				changed["CodeA2"] = null;
				f.SaveEntity(changed);
				// Not new and not stored: inserted.
				var added = new QICountry { IC = 5, U = 1, CodeA2 = "PL" };
				f.SaveEntity(added);

				QICountry cz = f.GetEntityByICU(1, 1);
				Assert.Equal("CZ", cz.CodeA2);
				Assert.Equal("Cesko", cz.ShortName);
				Assert.Equal("PL", f.GetEntityByICU(5, 1).CodeA2);
				Assert.Throws<System.Data.SqlClient.SqlException>(() => f.SaveEntity(country(f, 5, "PL", "duplicate")));
				// Loaded and unchanged but no longer stored: inserted again.
				f.RemoveAllEntities();
				f.SaveEntity(cz);
				Assert.Equal("Cesko", f.GetEntityByICU(1, 1).ShortName);
			}
		}

		[Fact]
		public void ExtendedColumnsAndIndexes_AreAddedListedAndRemoved()
		{
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_Persons]') IS NOT NULL DROP TABLE [dbo].[qi_Persons]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_Persons] ([IC] bigint NOT NULL, [U] int NOT NULL, [FirstName] nvarchar(100) NULL, PRIMARY KEY ([IC], [U]))");
			}
			using (var f = new QIPersonSQLFactory(_db.ConnectionString))
			{
				f.CreateExtendedColumn(new ExtendedColumnInfo("Color", "nvarchar", 50, 0, 0, null, null, null));
				f.CreateExtendedColumn(new ExtendedColumnInfo("Color", "nvarchar", 50, 0, 0, null, null, null));

				Assert.True(f.HasColumn("ext_Color"));
				ExtendedColumnInfo column = f.GetExtendedColumnsInfo().Single();
				Assert.Equal("Color", column.Name);
				Assert.Equal(50, column.Length);

				f.CreateIndex(new[] { "ext_Color" }, false, 90, false);
				Assert.True(f.IndexExists(new[] { "ext_Color" }));
				f.RemoveIndex(new[] { "ext_Color" });
				Assert.False(f.IndexExists(new[] { "ext_Color" }));

				f.RemoveExtendedColumn("Color");
				Assert.False(f.HasColumn("ext_Color"));
				Assert.Empty(f.GetExtendedColumnsInfo());
			}
		}

		[Fact]
		public void Functions_LoadWithTheirModuleAndForm()
		{
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_Functions]') IS NOT NULL DROP TABLE [dbo].[qi_Functions]");
				sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_Functions] ([IC] bigint NOT NULL, [U] int NOT NULL, [FunctionModuleID] int NULL, [FunctionID] nvarchar(100) NOT NULL, "
					+ "[Name] nvarchar(255) NULL, [ShortName] nvarchar(100) NULL, [Description] nvarchar(max) NULL, [ShortDescription] nvarchar(1000) NULL, "
					+ "[ProgramType] int NOT NULL DEFAULT 0, [SystemFunction] bit NOT NULL DEFAULT 0, [FunctionType] int NOT NULL DEFAULT 0, [TextID] nvarchar(255) NULL, "
					+ "[Keywords] nvarchar(1000) NULL, [ISLoginRequired] bit NOT NULL DEFAULT 0, [FormIC] bigint NULL, [FormU] int NULL, PRIMARY KEY ([IC], [U]))");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Functions] ([IC], [U], [FunctionModuleID], [FunctionID], [ProgramType], [FunctionType], [FormIC], [FormU]) "
					+ "VALUES (1, 1, NULL, 'About', 2, 3, NULL, NULL), (2, 1, 0, 'Order', 0, 0, 7, 1)");
			}
			using (var f = new QIFunctionSQLFactory(_db.ConnectionString))
			{
				// as SearchBase counts the text pages
				QIFunction about = f.GetAllEntities().Single(fn => fn.FunctionType == FunctionType.Module && fn.ProgramType == ProgramType.Text);
				Assert.Equal(FunctionModule.Unknown, about.FunctionModule);
				Assert.False(about.IsICFunction);
				QIFunction order = f.GetEntities("FunctionID", "Order").Single();
				Assert.Equal(FunctionModule.QIShop, order.FunctionModule);
				Assert.True(order.IsICFunction);
			}
		}
}
}
