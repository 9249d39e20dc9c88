using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The shop basket's totals and discounts: lines at their rounded prices, the volume discount of the highest
	/// qi_VolumeDiscounts amount the basket reaches, and the order discount of the shop setting plus the chosen payment's
	/// and shipment's.
	/// </summary>
	[Collection("EntityServices")]
	public class QIBasketDiscountTests : EntityServicesTestBase
	{
		private class ShopBasket : QIBasket
		{
			public ShopBasket(IUser owner) : base(false)
			{
				user = owner;
				ticket = new Mock<IInstanceTicket>().Object;
				basketItemFactory = new Mock<IEntityFactory>().Object;
				initialize();
			}

			public IBasketItem Put(decimal quantity, decimal priceExclVAT, decimal priceInclVAT, object parent = null)
			{
				var item = new BasketItem { Quantity = quantity, PriceExclVAT = priceExclVAT, PriceInclVAT = priceInclVAT, VATPct = 21m };
				item.CreateNewId();
				if (parent != null) item["ParentInternalID"] = parent;
				itemsList.Add(item);
				return item;
			}
		}

		private readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly SqlHelper _sql;

		public QIBasketDiscountTests()
		{
			string cs = PortalServices.Start().ConnectionString;
			TELVINIA.Utils.ServiceContainer.SetCurrentContainerGetter(() => Services);
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue(It.IsAny<string>(), It.IsAny<string>()))
				.Returns((string section, string key) => _config.TryGetValue((section ?? "") + "|" + key, out string v) ? v : null);
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			_config["eShop|Currency"] = "CZK";
			_config["eShop|CurrencyRecord"] = "CZK";
			_config["eShop|AnonymousOrderDiscountPct"] = "2.5"; // no one signed in
			HttpCallContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/BasketList", ""), new System.Web.HttpResponse(new StringWriter()));
			// The session's ticket, which keeps the basket's chosen payment and shipment.
			var ticket = new Mock<IInstanceTicket>();
			ticket.Setup(t => t.Items).Returns(new System.Collections.Hashtable());
			HttpCallContext.Current.Items["System.Ticket"] = ticket.Object;

			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IVolumeDiscount), new QIVolumeDiscountSQLFactory(cs));
			_sql = new SqlHelper(cs);
			_sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_VolumeDiscounts] ([InternalID], [Amount], [DiscountPct]) VALUES "
				+ "(NEWID(), 1000, 3), (NEWID(), 5000, 7), (NEWID(), 20000, 12)");
		}

		[Fact]
		public void Totals_AndTheVolumeDiscountOfTheAmountReached_AndTheOrderDiscount()
		{
			var user = new Mock<IUser>();
			var basket = new ShopBasket(user.Object);
			basket.Put(2m, 1234.564m, 1493.82m);
			basket.Put(3m, 1000m, 1210m);

			Assert.Equal(5469.12m, basket.TotalPriceExclVAT); // 2 x 1234.56 + 3 x 1000
			Assert.Equal(6617.64m, basket.TotalPriceInclVAT);
			Assert.Equal(7m, basket.VolumeDiscountPct); // of the total with VAT, as the IS prices are: 5000 reached, 20000 not

			basket.PaymentOrderDiscountPct = 1m;
			basket.ShipmentOrderDiscountPct = 0.5m;
			Assert.Equal(4m, basket.OrderDiscountPct);
		}

		[Fact]
		public void BelowTheLowestAmount_NoVolumeDiscount_AndAParentsPartsAreNotCountedTwice()
		{
			var basket = new ShopBasket(new Mock<IUser>().Object);
			IBasketItem set = basket.Put(1m, 800m, 968m);
			basket.Put(1m, 400m, 484m, set.InternalID);
			Assert.Equal(968m, basket.TotalPriceInclVAT);
			Assert.Equal(0m, basket.VolumeDiscountPct);
		}
	}
}
