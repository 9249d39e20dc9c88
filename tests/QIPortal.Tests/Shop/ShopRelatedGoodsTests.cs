using System.Linq;
using FENDANIA.Shop;
using QIPortal.Tests.SqlServer;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The goods related to goods (qi_RelatedGoods) as the goods detail and the accessories list read them:
	/// by the goods and the kind of relation.
	/// </summary>
	[Collection("SqlServer")]
	public class ShopRelatedGoodsTests
	{
		private readonly StandIn _db;

		public ShopRelatedGoodsTests(StandIn db)
		{
			_db = db;
		}

		private static QIRelatedGoods relation(QIRelatedGoodsSQLFactory f, long goodsIC, long relatedIC, RelatedGoodsType type)
		{
			QIRelatedGoods r = f.CreateNewEntity();
			r.GoodsIC = goodsIC;
			r.GoodsU = 1;
			r.RelatedGoodsIC = relatedIC;
			r.RelatedGoodsU = 1;
			r.RelationType = type;
			return r;
		}

		[Fact]
		public void Accessories_AreTheGoodsRelationsOfThatKind()
		{
			ShopConfigurationTests.InstallShopSchema(_db.ConnectionString);
			using (var f = new QIRelatedGoodsSQLFactory(_db.ConnectionString))
			{
				foreach (var r in new[] { relation(f, 1, 11, RelatedGoodsType.Accessory), relation(f, 1, 12, RelatedGoodsType.Accessory),
					relation(f, 1, 13, RelatedGoodsType.Recommended), relation(f, 2, 14, RelatedGoodsType.Accessory) })
					f.SaveEntity(r);

				var accessories = f.GetRelatedEntities(1, 1, RelatedGoodsType.Accessory).Cast<IQIRelatedGoods>().ToList();
				Assert.Equal(new[] { 11L, 12L }, accessories.Select(a => a.RelatedGoodsIC).OrderBy(ic => ic));
				Assert.All(accessories, a => Assert.Equal(RelatedGoodsType.Accessory, a.RelationType));
				Assert.Equal(2, f.GetRelatedEntitiesCount(1, 1, RelatedGoodsType.Accessory));
				Assert.Equal(1, f.GetRelatedEntitiesCount(1, 1, RelatedGoodsType.Recommended));
				Assert.Equal(0, f.GetRelatedEntitiesCount(1, 1, RelatedGoodsType.BuysWith));
			}
		}
	}
}
