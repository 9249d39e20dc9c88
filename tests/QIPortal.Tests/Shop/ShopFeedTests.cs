using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
	}
}
