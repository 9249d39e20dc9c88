using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Device of an organization (and its recipient); its product is ProductIC/U or, when empty, the product representative. Stored in HelpDeskDevices.
	/// </summary>
	public class QIHelpDeskDevice : QIEntityBase<QIHelpDeskDevice>, IQIHelpDeskDevice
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
					"OrganizationIC",
					"OrganizationU",
					"RecipientIC",
					"RecipientU",
					"ProductIC",
					"ProductU",
					"DeviceName",
					"SerialNumber",
					"ReferenceNumber",
					"BatchNumber",
					"ProductRepresentativeIC",
					"ProductRepresentativeU"
				};
			}
		}

		public QIHelpDeskDevice()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{46753345-6690-4858-8ACF-E9AE6CD51F48}"); }
		}

		public long OrganizationIC
		{
			get { return GetPropertyWithNoCheck<long>("OrganizationIC"); }
			set { SetPropertyWithNoCheck("OrganizationIC", value); }
		}

		public int OrganizationU
		{
			get { return GetPropertyWithNoCheck<int>("OrganizationU"); }
			set { SetPropertyWithNoCheck("OrganizationU", value); }
		}

		public long RecipientIC
		{
			get { return GetPropertyWithNoCheck<long>("RecipientIC"); }
			set { SetPropertyWithNoCheck("RecipientIC", value); }
		}

		public int RecipientU
		{
			get { return GetPropertyWithNoCheck<int>("RecipientU"); }
			set { SetPropertyWithNoCheck("RecipientU", value); }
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

		public string DeviceName
		{
			get { return GetPropertyWithNoCheck<string>("DeviceName"); }
			set { SetPropertyWithNoCheck("DeviceName", value); }
		}

		public string SerialNumber
		{
			get { return GetPropertyWithNoCheck<string>("SerialNumber"); }
			set { SetPropertyWithNoCheck("SerialNumber", value); }
		}

		public string ReferenceNumber
		{
			get { return GetPropertyWithNoCheck<string>("ReferenceNumber"); }
			set { SetPropertyWithNoCheck("ReferenceNumber", value); }
		}

		public string BatchNumber
		{
			get { return GetPropertyWithNoCheck<string>("BatchNumber"); }
			set { SetPropertyWithNoCheck("BatchNumber", value); }
		}

		public long ProductRepresentativeIC
		{
			get { return GetPropertyWithNoCheck<long>("ProductRepresentativeIC"); }
			set { SetPropertyWithNoCheck("ProductRepresentativeIC", value); }
		}

		public int ProductRepresentativeU
		{
			get { return GetPropertyWithNoCheck<int>("ProductRepresentativeU"); }
			set { SetPropertyWithNoCheck("ProductRepresentativeU", value); }
		}
	}
}
