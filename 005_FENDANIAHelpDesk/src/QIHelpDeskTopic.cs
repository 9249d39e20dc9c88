using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Topic of a ticket. Stored in HelpDeskTopics.
	/// </summary>
	public class QIHelpDeskTopic : QIEntityBase<QIHelpDeskTopic>, IQIHelpDeskTopic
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
					"TopicName"
				};
			}
		}

		public QIHelpDeskTopic()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{F8D8205A-C6DA-44B7-BAA7-7720B12E6734}"); }
		}

		public string TopicName
		{
			get { return GetPropertyWithNoCheck<string>("TopicName"); }
			set { SetPropertyWithNoCheck("TopicName", value); }
		}
	}
}
