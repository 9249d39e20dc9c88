using System.Collections.Generic;
using System.Collections.Specialized;
using FENDANIA.HelpDesk;
using FENDANIA.HelpDesk.Data;
using FENDANIA.Portal;
using Moq;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// The help desk's data pages (act=rData): the request's filter, sorting and page go to the entity factory,
	/// which stands in for the database here and records what it is asked.
	/// </summary>
	[Collection("EntityServices")]
	public class HelpDeskDataPagesTests : HelpDeskTestBase
	{
		private Condition _counted, _paged;
		private string _order;
		private int _page, _pageSize;

		private Mock<IEntityFactory> factoryOf<T>(int count, params T[] page)
		{
			var factory = new Mock<IEntityFactory>();
			factory.Setup(f => f.GetEntitiesCount(It.IsAny<Condition>())).Returns((Condition c) => { _counted = c; return count; });
			factory.As<IPagingFactory>().Setup(f => f.GetEntitiesOnPage<T>(It.IsAny<Condition>(), It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>()))
				.Returns((Condition c, string o, int p, int s) => { _paged = c; _order = o; _page = p; _pageSize = s; return page; });
			return factory;
		}

		private static QIHelpDeskImportance importance(long ic, string name)
		{
			return new QIHelpDeskImportance { IC = ic, U = 1, ImportanceName = name, TicketType = 2 };
		}

		[Fact]
		public void LookupPage_GivesTheRequestedPageOfItsTicketTypesImportances_InItsOrderUnlessSortedOtherwise()
		{
			Factories.AddFactory(typeof(IQIHelpDeskImportance), factoryOf<IQIHelpDeskImportance>(12, importance(1, "Low"), importance(2, "High")).Object);
			var list = new List<IQIHelpDeskImportance>();

			int count = new HelpDeskImportances().ReadData(new NameValueCollection { { "act", "rData" }, { "ticketType", "2" } }, list, 10, 2);

			Assert.Equal(12, count);
			Assert.Equal(new[] { "Low", "High" }, list.ConvertAll(i => i.ImportanceName));
			Assert.Equal(2, _page);
			Assert.Equal(10, _pageSize);
			Assert.Equal("Order", _order);
			Assert.Contains("TicketType", _paged.ToString());
			Assert.Equal(_counted.ToString(), _paged.ToString());

			new HelpDeskImportances().ReadData(new NameValueCollection { { "ticketType", "2" }, { "sidx", "ImportanceName" }, { "sord", "desc" } }, list, 10, 1);
			Assert.Equal("ImportanceName desc", _order);
			new HelpDeskImportances().ReadData(new NameValueCollection { { "sidx", "ImportanceName; DROP TABLE x" } }, list, 10, 1);
			Assert.Equal("Order", _order);
		}

		[Fact]
		public void TicketList_WithoutTheTicketListLicence_GivesNoTicketsAndReadsNothing()
		{
			var factory = factoryOf<QIHelpDeskTicket>(5, new QIHelpDeskTicket());
			Factories.AddFactory(typeof(IQIHelpDeskTicket), factory.Object);
			Factories.AddFactory(typeof(QIHelpDeskTicket), factory.Object);
			var list = new System.Collections.ArrayList();

			int count = new HelpDeskTickets().ReadData(new NameValueCollection { { "act", "rData" }, { "Status", "1,2" } }, list, 10, 1);

			Assert.Equal(0, count);
			Assert.Empty(list);
			Assert.Null(_counted);
		}
	}
}
