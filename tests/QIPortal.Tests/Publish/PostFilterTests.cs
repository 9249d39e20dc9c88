using System.Collections.Specialized;
using FENDANIA.Publish.Data;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Publish
{
	/// <summary>
	/// The request filters of the post reader (PublishPosts) as the conditions they give.
	/// </summary>
	public class PostFilterTests
	{
		private class Reader : PublishPosts
		{
			public string Condition(string name, string value)
			{
				return buildRequestCondition(new NameValueCollection { { name, value } }).ToString();
			}
		}

		[Fact]
		public void TheDateFilterTakesYearsMonthsDaysAndRanges()
		{
			var reader = new Reader();
			string Range(string from, string to) =>
				"[PublicationDate] >= CONVERT(DATETIME, '" + from + "', 121) AND [PublicationDate] <= CONVERT(DATETIME, '" + to + " 23:59:59.000', 121)";

			Assert.Contains(Range("2024-01-01", "2024-12-31"), reader.Condition("date", "2024"));
			Assert.Contains(Range("2024-03-01", "2024-03-31"), reader.Condition("date", "2024-3"));
			// a day runs to the month's end; a day past the month's end is its last day
			Assert.Contains(Range("2024-03-15", "2024-03-31"), reader.Condition("date", "2024-03-15"));
			Assert.Contains(Range("2023-02-28", "2023-02-28"), reader.Condition("date", "2023-02-31"));
			Assert.Contains(Range("2024-11-01", "2025-02-28"), reader.Condition("date", "2024-11|2025-2"));
			Assert.Contains(Range("2024-12-01", "2024-12-31"), reader.Condition("date", "2024-12"));
			Assert.DoesNotContain("PublicationDate", reader.Condition("date", "March 2024"));
		}
	}
}
