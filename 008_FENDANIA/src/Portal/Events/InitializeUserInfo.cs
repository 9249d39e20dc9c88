/*
 * Event carrying the user being initialized, with optional extra parameters handed to the base
 * event.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
	public class InitializeUserInfo : AppEventBase, IInitializeUserInfo
	{
		public InitializeUserInfo(object sender, IUser user)
			: this(sender, user, null)
		{
		}

		private IUser _user = null;
		public InitializeUserInfo(object sender, IUser user, IDictionary<String, object> @params) : base(sender, @params)
		{
			_user = user;
		}

		public IUser User
		{
			get 
			{
				return _user;
			}
		}

		/// <summary>
		/// The "user" key is matched case-insensitively for both get and set. Assigning a value
		/// that is not an IUser stores null because of the as cast.
		/// </summary>
		public override object this[string paramName]
		{
			get
			{
				if ("user".Equals(paramName, StringComparison.InvariantCultureIgnoreCase))
					return _user;
				else
					return base[paramName];
			}
			set
			{
				if ("user".Equals(paramName, StringComparison.InvariantCultureIgnoreCase))
					_user = value as IUser;
				else
					base[paramName] = value;
			}
		}
	}
}
