using System;
using System.Linq;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// An order finished from the user's basket: the order service makes it from the basket's lines, totals and
	/// discounts with the data the order completion hands over, and the order factory stores it with its items in the
	/// tables of the shop schema.
	/// </summary>
	[Collection("EntityServices")]
	public class OrderTests : EntityServicesTestBase
	{
		private class UserBasket : Basket
		{
			private readonly decimal _volumeDiscountPct;

			public UserBasket(IUser owner, decimal volumeDiscountPct) : base(false)
			{
				user = owner;
				ticket = new Mock<IInstanceTicket>().Object;
				basketItemFactory = new Mock<IEntityFactory>().Object;
				_volumeDiscountPct = volumeDiscountPct;
				initialize();
			}

			public override decimal VolumeDiscountPct { get { return _volumeDiscountPct; } }
			public override decimal OrderDiscountPct { get { return 0m; } }
		}

		[Fact]
		public void BasketToOrder_CarriesLinesTotalsDiscountAndNumbers_AndIsStoredWithItsItems()
		{
			string cs = new StandIn().ConnectionString;
			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IOrderItem), new QIOrderItemSQLFactory(cs));

			var user = new Mock<IQIUser>();
			user.Setup(u => u.IC).Returns(77);
			user.Setup(u => u.U).Returns(1);
			var basket = new UserBasket(user.Object, 10m);
			basket.AddItem(new QIObjectID(2, 1), 2m, 100m, 121m, 21m, null);
			basket.AddItem(new QIObjectID(3, 1), 1m, 50m, 55m, 10m, "gift wrap");
			// The user's basket as the portal's services hold it.
			var application = TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer;
			application.AddService(typeof(IBasket), basket);
			try
			{
				var props = new NameObjectCollection();
				props.Add("ShopOrderNumber", 1042); // as ShopController.Order.CreateShopOrderNumber gives it
				props.Add("Currency", "EUR");
				props.Add("AccountingRate", 25m);
				props.Add("AccountingRateCoef", 1);
				props.Add("CustomerName", "Jan Novák");
				props.Add("NotAnOrderProperty", "x");
				var order = (IQIOrder)new QIOrder().BasketToOrder(props);

				Assert.Equal(250m, order.TotalPriceExclVAT);
				Assert.Equal(297m, order.TotalPriceInclVAT);
				Assert.Equal(10m, order.VolumeDiscountPct);
				Assert.Equal(225m, order.FinalPriceExclVAT);
				Assert.Equal(267.3m, order.FinalPriceInclVAT);
				Assert.Equal(42.3m, order.FinalVAT);
				Assert.Equal("1042", order.ShopOrderNumber);
				Assert.Equal(77, order.LoginIC);
				Assert.Equal(OrderStatuses.JustAdded, order.ProcessStatus);
				Assert.Equal(new[] { "2,1", "3,1" }, order.Items.Select(i => i.GoodsID.ToString()));
				Assert.All(order.Items, i => Assert.Equal(order.InternalID, i.OrderInternalID));

				using (var orders = new QIOrderSQLFactory(cs))
				{
					orders.SaveEntity((QIOrder)order);
					IQIOrder stored = orders.GetEntities("InternalID", order.InternalID).Single();
					Assert.Equal("Jan Novák", stored.CustomerName);
					Assert.Equal("1042", stored.ShopOrderNumber);
					Assert.Equal(267.3m, stored.FinalPriceInclVAT);
					IOrderItem wrap = stored.Items.Single(i => i.ItemNote == "gift wrap");
					Assert.Equal(55m, wrap.PriceInclVAT);
					Assert.Equal(1m, wrap.Quantity);

					// In the shop's currency at the order's accounting rate; the VAT by rate of the lines after the discount.
					stored.GetISFinalPrice(true, out _, out _, out _, out decimal financialVAT, out decimal foreignExclVAT, out _, out _);
					Assert.Equal(5625m, foreignExclVAT);
					Assert.Equal(42.3m, financialVAT);
				}
			}
			finally
			{
				application.RemoveService(typeof(IBasket));
			}
		}

		[Fact]
		public void FinishOrder_WithoutTheOrderCompletionFunctionLicensed_MakesNoOrder_AndKeepsTheBasket()
		{
			string cs = QIPortal.Tests.Extensions.PortalServices.Start().ConnectionString;
			TELVINIA.Utils.ServiceContainer.SetCurrentContainerGetter(() => Services);
			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IOrder), new QIOrderSQLFactory(cs));
			var basket = new UserBasket(new Mock<IQIUser>().Object, 0m);
			basket.AddItem(new QIObjectID(2, 1), 1m, 100m, 121m, 21m, null);
			var application = TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer;
			application.AddService(typeof(IBasket), basket);
			application.AddService(typeof(IOrder), new QIOrder());
			// the order completion's request, whose ticket would hold a failure of it
			var ticket = new Mock<IInstanceTicket>();
			ticket.Setup(t => t.Items).Returns(new System.Collections.Hashtable());
			HttpCallContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/OrderCompleted", ""), new System.Web.HttpResponse(new System.IO.StringWriter()));
			HttpCallContext.Current.Items["System.Ticket"] = ticket.Object;
			try
			{
				var props = new NameObjectCollection();
				props.Add("ShopOrderNumber", 1043);
				Assert.Null(ShopController.Order.FinishOrder(props, true));
				Assert.Null(PortalController.GetException(PortalExceptionCategories.OrderException));
				Assert.Equal(1, basket.Count);
				using (var sql = new TELVINIA.Utils.Data.SqlHelper(cs))
					Assert.Equal(0, Convert.ToInt32(sql.ExecSqlScalar("SELECT COUNT(*) FROM [dbo].[qi_Orders]")));
			}
			finally
			{
				application.RemoveService(typeof(IBasket));
				application.RemoveService(typeof(IOrder));
				HttpCallContext.Current = null;
			}
		}

		[Fact]
		public void SetLines_FollowTheirSetIntoACopy_AndStayOutOfTheBasketWhenTheOrderIsRepeated()
		{
			var basket = new UserBasket(new Mock<IUser>().Object, 0m);
			IBasketItem set = basket.AddItem(new QIObjectID(5, 1), 1m, 300m, 363m, 21m, null);
			var order = new QIOrder();
			order.CreateNewId();
			var setLine = new QIOrderItem();
			setLine.SetEntityProperty("InternalID", set.InternalID);
			setLine.SetEntityProperty("GoodsIC", 5L);
			setLine.SetEntityProperty("GoodsU", 1);
			setLine.SetEntityProperty("Quantity", 1m);
			var part = new QIOrderItem();
			part.SetEntityProperty("InternalID", Guid.NewGuid());
			part.SetEntityProperty("ParentInternalID", set.InternalID);
			part.SetEntityProperty("GoodsIC", 6L);
			part.SetEntityProperty("GoodsU", 1);
			order.AddItem(setLine);
			order.AddItem(part);

			IQIOrder copy = order.CopyOrder();
			Assert.NotEqual(order.InternalID, copy.InternalID);
			IOrderItem copiedSet = copy.Items.Single(i => i.ParentInternalID == null), copiedPart = copy.Items.Single(i => i.ParentInternalID != null);
			Assert.NotEqual(set.InternalID, copiedSet.InternalID);
			Assert.Equal(copiedSet.InternalID, copiedPart.ParentInternalID);
			Assert.All(copy.Items, i => Assert.Equal(copy.InternalID, i.OrderInternalID));

			// Repeating the order puts the set line back into the basket, not its parts.
			basket.RemoveAllItems();
			order.OrderToBasket(basket);
			Assert.Equal(new[] { "5,1" }, basket.Items.Select(i => i.GoodsID.ToString()));
		}
	}
}
