using FENDANIA.Portal;
using Xunit;

namespace QIPortal.Tests.Entities
{
	public class TokenInfoTests
	{
		[Fact]
		public void Properties_AreReadAndEditedByName()
		{
			var token = new TokenInfo("[Attachment SearchCode=MainPicture Class=big]",
				new[] { "Attachment", "SearchCode=MainPicture", "Class=big" }, null, null, null);
			Assert.Equal("Attachment", token.TokenName);
			Assert.False(token.IsValueToken);
			Assert.Equal("MainPicture", token.GetPropertyValue("searchcode"));
			Assert.Null(token.GetPropertyValue("Alt"));

			TokenInfo clone = token.Clone();
			token.RemoveProperty("Class");
			token.SetProperty("SearchCode", "Detail");
			token.AddProperty("html.title", "a=b");

			Assert.False(token.HasProperty("Class"));
			Assert.Equal("Detail", token.GetPropertyValue("SearchCode"));
			Assert.Equal("a=b", token.GetPropertyValue("html.title"));
			Assert.Equal("html.title", token.GetPropertyName(1));
			Assert.Equal("big", clone.GetPropertyValue("Class"));
		}

		[Fact]
		public void ValueToken_IsNamedByItsProperty()
		{
			var token = new TokenInfo("[$Goods.Name]", null, null, null, null);
			Assert.True(token.IsValueToken);
			Assert.Equal("Goods.Name", token.TokenName);
		}
	}
}
