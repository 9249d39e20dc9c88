/*
 * Authentication and logout events. UserAuthenticatedEvent keeps the user, the ticket and a
 * separate login value, while the logout events carry only the ticket.
 */
using System;
using TELVINIA.Utils.Events;

using TELVINIA.Utils.Web;

namespace FENDANIA.Portal.Events
{
	public class UserAuthenticatedEvent : AppEventBase, IUserAuthenticatedEvent
	{
		private String _login;

		/// <summary>
		/// Takes no sender, so the base event is built through its parameterless constructor.
		/// </summary>
		public UserAuthenticatedEvent(object sender, IUser user, IInstanceTicket ticket)			
		{
			this.Ticket = ticket;
			this.User = user;
			this._login = (user != null) ? user.Login : (string)null;
		}

		public IUser User { get; private set;  }
		public String Login
		{
			// The user's own login wins. The stored _login, including one written through the
			// indexer, is returned only when User is null.
			get { return (this.User != null) ? this.User.Login : _login; }
		}

		public override object this[string paramName]
		{
			get
			{
				if ("Login".Equals(paramName))
					return this.Login;
				else
					return base[paramName];
			}
			set
			{
				if ("Login".Equals(paramName))
					_login = value as string;
				else
					base[paramName] = value;
			}
		}

		IInstanceTicket IAppEventInstanceInfo.Ticket
		{
			get { return Ticket; }
		}
	}


	/// <summary>
	/// The logout events expose their ticket through an explicit interface implementation.
	/// </summary>
	public class BeforeUserLogoutEvent : AppEventBase, IBeforeUserLogoutEvent
	{
		public BeforeUserLogoutEvent(IInstanceTicket ticket)
		{
			this.Ticket = ticket;
		}

		IInstanceTicket IAppEventInstanceInfo.Ticket
		{
			get { return base.Ticket; }
		}
	}

	public class AfterUserLogoutEvent : AppEventBase, IAfterUserLogoutEvent
	{
		public AfterUserLogoutEvent(IInstanceTicket ticket)
		{
			this.Ticket = ticket;
		}

		IInstanceTicket IAppEventInstanceInfo.Ticket
		{
			get { return base.Ticket; }
		}
	}
}
