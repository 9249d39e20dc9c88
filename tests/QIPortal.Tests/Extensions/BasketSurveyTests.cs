using System;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;
using Moq;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using Xunit;
using Survey = TELVINIA.QIPortal.Extensions.BasketSurvey.Controller;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// The basket survey's answers (kept by the portal persistence in qi_UserSettings) follow the order through its
	/// events: moved to the order when it is completed, appended to the order document sent to the ERP, dropped once
	/// the order is synchronized.
	/// </summary>
	[Collection("EntityServices")]
	public class BasketSurveyTests
	{
		public BasketSurveyTests()
		{
			PortalServices.Start();
		}

		private static T orderEvent<T>(string orderId, XmlDocument document = null) where T : class, IOrderEvent
		{
			var order = new Mock<IOrder>();
			order.Setup(o => o.InternalID).Returns(orderId);
			var ev = new Mock<T>();
			ev.Setup(e => e.Order).Returns(order.Object);
			if (document != null) ev.As<IBeforeOrderSyncEvent>().Setup(e => e.OrderDocument).Returns(document);
			return ev.Object;
		}

		private static XmlDocument syncDocument()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<NewOrder><Items/></NewOrder>");
			PortalController.Events.Invoke(orderEvent<IBeforeOrderSyncEvent>("ORD-7", doc));
			return doc;
		}

		[Fact]
		public void AnswersMoveToTheCompletedOrder_GoWithItsSyncDocument_AndAreDroppedOnceSynchronized()
		{
			Survey survey = Survey.Instance;
			survey.SetSurveyData(null, "<Surveys><Answer Question=\"Q1\">Gift wrap</Answer></Surveys>");

			PortalController.Events.Invoke(orderEvent<IBeforeOrderCompletedEvent>("ORD-7"));

			Assert.Null(survey.GetSurveyData(null));
			Assert.Equal("Gift wrap", syncDocument().SelectSingleNode("/NewOrder/Surveys/Answer[@Question='Q1']")?.InnerText);

			PortalController.Events.Invoke(orderEvent<IOrderSynchronizedEvent>("ORD-7"));

			Assert.Null(survey.GetSurveyData("ORD-7"));
			Assert.Null(syncDocument().SelectSingleNode("/NewOrder/Surveys"));
		}

		[Fact]
		public void OrderWithoutAnswers_SyncDocumentStaysAsItIs()
		{
			Survey.Instance.SetSurveyData(null, null);
			PortalController.Events.Invoke(orderEvent<IBeforeOrderCompletedEvent>("ORD-7"));

			Assert.Equal("<NewOrder><Items /></NewOrder>", syncDocument().OuterXml);
		}
	}
}
