using System;
using System.Collections.Generic;
using System.Reflection;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The shop's price of goods for a customer: the price agreed with his organisation (qi_GoodsOrganizationPrices)
	/// before the goods' own, then the organisation's individual discount for that kind of price.
	/// </summary>
	[Collection("EntityServices")]
	public class QIGoodsPriceTests : EntityServicesTestBase
	{
		private readonly string _cs;

		public QIGoodsPriceTests()
		{
			_cs = PortalServices.Start().ConnectionString;
			TELVINIA.Utils.ServiceContainer.SetCurrentContainerGetter(() => Services);
			var config = new Mock<IConfigManager>();
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			ShopConfigurationTests.InstallShopSchema(_cs);
			Factories.AddFactory(typeof(IGoodsOrganizationPrice), typeof(QIGoodsOrganizationPriceSQLFactory));
			Factories.AddFactory(typeof(IGoodsDealerPrice), typeof(QIGoodsDealerPriceSQLFactory));
			Factories.AddFactory(typeof(IQIPaymentService), new Mock<IEntityFactory>().Object);
			using (var sql = new SqlHelper(_cs))
				// Organisation 7 has its own (related organisation) price of the chair 2,1.
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_GoodsOrganizationPrices] ([InternalID], [GoodsIC], [GoodsU], [PriceType], [OrganizationIC], [OrganizationU], "
					+ "[OrgPriceExclVAT], [OrgPriceInclVAT]) VALUES (NEWID(), 2, 1, 2, 7, 1, 100, 121)");
		}

		private static QIGoods goods(long ic, decimal basic, decimal? promotion = null)
		{
			var goods = new QIGoods();
			goods["IC"] = ic;
			goods["U"] = 1;
			goods["GoodsType"] = 0;
			goods["VATPct"] = 21;
			goods["BasicPriceExclVAT"] = basic;
			goods["BasicPriceInclVAT"] = basic * 1.21m;
			if (promotion != null)
			{
				goods["PromotionPriceExclVAT"] = promotion.Value;
				goods["PromotionPriceInclVAT"] = promotion.Value * 1.21m;
			}
			return goods;
		}

		private static IQIUser customer(long organizationIC, decimal basicDiscountPct, decimal promotionDiscountPct, decimal orgFixedDiscountPct)
		{
			var organization = new Mock<IQIOrganization>();
			organization.Setup(o => o.IndDiscountPctBasic).Returns(basicDiscountPct);
			organization.Setup(o => o.IndDiscountPctPromotion).Returns(promotionDiscountPct);
			organization.Setup(o => o.IndDiscountPctOrgFixed).Returns(orgFixedDiscountPct);
			var user = new Mock<IQIUser>();
			user.Setup(u => u.IC).Returns(70);
			user.Setup(u => u.U).Returns(1);
			user.Setup(u => u.OrganizationIC).Returns(organizationIC);
			user.Setup(u => u.OrganizationU).Returns(1);
			user.Setup(u => u.Organization).Returns(organization.Object);
			return user.Object;
		}

		[Fact]
		public void GetPrice_TheOrganisationsPrice_LessItsDiscountForOrganisationPrices()
		{
			GoodsPriceInfo price = new QIGoodsPriceProvider().GetPrice(PriceType.Any, goods(2, 120m), 1m, customer(7, -5m, -3m, -10m));

			Assert.Equal(PriceType.RelatedOrganization, price.PriceType);
			Assert.Equal(90m, price.PriceExclVAT);
			Assert.Equal(108.9m, price.PriceInclVAT);
		}

		[Fact]
		public void WithoutAnOrganisationPrice_ThePromotionOrBasicPrice_LessItsOwnDiscount()
		{
			var provider = new QIGoodsPriceProvider();
			IQIUser other = customer(8, -5m, -3m, -10m);

			GoodsPriceInfo basic = provider.GetPrice(PriceType.Any, goods(2, 120m), 1m, other);
			Assert.Equal(PriceType.Basic, basic.PriceType);
			Assert.Equal(114m, basic.PriceExclVAT);

			GoodsPriceInfo promotion = provider.GetPrice(PriceType.Any, goods(3, 120m, 110m), 1m, other);
			Assert.Equal(PriceType.Promotion, promotion.PriceType);
			Assert.Equal(106.7m, promotion.PriceExclVAT);

			// The basic price asked for is the goods' own, with no organisation price looked up.
			Assert.Equal(110.2m, provider.GetPrice(PriceType.Basic, goods(2, 116m), 1m, customer(7, -5m, -3m, -10m)).PriceExclVAT);
		}
	}
}
