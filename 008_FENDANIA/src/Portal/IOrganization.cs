/*
 * A read-only organization record with name, code, VAT and registration numbers, a street address
 * and a dealer category name. It can be cloned and raises property-change notifications.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{	
	public interface IOrganization : IEntity, ICloneable, INotifyPropertyChanged
	{
		string OrganizationName { get; }

		string OrganizationCode { get; }

		string VATNumber { get; }

		string RegNumber { get; }

		string Street { get; }

		string HouseNumber { get; }

		string City { get; }

		string ZIPCode { get; }

		string District { get; }

		string Country { get; }

		string DealerCategoryName { get; }
	}
}
