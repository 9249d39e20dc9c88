using System.Net;
using Xunit;

namespace QIPortal.Tests.Site
{
	// Kept out of the build (NotCompilingYet) until PortalService.asmx.cs (012) is in the build.
	public partial class SiteTests
	{
		[Fact]
		public void PortalServiceAnswersExecuteWithTheSyncQueue()
		{
			string xmlIn = WebUtility.HtmlEncode("<Execute Command=\"GetSyncQueue\" ExtAppID=\"QIPORTAL\" />");
			string answer = _site.Soap("PortalService.asmx", "urn:com-dralerel-portal", "Execute", $"<Password></Password><XmlIn>{xmlIn}</XmlIn><XmlOut />");
			Assert.Contains("ExecuteResponse", answer);
			Assert.Contains("Command=\"GetSyncQueue\"", answer);
			Assert.Contains("ExtAppID=\"QIPORTAL\"", answer);
		}
	}
}
