using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Importance level of a ticket, offered per ticket type in its Order. Stored in HelpDeskImportances.
	/// </summary>
	public class QIHelpDeskImportance : QIEntityBase<QIHelpDeskImportance>, IQIHelpDeskImportance
	{
		/// <summary>
		/// Columns of the entity besides IC, U and LastUpdate; a new array on every read.
		/// </summary>
		public static string[] EntityProperties
		{
			get
			{
				return new string[]
				{
					"ImportanceName",
					"TicketType",
					"Order"
				};
			}
		}

		public QIHelpDeskImportance()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{7538A857-F6B0-4494-99B9-5153FC98C172}"); }
		}

		public string ImportanceName
		{
			get { return GetPropertyWithNoCheck<string>("ImportanceName"); }
			set { SetPropertyWithNoCheck("ImportanceName", value); }
		}

		public int TicketType
		{
			get { return GetPropertyWithNoCheck<int>("TicketType"); }
			set { SetPropertyWithNoCheck("TicketType", value); }
		}

		public int Order
		{
			get { return GetPropertyWithNoCheck<int>("Order"); }
			set { SetPropertyWithNoCheck("Order", value); }
		}
	}
}
