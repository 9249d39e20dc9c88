using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Shop;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The shop as the site's configuration joins it: the shop entity rows of QIPortal.config resolve as the portal's
	/// start reads them, and their factories write and read the tables Portal_schema_shop.sql creates on the SQL Server
	/// stand-in, with the representative price the goods factory's price sort reads.
	/// </summary>
	[Collection("SqlServer")]
	public class ShopConfigurationTests
	{
		private readonly StandIn _db;

		public ShopConfigurationTests(StandIn db)
		{
			_db = db;
		}

		[Fact]
		public void TheShopEntitiesOfTheSiteConfigurationWorkOnTheShopSchema()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			string script = ShopSchema(repo);
			var tables = Regex.Matches(script, @"CREATE TABLE \[dbo\]\.\[(\w+)\]").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

			var definitions = config.SelectNodes("/Configuration/Entities/Entity").Cast<XmlElement>()
				.Select(e => new EntityDefinition(e, name => Type.GetType(name, false)))
				.Where(d => d.ClassType != null && d.ClassType.Assembly == typeof(QIGoodsGroup).Assembly && d.FactoryType != null).ToList();
			Assert.Equal(19, definitions.Count);
			// the shipment and related payment factories listen to the application's events (a finished sync)
			if (TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer.GetService<TELVINIA.Utils.Events.IAppEventsController>() == null)
				TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer.AddService(typeof(TELVINIA.Utils.Events.IAppEventsController), new FENDANIA.Portal.Events.AppEventsController());
			foreach (EntityDefinition def in definitions)
			{
				var factory = (IEntityFactory)Activator.CreateInstance(def.FactoryType);
				Assert.Equal(def.ClassType, factory.EntityType);
				Assert.True(def.EntityType.IsAssignableFrom(def.ClassType), def.ToString());
				Assert.Contains(factory.TableName, tables);
			}
			// FinishOrder asks the service for IOrder to make the order from the basket.
			Assert.Equal(new[] { typeof(IOrder) }, definitions.Where(d => d.RegisterAsService).Select(d => d.EntityType));
			// The services the shop asks the portal for, each made by a class of the shop that gives it.
			var services = config.SelectNodes("/Configuration/Entities/Entity[@RegisterAsService='1']").Cast<XmlElement>()
				.Select(e => new EntityDefinition(e, name => Type.GetType(name, false))).Where(d => d.ClassType?.Assembly == typeof(QIGoodsGroup).Assembly).ToList();
			Assert.Subset(new System.Collections.Generic.HashSet<Type>(services.Select(d => d.EntityType)), new System.Collections.Generic.HashSet<Type> { typeof(IGoodsGroupsController),
				typeof(IGoodsPriceProvider), typeof(IExchangeRatesController), typeof(IQIGoodsSetController), typeof(IGoodsDistingAttrsController), typeof(IGoodsFilterController), typeof(IOrder) });
			Assert.All(services, d => Assert.True(d.EntityType.IsAssignableFrom(d.ClassType), d.ToString()));

			InstallShopSchema(_db.ConnectionString);
			using (var sql = new SqlHelper(_db.ConnectionString))
			{
				// A representative (GoodsType 2) is priced by its cheapest variant: promotion price first, a basic price of 0 is none.
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Goods] ([IC], [U], [GoodsType], [BasicPriceExclVAT], [PromotionPriceExclVAT], [RepresentativeIC], [RepresentativeU]) VALUES "
					+ "(1, 1, 2, 0, NULL, NULL, NULL), (2, 1, 0, 120, 90, 1, 1), (3, 1, 0, 100, NULL, 1, 1), (4, 1, 0, 0, NULL, 1, 1), (5, 1, 0, 10, NULL, 9, 1)");
				Assert.Equal(90m, Convert.ToDecimal(sql.ExecSqlScalar("SELECT [dbo].[qi_RepresentativePriceFn](1, 1)")));
			}

			using (var groups = new QIGoodsGroupSQLFactory(_db.ConnectionString))
			{
				QIGoodsGroup group = groups.CreateNewEntity();
				group.IC = 10;
				group.U = 1;
				group.GroupName = "Chairs";
				group.Order = 2;
				groups.SaveEntity(group);
				Assert.Equal("Chairs", groups.GetEntityByICU(10, 1).GroupName);
			}
			using (var prices = new QIGoodsOrganizationPriceSQLFactory(_db.ConnectionString))
			{
				QIGoodsOrganizationPrice price = prices.CreateNewEntity();
				price.CreateNewId();
				price["GoodsIC"] = 2L;
				price["GoodsU"] = 1;
				price["OrganizationIC"] = 7L;
				price["OrganizationU"] = 1;
				price["PriceType"] = 1;
				price["PriceExclVAT"] = 80m;
				prices.SaveEntity(price);
				IGoodsOrganizationPrice read = prices.GetEntities("OrganizationIC", 7L).Single();
				Assert.Equal(80m, read.PriceExclVAT);
			}
		}

		static string ShopSchema(string repo)
		{
			return File.ReadAllText(Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB", "Portal_schema_shop.sql"))
				.Replace("{DBOwner}", "[dbo].").Replace("{DBCollate}", "");
		}

		/// <summary>
		/// Portal_schema_shop.sql on the stand-in, its tables dropped first: one batch with its GO lines, as
		/// Install.InstallDB sends each schema file.
		/// </summary>
		internal static void InstallShopSchema(string connectionString)
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string script = ShopSchema(repo);
			using (var sql = new SqlHelper(connectionString))
			{
				sql.ExecSqlNonQuery("DROP FUNCTION IF EXISTS [dbo].[qi_RepresentativePriceFn]");
				foreach (Match table in Regex.Matches(script, @"CREATE TABLE \[dbo\]\.\[(\w+)\]"))
					sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{table.Groups[1].Value}]') IS NOT NULL DROP TABLE [dbo].[{table.Groups[1].Value}]");
				sql.ExecSqlNonQuery(script);
			}
		}
	}
}
