using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Version of a product (ProductIC/U). Stored in HelpDeskProductVersions.
	/// </summary>
	public class QIHelpDeskProductVersion : QIEntityBase<QIHelpDeskProductVersion>, IQIHelpDeskProductVersion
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
					"ProductIC",
					"ProductU",
					"Version"
				};
			}
		}

		public QIHelpDeskProductVersion()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{9689DE1C-541A-4DDF-BC65-853D41D8C7E1}"); }
		}

		public long ProductIC
		{
			get { return GetPropertyWithNoCheck<long>("ProductIC"); }
			set { SetPropertyWithNoCheck("ProductIC", value); }
		}

		public int ProductU
		{
			get { return GetPropertyWithNoCheck<int>("ProductU"); }
			set { SetPropertyWithNoCheck("ProductU", value); }
		}

		public string Version
		{
			get { return GetPropertyWithNoCheck<string>("Version"); }
			set { SetPropertyWithNoCheck("Version", value); }
		}
	}
}
