using TELVINIA.Web;
using Xunit;

namespace QIPortal.Tests.Portal
{
    public class WebUtilsTests
    {
        [Fact]
        public void FunctionNamesBecomeUrlNamesAndQueryItemsAreAddedAndRemoved()
        {
            Assert.Equal("Nove-zbozi-akce-2024", "Nové zboží & akce 2024!".CreateWebName("default"));
            Assert.Equal("default", "--- ".CreateWebName("default"));
            Assert.Equal("~/list.aspx?a=1&navNext=1#top", TELVINIA.Web.Utils.AddQueryString("~/list.aspx?a=1#top", "navNext=1"));
            Assert.Equal("/search.aspx?page=2", TELVINIA.Web.Utils.RemoveQueryStringFromUrl("/search.aspx?FullText=tea&page=2&fulltext=x", "FullText"));
            Assert.Equal("/search.aspx", TELVINIA.Web.Utils.RemoveQueryStringFromUrl("/search.aspx?FullText=tea", "FullText"));
        }
    }
}
