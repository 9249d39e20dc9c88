using Xunit;

namespace QIPortal.Tests.Utils
{
	public class PriceRoundingTests
	{
		[Fact]
		public void Placeholder() { Assert.True(true); }
	}
}
