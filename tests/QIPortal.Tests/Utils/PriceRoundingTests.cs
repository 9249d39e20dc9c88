using System;
using Xunit;
using RoundType = TELVINIA.Utils.Math.RoundType;

namespace QIPortal.Tests.Utils
{
	public class PriceRoundingTests
	{
		[Fact]
		public void RoundsByTheIntervalThatHoldsTheNumber()
		{
			Assert.Equal(23.55m, TELVINIA.Utils.Math.RoundEx(23.545555555m, RoundType.Mathematical, "min,max,-2"));
			// 566 falls into the second interval: rounded to tens.
			Assert.Equal(570m, TELVINIA.Utils.Math.RoundEx(566m, RoundType.Mathematical, "min,565,2;566,max,1"));
			Assert.Equal(500m, TELVINIA.Utils.Math.RoundEx(520m, RoundType.Mathematical, "min,565,2;566,max,1"));
		}

		[Theory]
		[InlineData(RoundType.Up, 12.301, 12.31)]
		[InlineData(RoundType.Down, 12.309, 12.30)]
		[InlineData(RoundType.Down, -12.301, -12.31)]
		[InlineData(RoundType.Truncate, 12.309, 12.30)]
		[InlineData(RoundType.HalfOrder, 12.3, 12.5)]
		[InlineData(RoundType.HalfOrder, 12.8, 13)]
		[InlineData(RoundType.HalfOrder, 12.2, 12)]
		public void RoundTypesGoTheirWay(RoundType type, double number, double expected)
		{
			string digits = type == RoundType.HalfOrder ? "0" : "-2";
			Assert.Equal((decimal)expected, TELVINIA.Utils.Math.RoundEx((decimal)number, type, "min,max," + digits));
		}

		[Fact]
		public void NumberOutsideEveryIntervalIsReported()
		{
			Exception ex = Assert.ThrowsAny<Exception>(() => TELVINIA.Utils.Math.RoundEx(5m, RoundType.Mathematical, "10,20,-2"));
			Assert.Contains("RoundEx", ex.Message);
		}
	}
}
