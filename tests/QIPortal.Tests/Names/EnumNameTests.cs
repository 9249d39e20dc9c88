using FENDANIA.Portal;
using Xunit;

namespace QIPortal.Tests.Names
{
	public class EnumNameTests
	{
		// The portal's status-change event hands the status on as its name and PortalController compares
		// that name ("ProposedToUpdate", "Updating", "Running"); SetFunctionModuleStyles names a module's
		// CSS file by the module's name. An alias on one of these values would change the name printed.
		[Fact]
		public void ValuesReadByNameKeepTheirOwnName()
		{
			Assert.Equal("Running", PortalStatus.Running.ToString());
			Assert.Equal("ProposedToUpdate", PortalStatus.ProposedToUpdate.ToString());
			Assert.Equal("Updating", PortalStatus.Updating.ToString());
			Assert.Equal("QIWebForms", FunctionModule.QIWebForms.ToString());
			Assert.Equal("All", FunctionModule.All.ToString());
		}
	}
}
