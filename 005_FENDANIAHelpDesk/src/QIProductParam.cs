using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Parameter of a product that a ticket gives a value for (HelpDeskTicketProductParams). Stored in ProductParams.
	/// </summary>
	public class QIProductParam : QIEntityBase<QIProductParam>, IQIProductParam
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
					"Name",
					"DataType"
				};
			}
		}

		public QIProductParam()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{07FC1827-46D9-400C-A7B8-FCEB9150050D}"); }
		}

		public string Name
		{
			get { return GetPropertyWithNoCheck<string>("Name"); }
			set { SetPropertyWithNoCheck("Name", value); }
		}

		public int DataType
		{
			get { return GetPropertyWithNoCheck<int>("DataType"); }
			set { SetPropertyWithNoCheck("DataType", value); }
		}
	}
}
