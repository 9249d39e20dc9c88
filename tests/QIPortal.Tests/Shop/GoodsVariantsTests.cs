using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Representative goods (goods type 2) carry variants instead of distinguishing attributes:
	/// the goods whose RepresentativeIC/U point at them, read through the goods factory.
	/// </summary>
	[Collection("EntityServices")]
	public class GoodsVariantsTests : EntityServicesTestBase
	{
		private static IQIGoods goods(long ic, int u, int goodsType)
		{
			var g = new Mock<IQIGoods>();
			g.SetupGet(x => x.IC).Returns(ic);
			g.SetupGet(x => x.U).Returns(u);
			g.SetupGet(x => x.GoodsType).Returns(goodsType);
			return g.Object;
		}

		[Fact]
		public void RepresentativeGoods_GetTheirVariants()
		{
			IQIGoods red = goods(501, 1, 0), blue = goods(502, 1, 0);
			Condition asked = null;
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.GetEntities<IGoods>(It.IsAny<Condition>(), null, int.MaxValue))
				.Callback<Condition, string, int>((c, o, m) => asked = c)
				.Returns(new IGoods[] { red, blue });
			Factories.AddFactory(typeof(IGoods), factory.Object);

			var attrs = new QIGoodsDistingAttrs(goods(500, 7, 2));

			Assert.Equal(new[] { red, blue }, attrs.Variants);
			Assert.Null(attrs.Attributes);
			string sql = asked.ToString();
			Assert.Contains("RepresentativeIC", sql);
			Assert.Contains("500", sql);
			Assert.Contains("RepresentativeU", sql);
			Assert.Contains("7", sql);
		}
	}
}
