using FENDANIA.Shop;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Shipment methods offered for a basket are those whose parcel limits its goods meet.
	/// </summary>
	public class ShipmentMethodTests
	{
		private static QIShipmentMethod parcelService()
		{
			var method = new QIShipmentMethod();
			method.MaxWeight = 30m;
			method.MaxDimension1 = 40m;
			method.MaxDimension2 = 120m;
			method.MaxDimension3 = 60m;
			method.MaxCircumLength = 300m;
			return method;
		}

		[Fact]
		public void ParcelWithinLimits_InAnyOrientation_IsAccepted()
		{
			Assert.True(parcelService().CompareMaxDimensions(new[] { 30m, 100m, 50m }, 12m));
		}

		[Theory]
		[InlineData(130, 30, 30, 5)]   // longest side over 120
		[InlineData(100, 50, 45, 5)]   // shortest side over 40
		[InlineData(115, 58, 38, 5)]   // each side fits, length and girth 115 + 2 * 96 = 307 over 300
		[InlineData(100, 50, 30, 31)]  // too heavy
		public void ParcelOverALimit_IsRefused(int a, int b, int c, int weight)
		{
			Assert.False(parcelService().CompareMaxDimensions(new decimal[] { a, b, c }, weight));
		}

		[Fact]
		public void MethodWithoutLimits_TakesAnything()
		{
			Assert.True(new QIShipmentMethod().CompareMaxDimensions(new[] { 500m, 400m, 300m }, 1000m));
		}
	}
}
