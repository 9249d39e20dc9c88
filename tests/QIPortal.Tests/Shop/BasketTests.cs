using System;
using System.Linq;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The basket of a signed-in user: adding, updating and removing goods, its totals, the check
	/// before ordering, every change stored through the basket items' factory.
	/// </summary>
	public class BasketTests
	{
		private class UserBasket : Basket
		{
			public UserBasket(IUser owner, IInstanceTicket sessionTicket, IEntityFactory itemFactory) : base(false)
			{
				user = owner;
				ticket = sessionTicket;
				basketItemFactory = itemFactory;
				initialize();
			}

			public override decimal VolumeDiscountPct { get { return 0m; } }
			public override decimal OrderDiscountPct { get { return 0m; } }
		}

		private readonly Mock<IEntityFactory> _items = new Mock<IEntityFactory>();
		private readonly Guid _userId = Guid.NewGuid();

		private UserBasket createBasket(bool anonymous = false)
		{
			var user = new Mock<IUser>();
			user.Setup(u => u.IsAnonymous).Returns(anonymous);
			user.Setup(u => u.InternalID).Returns(_userId);
			var ticket = new Mock<IInstanceTicket>();
			ticket.Setup(t => t.Id).Returns("session-1");
			return new UserBasket(user.Object, ticket.Object, _items.Object);
		}

		[Fact]
		public void AddUpdateRemove_KeepTotalsAndStoreEachChange()
		{
			UserBasket basket = createBasket();
			object chair = Guid.NewGuid(), table = Guid.NewGuid();

			IBasketItem chairItem = basket.AddItem(chair, 2m, 100m, 121m, 21m, null);
			basket.AddItem(table, 1m, 50m, 60.5m, 21m, "oak");
			Assert.Equal(2, basket.Count);
			Assert.Equal(250m, basket.TotalPriceExclVAT);
			Assert.Equal(302.5m, basket.TotalPriceInclVAT);
			Assert.Equal(3m, basket.TotalQuantity);
			Assert.Equal(_userId, chairItem.UserID);

			// The same goods again updates its line.
			Assert.Same(chairItem, basket.AddItem(chair, 3m, 100m, 121m, 21m, null));
			Assert.Equal(2, basket.Count);
			Assert.Equal(350m, basket.TotalPriceExclVAT);

			// Quantity 0 removes the line, a negative one is refused.
			Assert.Null(basket.AddItem(chair, 0m, 100m, 121m, 21m, null));
			Assert.Null(basket.AddItem(table, -1m, 50m, 60.5m, 21m, null));
			Assert.Equal(new[] { table }, basket.Items.Select(i => i.GoodsID).ToArray());
			Assert.Equal(60.5m, basket.TotalPriceInclVAT);

			_items.Verify(f => f.SaveEntity(It.IsAny<IBasketItem>()), Times.Exactly(3));
			_items.Verify(f => f.RemoveEntity(chairItem), Times.Once());
		}

		private static Goods goods(GoodsType type)
		{
			var goods = new Goods { GoodsType = (int)type };
			goods["InternalID"] = Guid.NewGuid();
			return goods;
		}

		[Fact]
		public void CanCheckout_NeedsItemsWithPrices()
		{
			UserBasket basket = createBasket();
			string reason;
			Assert.False(basket.CanCheckout(out reason));
			Assert.Equal("NoItems", reason);

			basket.AddItem(goods(GoodsType.Normal), 1m, 0m, 0m, 21m, null);
			Assert.False(basket.CanCheckout(out reason));
			Assert.Equal("PricelessItem", reason);

			// A basket service may be free of charge; it is no goods to order on its own.
			basket.RemoveAllItems();
			basket.AddItem(goods(GoodsType.BasketServiceYesNo), 1m, 0m, 0m, 21m, null);
			Assert.False(basket.CanCheckout(out reason));
			Assert.Equal("NoItems", reason);

			basket.AddItem(goods(GoodsType.Normal), 1m, 10m, 12.1m, 21m, null);
			Assert.True(basket.CanCheckout(out reason));
			Assert.Null(reason);
		}

		[Fact]
		public void MoveBasketToUser_StoresTheItemsUnderTheSignedInUser()
		{
			UserBasket basket = createBasket(anonymous: true);
			IBasketItem item = basket.AddItem(Guid.NewGuid(), 1m, 10m, 12.1m, 21m, null);
			var customer = new Mock<IUser>();
			Guid customerId = Guid.NewGuid();
			customer.Setup(u => u.InternalID).Returns(customerId);

			basket.MoveBasketToUser(customer.Object);

			Assert.Equal(customerId, item.UserID);
			Assert.Same(customer.Object, basket.User);
			_items.Verify(f => f.SaveEntity(item), Times.Exactly(2));
		}

		[Fact]
		public void AnonymousBasket_KeepsItsItemsBySession()
		{
			UserBasket basket = createBasket(anonymous: true);
			IBasketItem item = basket.AddItem(Guid.NewGuid(), 1m, 10m, 12.1m, 21m, null);

			Assert.Equal("session-1", item["SessionID"]);
			Assert.Null(item.UserID);
			basket.RemoveAllItems();
			_items.Verify(f => f.RemoveEntities(It.Is<Condition>(c => c.ToString().Contains("SessionID"))), Times.Once());
		}
	}
}
