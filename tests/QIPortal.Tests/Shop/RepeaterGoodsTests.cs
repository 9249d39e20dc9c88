using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using FENDANIA.Shop;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Rows of a goods list put into the basket: each row names its goods by hidden IC/U fields
	/// and its quantity by a "quantity" box; the shop turns them into a goods condition and the
	/// quantities by goods.
	/// </summary>
	public class RepeaterGoodsTests
	{
		private static RepeaterItem row(int index, string icId, string ic, string uId, string u, string quantity)
		{
			var item = new RepeaterItem(index, ListItemType.Item);
			item.Controls.Add(new HiddenField { ID = icId, Value = ic });
			item.Controls.Add(new HiddenField { ID = uId, Value = u });
			if (quantity != null)
				item.Controls.Add(new TextBox { ID = "quantity_" + ic + "_" + u, Text = quantity });
			return item;
		}

		private static RepeaterItemCollection rows(params RepeaterItem[] items)
		{
			return new RepeaterItemCollection(new ArrayList(items));
		}

		[Fact]
		public void Rows_GiveQuantitiesByGoods_SameGoodsSummed()
		{
			var items = rows(
				row(0, "GoodsIC", "101", "GoodsU", "1", "2"),
				row(1, "IC", "102", "U", "1", "1,5"),      // short ids, decimal comma
				row(2, "GoodsIC", "101", "GoodsU", "1", "3"),
				row(3, "GoodsIC", "103", "GoodsU", "1", null), // no quantity box
				row(4, "GoodsIC", "104", "GoodsU", "1", "x"),   // no number
				row(5, "GoodsIC", "105", "GoodsU", "1", "4"));
			// the box of row 5 was made by a token with Multiplier=2,5 (packs of 2.5)
			((TextBox)items[5].Controls[2]).Attributes["multiplier"] = "2,5";

			Dictionary<string, decimal> quantities;
			var condition = ShopUtils.CreateGoodsConditionFromRepeaterItems(items, false, out quantities);

			Assert.NotNull(condition);
			Assert.Equal(3, quantities.Count);
			Assert.Equal(10m, quantities["105_1"]);
			Assert.Equal(5m, quantities["101_1"]);
			Assert.Equal(1.5m, quantities["102_1"]);

			long ic;
			int u;
			ShopUtils.GetICUFromRepeaterItem(items[1], out ic, out u);
			Assert.Equal(102L, ic);
			Assert.Equal(1, u);
		}

		[Fact]
		public void ZeroQuantity_SetsZero_ButAddsNothingWhenIncrementing()
		{
			Dictionary<string, decimal> quantities;
			var replace = ShopUtils.CreateGoodsConditionFromRepeaterItem(row(0, "GoodsIC", "101", "GoodsU", "1", "0"), false, out quantities);
			Assert.NotNull(replace);
			Assert.Equal(0m, quantities["101_1"]);

			var increment = ShopUtils.CreateGoodsConditionFromRepeaterItem(row(0, "GoodsIC", "101", "GoodsU", "1", "0"), true, out quantities);
			Assert.Null(increment);
			Assert.Empty(quantities);
		}
	}
}
