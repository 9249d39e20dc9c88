using FENDANIA.HelpDesk;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using Moq;
using QIPortal.Tests.Entities;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// What the portal's initialisation gives the help desk before its code runs: the application's events, the
	/// ticket's property mapper, and the UI texts (none stored, so the code's default texts are shown).
	/// </summary>
	public abstract class HelpDeskTestBase : EntityServicesTestBase
	{
		protected HelpDeskTestBase()
		{
			if (ServiceContainer.ApplicationServiceContainer.GetService<IAppEventsController>() == null)
				ServiceContainer.ApplicationServiceContainer.AddService(typeof(IAppEventsController), new AppEventsController());
			Factories.AddFactory(typeof(IUIText), new Mock<IEntityFactory>().Object);
			Mappers.AddMapper(typeof(QIHelpDeskTicket), new QIHelpDeskTicketPropertyMapper());
		}
	}
}
