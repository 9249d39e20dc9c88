using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Service contract of an organization (and its recipient), offered on the ticket as Contract. Stored in HelpDeskContracts.
	/// </summary>
	public class QIHelpDeskContract : QIEntityBase<QIHelpDeskContract>, IQIHelpDeskContract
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
					"ContractNumber",
					"ContractSubject",
					"ContractSignatureDate",
					"ForeignContractNumber"
				};
			}
		}

		public QIHelpDeskContract()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{52D8D9E5-F701-41CF-92B5-515E08E3F932}"); }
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

		public string ContractNumber
		{
			get { return GetPropertyWithNoCheck<string>("ContractNumber"); }
			set { SetPropertyWithNoCheck("ContractNumber", value); }
		}

		public string ContractSubject
		{
			get { return GetPropertyWithNoCheck<string>("ContractSubject"); }
			set { SetPropertyWithNoCheck("ContractSubject", value); }
		}

		public DateTime ContractSignatureDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("ContractSignatureDate"); }
			set { SetPropertyWithNoCheck("ContractSignatureDate", value); }
		}

		public string ForeignContractNumber
		{
			get { return GetPropertyWithNoCheck<string>("ForeignContractNumber"); }
			set { SetPropertyWithNoCheck("ForeignContractNumber", value); }
		}
	}
}
