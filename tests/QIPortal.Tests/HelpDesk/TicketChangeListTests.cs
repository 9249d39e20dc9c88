using System.Xml.Linq;
using FENDANIA.HelpDesk;
using TELVINIA.Utils.Collections;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// Edits of a stored ticket go to its change list (XMLTicketData), which the ERP sender sends; the stored
	/// columns keep the values as loaded.
	/// </summary>
	[Collection("EntityServices")]
	public class TicketChangeListTests : HelpDeskTestBase
	{
		private QIHelpDeskTicket loadedTicket()
		{
			var row = new NameObjectCollection();
			row.Add("IC", 7L);
			row.Add("U", 1);
			row.Add("Subject", "Printer");
			row.Add("TicketStatus", 2);
			row.Add("ProcessStatus", 2);
			var ticket = new QIHelpDeskTicket();
			ticket.Initialize(row);
			return ticket;
		}

		[Fact]
		public void EditOfAStoredTicket_IsRecordedWithItsOriginalValue_AndMarksTheTicketForSending()
		{
			QIHelpDeskTicket ticket = loadedTicket();
			Assert.Null(ticket.XMLTicketData);

			ticket.Subject = "Printer jams";

			Assert.Equal("Printer jams", ticket.Subject);
			Assert.True(ticket.IsPropertyModified("Subject"));
			Assert.Equal(0, ticket.ProcessStatus);
			XElement subject = XElement.Parse(ticket.XMLTicketData).Element("Subject");
			Assert.Equal("Printer jams", subject.Value);
			Assert.Equal("Printer", (string)subject.Attribute("OriginalValue"));
			Assert.Null(XElement.Parse(ticket.XMLTicketData).Element("TicketStatus"));
		}

		[Fact]
		public void ChangeListStoredWithTheTicket_IsReadBackOverTheLoadedValues_AndClearedByAnEmptyOne()
		{
			QIHelpDeskTicket edited = loadedTicket();
			edited.TicketStatus = 6;
			string xml = edited.XMLTicketData;

			var row = new NameObjectCollection();
			row.Add("IC", 7L);
			row.Add("U", 1);
			row.Add("TicketStatus", 2);
			row.Add("XMLTicketData", xml);
			var reloaded = new QIHelpDeskTicket();
			reloaded.Initialize(row);

			Assert.Equal(6, reloaded.TicketStatus);
			reloaded.XMLTicketData = null;
			Assert.Equal(2, reloaded.TicketStatus);
		}
	}
}
