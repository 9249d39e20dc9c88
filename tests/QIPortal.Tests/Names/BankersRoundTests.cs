using Xunit;
using RoundType = TELVINIA.Utils.Math.RoundType;

namespace QIPortal.Tests.Names
{
	public class BankersRoundTests
	{
		[Theory]
		[InlineData(2.5, "min,max,0", 2)]
		[InlineData(3.5, "min,max,0", 4)]
		[InlineData(-2.5, "min,max,0", -2)]
		[InlineData(2.51, "min,max,0", 3)]
		[InlineData(1.125, "min,max,-2", 1.12)]
		[InlineData(1.135, "min,max,-2", 1.14)]
		[InlineData(250, "min,max,2", 200)]
		public void HalvesGoToTheEvenNeighbour(double number, string intervals, double expected)
		{
			Assert.Equal((decimal)expected, TELVINIA.Utils.Math.RoundEx((decimal)number, RoundType.BankersRound, intervals));
		}
	}
}
