using System;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using TELVINIA.Utils.Collections;
using Xunit;

namespace QIPortal.Tests.Entities
{
	[Collection("EntityServices")]
	public class GoodsPriceProviderTests : EntityServicesTestBase
	{
		private readonly TestGoods _goods = new TestGoods();
		private readonly User _user = new User();

		public GoodsPriceProviderTests()
		{
			_goods["InternalID"] = Guid.NewGuid();
			_goods.BasicPriceExclVAT = 100m;
			_goods.BasicPriceInclVAT = 121m;
			_goods.VATPct = 21;
			_user["InternalID"] = Guid.NewGuid();

			// The user's contract prices: 95 for 1 to 9 pieces, 80 from 10 pieces up (no upper bound).
			var prices = new IGoodsOrganizationPrice[] { price(1m, 9m, 95m), price(10m, null, 80m) };
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.GetEntities<IGoodsOrganizationPrice>(
					new[] { "GoodsID", "UserID" }, new[] { _goods.InternalID, _user.InternalID }))
				.Returns(prices);
			Factories.AddFactory(typeof(IGoodsOrganizationPrice), factory.Object);
		}

		private IGoodsOrganizationPrice price(decimal from, decimal? to, decimal exclVAT)
		{
			var row = new NameObjectCollection();
			row.Add("GoodsID", _goods.InternalID);
			row.Add("QuantityFrom", from);
			if (to.HasValue) row.Add("QuantityTo", to.Value);
			row.Add("PriceExclVAT", exclVAT);
			row.Add("PriceInclVAT", exclVAT * 1.21m);
			var p = new GoodsOrganizationPrice();
			p.Initialize(row);
			return p;
		}

		[Fact]
		public void GetPrice_ChoosesContractPriceForQuantity()
		{
			GoodsPriceInfo info = new GoodsPriceProvider().GetPrice(_goods, 12m, _user);

			Assert.Equal(80m, info.PriceExclVAT);
			Assert.Equal(96.8m, info.PriceInclVAT);
			Assert.Equal(PriceType.Partner, info.PriceType);
		}

		[Fact]
		public void GetPrice_WithoutMatchingBandOrUser_GivesBasicPrice()
		{
			var provider = new GoodsPriceProvider();

			GoodsPriceInfo outside = provider.GetPrice(_goods, 0.5m, _user);
			Assert.Equal(100m, outside.PriceExclVAT);
			Assert.Equal(PriceType.Goods, outside.PriceType);

			GoodsPriceInfo required = provider.GetPrice(PriceType.Goods, _goods, 12m, _user);
			Assert.Equal(100m, required.PriceExclVAT);
		}

		[Fact]
		public void GetPrice_CheaperPromotionWins_UnlessContractPriceRequired()
		{
			_goods.PromotionPriceExclVAT = 70m;
			_goods.PromotionPriceInclVAT = 84.7m;
			var provider = new GoodsPriceProvider();

			GoodsPriceInfo best = provider.GetPrice(_goods, 12m, _user);
			Assert.Equal(70m, best.PriceExclVAT);
			Assert.Equal(PriceType.GoodsPromotion, best.PriceType);

			GoodsPriceInfo partner = provider.GetPrice(PriceType.Partner, _goods, 12m, _user);
			Assert.Equal(80m, partner.PriceExclVAT);
			Assert.Equal(PriceType.Partner, partner.PriceType);

			Assert.Null(provider.GetPrice(PriceType.Dealer, _goods, 12m, _user));
		}

		[Fact]
		public void GetPriceOfList_MatchesContractPricesToTheirGoods()
		{
			var other = new TestGoods();
			other["InternalID"] = Guid.NewGuid();
			other.BasicPriceExclVAT = 50m;
			other.BasicPriceInclVAT = 60.5m;
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.GetEntities<IGoodsOrganizationPrice>(It.IsAny<TELVINIA.Utils.Data.Condition>(), null, int.MaxValue))
				.Returns(new[] { price(1m, null, 80m) });
			Factories.AddFactory(typeof(IGoodsOrganizationPrice), factory.Object);

			GoodsPriceInfo[] infos = new GoodsPriceProvider().GetPrice(new IGoods[] { other, _goods }, new[] { 3m, 3m }, _user);

			Assert.Equal(50m, infos[0].PriceExclVAT);
			Assert.Equal(PriceType.Goods, infos[0].PriceType);
			Assert.Equal(80m, infos[1].PriceExclVAT);
			Assert.Equal(PriceType.Partner, infos[1].PriceType);
		}
	}
}
