using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Handlers;
using Moq;
using QIPortal.Tests.Shop;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// Rating.aspx as the site registers it (007's RatingHandler): a logged-in user's goods rating is stored in
	/// qi_GoodsRatings and kept in the goods' average and count, over the site's QIPortal.config entities and
	/// Portal_schema_shop.sql on the SQL Server stand-in, in a request of an ASP.NET application of the test.
	/// </summary>
	[Collection("EntityServices")]
	public class RatingTests : IDisposable
	{
		readonly string _cs, _root = Path.Combine(Path.GetTempPath(), "qirating-" + Guid.NewGuid().ToString("N"));
		readonly RatingHost _host;

		public RatingTests()
		{
			_cs = new StandIn().ConnectionString;
			ShopConfigurationTests.InstallShopSchema(_cs);
			using (var sql = new SqlHelper(_cs))
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Goods] ([IC], [U], [Name], [GoodsType], [AverageRating], [RatingsCount]) VALUES (7, 1, 'Chair', 0, 4, 1); "
					+ "INSERT INTO [dbo].[qi_GoodsRatings] ([LoginIC], [LoginU], [GoodsIC], [GoodsU], [RatingValue], [RatingDate]) VALUES (20, 1, 7, 1, 4, GETDATE())");
			Directory.CreateDirectory(_root);
			_host = QIPortal.Tests.Portal.InstallerTests.Application<RatingHost>(_root);
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			_host.Start(_cs, Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
		}

		public void Dispose()
		{
			try { Directory.Delete(_root, true); } catch (IOException) { }
		}

		object[] goods()
		{
			using (var sql = new SqlHelper(_cs))
				return new[] { sql.ExecSqlScalar("SELECT CAST([AverageRating] AS decimal(9,2)) FROM [dbo].[qi_Goods] WHERE [IC] = 7"),
					sql.ExecSqlScalar("SELECT [RatingsCount] FROM [dbo].[qi_Goods] WHERE [IC] = 7"),
					sql.ExecSqlScalar("SELECT COUNT(*) FROM [dbo].[qi_GoodsRatings] WHERE [GoodsIC] = 7"),
					sql.ExecSqlScalar("SELECT [RatingValue] FROM [dbo].[qi_GoodsRatings] WHERE [LoginIC] = 10") };
		}

		[Fact]
		public void UsersRating_IsStored_ItsSecondRatingReplacesTheFirst_AndTheAverageAndCountAreAnswered()
		{
			Assert.Equal("200 ", _host.Send(10, "POST", "", "entity=goods&ic=7&u=1&value=2"));
			Assert.Equal(new object[] { 3.00m, 2, 2, 2 }, goods());   // (4 + 2) / 2

			Assert.Equal("200 ", _host.Send(10, "POST", "", "entity=goods&ic=7&u=1&value=5"));
			Assert.Equal(new object[] { 4.50m, 2, 2, 5 }, goods());   // (4 + 5) / 2, still one row of the user

			Assert.Equal("200 4.5", _host.Send(10, "GET", "entity=goods&ic=7&u=1", null));
			Assert.Equal("200 2", _host.Send(10, "GET", "entity=goods_ratingscount&ic=7&u=1", null));
			Assert.Equal("200 1", _host.Send(10, "GET", "entity=goods_ratingscount&ic=7&u=1&value=5", null));
		}

		[Fact]
		public void RatingOutOf1To5_Throws_AndAnAnonymousRatingOrCount_ChangesNothing()
		{
			Assert.Contains("Must be in range 1..5.", _host.Send(10, "POST", "", "entity=goods&ic=7&u=1&value=6"));
			Assert.Equal("200 ", _host.Send(0, "POST", "", "entity=goods&ic=7&u=1&value=1"));
			Assert.Equal("200 -1", _host.Send(0, "GET", "entity=goods_ratingscount&ic=7&u=1", null));
			Assert.Equal(new object[] { 4.00m, 1, 1, null }, goods());
		}
	}

	/// <summary>
	/// The portal as its start leaves it (the site's entity definitions of the goods and their ratings, with factories
	/// and mappers, on the database), answering requests to Rating.aspx by the handler the site registers.
	/// </summary>
	public class RatingHost : MarshalByRefObject
	{
		public void Start(string connectionString, string configPath)
		{
			var sc = ServiceContainer.ApplicationServiceContainer;
			sc.AddService(typeof(TELVINIA.Utils.Events.IAppEventsController), new FENDANIA.Portal.Events.AppEventsController());
			var factories = new EntityFactoriesManager();
			factories.AddFactory(typeof(IUIText), new Mock<IEntityFactory>().Object);
			var mappers = new EntityPropertyMappingManager();
			var config = new XmlDocument();
			config.Load(configPath);
			foreach (XmlElement e in config.SelectNodes("/Configuration/Entities/Entity[@Prefix='Goods' or @Prefix='GoodsRating']"))
			{
				var def = new EntityDefinition(e, name => Type.GetType(name, false));
				factories.AddFactory(def.EntityType, def.FactoryType);
				factories.AddFactory(def.ClassType, def.FactoryType);
				if (def.MapperType != null)
				{
					mappers.AddMapper(def.EntityType, def.Mapper);
					mappers.AddMapper(def.ClassType, def.Mapper);
				}
			}
			sc.AddService(typeof(IEntityFactoriesManager), factories);
			sc.AddService(typeof(IEntityPropertyMappingManager), mappers);
			PortalController.Settings.ConnectionString = connectionString;
			// started: Initialize of each request finds the portal running
			typeof(PortalController).GetField("_isInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
		}

		/// <summary>A request to Rating.aspx by the user with the IC (0: nobody logged in); its status and body, or the error.</summary>
		public string Send(long userIC, string verb, string query, string form)
		{
			var output = new StringWriter();
			var context = new HttpContext(new FormRequest(verb, query, form, output));
			HttpContext.Current = context;
			QIUser user = null;
			if (userIC != 0)
			{
				user = new QIUser();
				user["IC"] = userIC;
				user["U"] = 1;
				user["LoginType"] = 0;
			}
			PortalController.User.ThreadCurrentUser = user;
			try
			{
				new RatingHandler().ProcessRequest(context);
				context.Response.Flush();
				return context.Response.StatusCode + " " + output;
			}
			catch (Exception ex) { return ex.Message; }
			finally { HttpContext.Current = null; }
		}

		class FormRequest : SimpleWorkerRequest
		{
			readonly string _verb;
			readonly byte[] _body;

			public FormRequest(string verb, string query, string form, TextWriter output) : base("Rating.aspx", query, output)
			{
				_verb = verb;
				_body = Encoding.UTF8.GetBytes(form ?? "");
			}

			public override string GetHttpVerbName() => _verb;
			public override byte[] GetPreloadedEntityBody() => _body;
			public override bool IsEntireEntityBodyIsPreloaded() => true;
			public override string GetKnownRequestHeader(int index)
			{
				if (index == HeaderContentType && _verb == "POST") return "application/x-www-form-urlencoded";
				if (index == HeaderContentLength && _verb == "POST") return _body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}
		}
	}
}
