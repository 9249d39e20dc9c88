/*
 * A person entity that adds a separate recipient name and address, a SendInfoApproval integer, and
 * IC/U links for the person's country and the recipient's country. Every member declared here is
 * read-only.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{	
	public interface IQIPerson : IPerson, IEntity, ICloneable, INotifyPropertyChanged, IQIEntity
	{
		string RecipientName { get; }

		string RecipientStreet { get; }

		string RecipientCity { get;}

		string RecipientZIPCode { get;}

		string RecipientCountry { get;}

		int SendInfoApproval { get; }

		long CountryIC { get; }

		int CountryU { get; }

		long RecipientCountryIC { get; }

		int RecipientCountryU { get; }

	}
}
