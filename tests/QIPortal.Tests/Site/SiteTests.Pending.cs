using System.Net;
using Xunit;

namespace QIPortal.Tests.Site
{
	// Kept out of the build (NotCompilingYet) until the page reaches the licence check (Main reads the functions through
	// the IQIFunction entity factory) and PortalService.asmx.cs (012) is in the build.
	public partial class SiteTests
	{
		[Fact]
		public void PageAnswersWithTheNoLicenceResponse()
		{
			using (var response = _site.Get(""))
				Assert.Contains("You don't have correct license for the Portal.Core.", RunningSite.Text(response));
		}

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
