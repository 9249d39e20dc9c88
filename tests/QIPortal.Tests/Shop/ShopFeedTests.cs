using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HttpRuntime = System.Web.HttpRuntime;
using System.Xml;
using System.Xml.Linq;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;
using FENDANIA.Shop.Extensions;
using Moq;
using QIPortal.Tests.Entities;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The sitemap written from the goods rows the goods factory pages out: a url (detail link and last change) for
	/// each goods shown in the lists, page after page of 100.
	/// </summary>
	[Collection("EntityServices")]
	public class ShopFeedTests : EntityServicesTestBase
	{
		public ShopFeedTests()
		{
			// the sitemap listens to the application's events (configuration, synchronisations)
			if (ServiceContainer.ApplicationServiceContainer.GetService<IAppEventsController>() == null)
				ServiceContainer.ApplicationServiceContainer.AddService(typeof(IAppEventsController), new AppEventsController());
		}

		private static IGoods goods(long ic, string name, DateTime lastUpdate)
		{
			var g = new Mock<IQIGoods>();
			g.SetupGet(x => x.IC).Returns(ic);
			g.SetupGet(x => x.U).Returns(1);
			g.As<IGoods>().SetupGet(x => x.Name).Returns(name);
			g.SetupGet(x => x.LastUpdate).Returns(lastUpdate);
			return g.Object;
		}

		private static XElement writeGoods(SiteMap siteMap)
		{
			var text = new StringWriter();
			using (var xtw = new XmlTextWriter(text))
			{
				xtw.WriteStartElement("urlset");
				typeof(SiteMap).GetMethod("createGoodsData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(siteMap, new object[] { xtw });
				xtw.WriteEndElement();
			}
			return XElement.Parse(text.ToString());
		}

		[Fact]
		public void SiteMap_HasAUrlOfEachListedGoods_PageAfterPage()
		{
			var userParams = new Dictionary<string, object>();
			var factory = new Mock<IEntityFactory>();
			factory.SetupGet(f => f.UserParams).Returns(userParams);
			Condition asked = null;
			var changed = new DateTime(2026, 3, 4, 12, 0, 0, DateTimeKind.Utc);
			var firstPage = Enumerable.Range(1, 100).Select(i => goods(1000 + i, "Stůl " + i, changed)).ToArray();
			var paging = factory.As<IPagingFactory>();
			paging.Setup(f => f.GetEntitiesOnPage<IGoods>(It.IsAny<Condition>(), null, 1, 100))
				.Callback<Condition, string, int, int>((c, o, p, s) => asked = c).Returns(firstPage);
			paging.Setup(f => f.GetEntitiesOnPage<IGoods>(It.IsAny<Condition>(), null, 2, 100))
				.Returns(new[] { goods(502, "Židle", new DateTime(2026, 5, 6, 8, 0, 0, DateTimeKind.Utc)) });
			Factories.AddFactory(typeof(IGoods), factory.Object);

			XElement urlset = writeGoods(new SiteMap());

			var urls = urlset.Elements("url").ToList();
			Assert.Equal(101, urls.Count);
			Assert.Equal("/Stul-1-_d1001_1.aspx", (string)urls[0].Element("loc"));
			Assert.Equal("2026-03-04", (string)urls[0].Element("lastmod"));
			Assert.Equal("/Zidle-_d502_1.aspx", (string)urls[100].Element("loc"));
			Assert.Equal("2026-05-06", (string)urls[100].Element("lastmod"));
			// only goods and services shown in the lists, without the representatives' join
			Assert.Equal("(([GoodsType] = 0 OR [GoodsType] = 1) AND [DisplayInLists] = 1)", asked.ToString());
			Assert.Equal("1", userParams["NoRepresentativeJoin"]);
			paging.Verify(f => f.GetEntitiesOnPage<IGoods>(It.IsAny<Condition>(), null, 3, 100), Times.Never());
		}

		[Fact]
		public void SiteMap_WithoutGoods_HasNoGoodsUrl()
		{
			var factory = new Mock<IEntityFactory>();
			factory.SetupGet(f => f.UserParams).Returns(new Dictionary<string, object>());
			factory.As<IPagingFactory>().Setup(f => f.GetEntitiesOnPage<IGoods>(It.IsAny<Condition>(), null, 1, 100)).Returns((IEnumerable<IGoods>)null);
			Factories.AddFactory(typeof(IGoods), factory.Object);

			Assert.Empty(writeGoods(new SiteMap()).Elements("url"));
		}

		/// <summary>
		/// The XML feed as the site's start makes it (AutoCreate in QIPortal.config) in an ASP.NET application of the test,
		/// with a "default" feed template and, in user_QIPortal.config, the feed allowed by AllowedXmlFeed and a synchronization it
		/// follows: without the Shop.XMLFeed licence the finished synchronization starts no generation, writes no feed file and
		/// logs nothing as created.
		/// </summary>
		[Fact]
		public void XmlFeed_WithoutItsLicence_WritesNoFeedAfterASynchronization()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string root = Path.Combine(Path.GetTempPath(), "qifeed-" + Guid.NewGuid().ToString("N"));
			string templates = Path.Combine(root, "Modules", "QIPortal", "XmlFeedsTemplates", "default");
			Directory.CreateDirectory(templates);
			Directory.CreateDirectory(Path.Combine(root, "XmlFeeds"));
			File.WriteAllText(Path.Combine(templates, "Header.xml"), "<SHOP>");
			File.WriteAllText(Path.Combine(templates, "Item.xml"), "<ITEM>[Name]</ITEM>");
			File.WriteAllText(Path.Combine(templates, "Footer.xml"), "</SHOP>");
			File.Copy(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"), Path.Combine(root, "Modules", "QIPortal", "QIPortal.config"));
			new XElement("Configuration", new XElement("AppConfig", new XElement("Application",
				new XElement("Common", new XElement("Item", new XAttribute("Key", "eShop_AllowedXmlFeed"), new XAttribute("Value", "1")),
					new XElement("Item", new XAttribute("Key", "XmlFeed_WriteDebugInfo"), new XAttribute("Value", "1"))),
				new XElement("Object", new XAttribute("Id", "FENDANIA.Shop.Extensions.XmlFeed"), new XAttribute("ConfigType", "Xml"),
					new XElement("XmlFeed", new XAttribute("StartDelay", "1"), new XElement("Synchronizations", new XElement("Synchronization", new XAttribute("Name", "eShop_GLM"))))))))
				.Save(Path.Combine(root, "Modules", "QIPortal", "user_QIPortal.config"));
			var host = QIPortal.Tests.Portal.InstallerTests.Application<FeedHost>(root);
			try
			{
				string[] logged = host.Run();

				Assert.False(File.Exists(Path.Combine(root, "XmlFeeds", "default.xml")));
				Assert.False(File.Exists(Path.Combine(root, "XmlFeeds", "default.xml_tmp")));
				// no generation started (the feed logs each step with WriteDebugInfo), none logged as created
				Assert.DoesNotContain(logged, m => m != null && (m.StartsWith("Starting generation") || m.Contains("successfully created")));
			}
			finally
			{
				host.Stop();
				Directory.Delete(root, true);
			}
		}

		/// <summary>Runs in the test's ASP.NET application: the portal's configuration, the feed of its entity row, a synchronization.</summary>
		public class FeedHost : MarshalByRefObject
		{
			public override object InitializeLifetimeService() => null;

			public string[] Run()
			{
				// the site's paths are mapped by its request (as when the first request starts the portal)
				System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("", "", new StringWriter()));
				var sc = ServiceContainer.ApplicationServiceContainer;
				sc.AddService(typeof(IAppEventsController), new AppEventsController());
				var logged = new List<string>();
				var log = new Mock<ILogProvider>();
				log.Setup(l => l.LogItem(It.IsAny<LogItemTypes>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>()))
					.Callback<LogItemTypes, string, string, string, string, string, string>((t, l, s, f, c, m, st) => { lock (logged) logged.Add(m); });
				sc.AddService(typeof(ILogProvider), log.Object);
				PortalController.Initialization.InitializeConfigManager();

				var entities = new XmlDocument();
				entities.Load(HttpRuntime.AppDomainAppPath + "Modules/QIPortal/QIPortal.config");
				var def = new EntityDefinition((XmlElement)entities.SelectSingleNode("/Configuration/Entities/Entity[@Prefix='XmlFeed']"), name => Type.GetType(name, false));
				Assert.True(def.AutoCreate);
				using ((IDisposable)Activator.CreateInstance(def.ClassType))
				{
					PortalController.Events.Invoke<ISyncRequestEvent>(new SyncRequestEvent(this, "eShop_GLM", 0, 0, null, 5));
					PortalController.Events.Invoke<ISyncStatusChangedEvent>(new SyncStatusChangedEvent(this, "eShop_GLM", 5, null, 2));
					Thread.Sleep(2500);
				}
				lock (logged) return logged.ToArray();
			}

			public void Stop() => HttpRuntime.UnloadAppDomain();
		}
	}
}
