using FENDANIA.Shop;
using FENDANIA.Shop.Shared.FilterGoods;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The goods filter's selection of a parameter: what the customer picked, as the filter's
	/// condition is then built from it.
	/// </summary>
	public class FilterGoodsParamTests
	{
		[Fact]
		public void RangeSelection_IsBoundedByTheValuesTheGoodsHave()
		{
			var weight = new FilterGoodsParam(1, 1, "Weight", (int)ParameterType.Number, 0, (int)ValuesSelectionType.Range, null, null);
			weight.AddParamValue(3m, null, null, null, null, null, 4);
			weight.AddParamValue(20m, null, null, null, null, null, 2);

			weight.Values = new[] { "5|" };
			Assert.Equal(5m, weight.ValueMinValue);
			Assert.Equal(20m, weight.ValueMaxValue);
			Assert.True(weight.ValueChanged);

			weight.Values = new[] { "|50" };
			Assert.Equal(3m, weight.ValueMinValue);
			Assert.Equal(20m, weight.ValueMaxValue);
		}

		[Fact]
		public void ListSelection_KeepsOnlyValuesOfferedAndTellsWhetherItChanged()
		{
			var colour = new FilterGoodsParam(2, 1, "Colour", (int)ParameterType.Reference, 0, (int)ValuesSelectionType.Multiple, null, null);
			colour.AddInitParamValue(null, null, null, 10, 1, "Red", 3);
			colour.AddInitParamValue(null, null, null, 11, 1, "Blue", 1);

			colour.Values = new[] { "10_1", "99_1" };
			Assert.Equal(new[] { "10_1" }, colour.Values);
			Assert.True(colour.ValueChanged);

			colour.Values = new[] { "10_1" };
			Assert.False(colour.ValueChanged);

			colour.Values = new string[0];
			Assert.Empty(colour.Values);
			Assert.True(colour.ValueChanged);
		}
	}
}
