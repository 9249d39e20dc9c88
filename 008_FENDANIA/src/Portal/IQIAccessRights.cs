/*
 * An access-rights record: an integer rights value for a function name, tied to a login by its
 * LoginIC and LoginU pair.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{	
	public interface IQIAccessRights : IEntity, ICloneable, INotifyPropertyChanged
	{
		long LoginIC {get; set;}
		int LoginU {get; set;}
		string FunctionName {get; set;}
		int AccessRights {get; set;}
	}
}
