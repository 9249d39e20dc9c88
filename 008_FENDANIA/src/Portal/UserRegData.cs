/*
 * Wraps a user together with the organization, shipping address and person details held in the
 * user's registration XML. The constructor asks the application service container for the
 * registrations controller, which fills those objects from the XML. UpdateXml asks the same
 * controller to rebuild the XML from them and stores it on the user. Without a registered
 * controller the details stay null and UpdateXml changes nothing.
 */
using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using System.Security;
using System.Security.Principal;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Extended user data.
	/// </summary>
	public class UserRegData
	{
		#region Data

		private IQIUser _user = null;
		private IOrganization _organization = null;
		private IOrganization _shippingAddress = null;
		private IPerson _person = null;

		#endregion

		#region Constructors

		public UserRegData(IQIUser user)
		{
			_user = user;
			IUser qiUser = _user;
			IQIRegistrationsController iRegCtrl = ServiceContainer.ApplicationServiceContainer.GetService<IQIRegistrationsController>();
			// The fields are passed by reference so the controller can create or replace them.
			if (iRegCtrl != null)
				iRegCtrl.UpdateRegistrationFromXml(user.XMLRegistrationData, ref qiUser, ref _organization, ref _shippingAddress, ref _person);
	}

		#endregion

		#region Public methods

		public IQIUser User
		{
			get { return _user; }
		}

		public IQIOrganization Organization
		{
			// These return null if the controller supplied objects that do not implement the
			// FENDANIA interfaces.
			get { return _organization as IQIOrganization; }
		}

		public IQIOrganization ShippingAddress
		{
			get { return _shippingAddress as IQIOrganization; }
		}

		public IQIPerson Person
		{
			get { return _person as IQIPerson; }
		}

		public void UpdateXml()
		{
			IQIRegistrationsController iRegCtrl = ServiceContainer.ApplicationServiceContainer.GetService<IQIRegistrationsController>();
			if (iRegCtrl != null)
				_user["XMLRegistrationData"] = iRegCtrl.GetRegistrationXml(_user, _organization, _shippingAddress, _person);
		}

		#endregion
	}
}
