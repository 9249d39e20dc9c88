/*
 * The base user contract: login, names, password, active and login-type integers, and an anonymity
 * flag, plus methods to check a password and to log out.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{
	public interface IUser : IEntity, ICloneable, INotifyPropertyChanged
	{
		object OrganizationID {get;}
		string Login {get;}
		string FirstName {get;}
		string LastName {get;}
		string Password {get;}
		int Active {get;}
		int LoginType {get;}
		bool IsAnonymous {get;}
		bool ValidatePassword(string password);
		void DoLogout();
	}
}
