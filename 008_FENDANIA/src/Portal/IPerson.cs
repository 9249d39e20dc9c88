/*
 * A read-only person record with name and postal address fields. It can be cloned and raises
 * property-change notifications.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{	
	public interface IPerson : IEntity, ICloneable, INotifyPropertyChanged
	{
		string FirstName { get; }

		string LastName { get; }

		string Street { get; }

		string City { get; }

		string ZIPCode { get; }

		string District { get; }

		string Country { get; }
	}
}
