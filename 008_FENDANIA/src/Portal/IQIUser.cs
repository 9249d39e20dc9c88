/*
 * A user entity with links to a person, an organization and a next organization as IC/U pairs,
 * along with contact data, a control question, a registration date, registration data and custom
 * data.
 */
using System;

namespace FENDANIA.Portal
{	
	public interface IQIUser : IUser, IQIEntity
	{	
		string UserName {get; set;} 
		long PersonIC {get; set;}
		int PersonU {get; set;}
		long OrganizationIC {get; set;}
		int OrganizationU {get; set;}
		long NextOrganizationIC {get; set;}
		int NextOrganizationU {get; set;}
		int OrganizationAccess {get;}
		string Email {get; set;}
		string Phone {get; set;}
		string MobilePhone {get; set;}
		string ControlQuestion {get; set;}
		/// <summary>
		/// Answer is read-only; ValidateAnswer takes an answer string to check.
		/// </summary>
		string Answer {get;}
		DateTime RegistrationDate {get; set;}
		string XMLRegistrationData {get;}
		int ProcessStatus {get;}
		UserRegData RegistrationData {get;}
		bool ValidateAnswer(string answer);
		IQIOrganization Organization {get;}
		IQIPerson Person {get;}
		bool Equals(IQIUser qiUser);
		string CustomData { get; set; }
	}
}
