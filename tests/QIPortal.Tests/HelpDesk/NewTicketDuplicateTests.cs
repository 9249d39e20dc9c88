using System;
using System.Collections.Generic;
using System.Linq;
using FENDANIA.HelpDesk;
using FENDANIA.HelpDesk.Controls;
using FENDANIA.Portal;
using Moq;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// NewTicket's guard against a ticket sent twice: a ticket matching the same device, product, topic, login, subject,
	/// number and date that was registered in the last 5 minutes (or is not yet in the ERP) and whose last description
	/// has the same text is not inserted again. The factories stand in for the database: they give the ticket and
	/// description that match and record what is inserted.
	/// </summary>
	[Collection("EntityServices")]
	public class NewTicketDuplicateTests : HelpDeskTestBase
	{
		internal sealed class NewTicketForm : NewTicket
		{
			public void Save(IQIHelpDeskTicket newTicket, IQIHelpDeskTicketDesc firstDescription)
			{
				ticketDesc = firstDescription;
				saveTicket(newTicket);
			}

			/// <summary>NewTicket's whole save (no form fields, no uploads) in a page of the current request, sent at once.</summary>
			public void SaveNew(IQIHelpDeskTicket newTicket, IQIHelpDeskTicketDesc firstDescription, System.Web.HttpContext request)
			{
				Page = new System.Web.UI.Page();
				System.Web.HttpContext.Current = request;
				// the request a page is given when it runs (Mono's System.Web keeps it in Page._request)
				typeof(System.Web.UI.Page).GetField("_request", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(Page, System.Web.HttpContext.Current.Request);
				ticket = newTicket;
				ticketDesc = firstDescription;
				Assert.True(SaveData(true));
			}
		}

		private readonly List<object> _inserted = new List<object>();
		private QIHelpDeskTicket _existing;
		private string _existingText;
		private Condition _asked;

		public NewTicketDuplicateTests()
		{
			var tickets = new Mock<IEntityFactory>();
			tickets.Setup(f => f.GetEntities<IQIHelpDeskTicket>(It.IsAny<Condition>(), It.IsAny<string>(), It.IsAny<int>()))
				.Returns((Condition c, string o, int n) => { _asked = c; return _existing == null ? new IQIHelpDeskTicket[0] : new IQIHelpDeskTicket[] { _existing }; });
			tickets.Setup(f => f.SaveEntity(It.IsAny<object>())).Callback<object>(e => _inserted.Add(e));
			Factories.AddFactory(typeof(IQIHelpDeskTicket), tickets.Object);
			Factories.AddFactory(typeof(IQIFunction), new Mock<IEntityFactory>().Object);   // no portal functions are stored

			var descs = new Mock<IEntityFactory>();
			descs.Setup(f => f.GetEntities<IQIHelpDeskTicketDesc>(It.IsAny<Condition>(), "Date DESC", It.IsAny<int>()))
				.Returns(() => _existingText == null ? new IQIHelpDeskTicketDesc[0] : new[] { descriptionOf(_existingText) });
			Factories.AddFactory(typeof(IQIHelpDeskTicketDesc), descs.Object);
		}

		private static IQIHelpDeskTicketDesc descriptionOf(string text)
		{
			var desc = new Mock<IQIHelpDeskTicketDesc>();
			desc.SetupGet(d => d.Description).Returns(text);
			return desc.Object;
		}

		private static QIHelpDeskTicket ticket(int u, DateTime registered)
		{
			var t = new QIHelpDeskTicket { LoginIC = 10, LoginU = 1, Subject = "Printer jams", RegistrationDate = registered };
			t["InternalID"] = Guid.NewGuid();
			t.IC = 70;
			t.U = u;
			return t;
		}

		private void save(string text)
		{
			new NewTicketForm().Save(ticket(0, DateTime.Now), descriptionOf(text));
		}

		[Fact]
		public void SameTicketWithTheSameTextWithinFiveMinutes_IsNotInsertedAgain()
		{
			_existing = ticket(1, DateTime.Now.AddMinutes(-3));
			_existingText = "It jams on every page.";

			save("It jams on every page.");

			Assert.Empty(_inserted);
			string where = _asked.ToString();
			Assert.Contains("Subject", where);
			Assert.Contains("DeviceIC", where);
		}

		[Fact]
		public void OtherText_OrAnOlderTicketAlreadyInTheErp_OrNoMatch_IsInserted()
		{
			_existing = ticket(1, DateTime.Now.AddMinutes(-3));
			_existingText = "It jams on every page.";
			save("It jams on the first page only.");

			_existing = ticket(1, DateTime.Now.AddMinutes(-6));
			save("It jams on every page.");

			_existing = null;
			save("It jams on every page.");

			Assert.Equal(3, _inserted.Count);
		}

		[Fact]
		public void TicketNotYetInTheErp_IsADuplicateWhateverItsAge()
		{
			_existing = ticket(0, DateTime.Now.AddHours(-2));
			_existingText = "It jams on every page.";

			save("It jams on every page.");

			Assert.Empty(_inserted);
		}
	}
}
