/*
 * Reports a change of a user's currency: it keeps the sender, an instance ticket, and the old and
 * new currency values, all fixed at construction and exposed through read-only properties. The
 * string indexer stores nothing.
 */
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	/// Событие возникает при изменении валюты пользователем.
	/// </summary>
	public class UserCurrencyChangedEvent : IUserCurrencyChangedEvent, IAppEventInstanceInfo
	{
		object _sender;
		IInstanceTicket _ticket;
		string _originalValue;
		string _newValue;

		/// <summary>
		/// Создание события. Указывает, что изменена валюта пользователя.
		/// </summary>
		/// <param name="sender"><see cref="IAppEvent.Sender"/></param>
		public UserCurrencyChangedEvent(object sender, IInstanceTicket ticket, string originalValue, string newValue)
		{
			_sender = sender;
			_ticket = ticket;
			_originalValue = originalValue;
			_newValue = newValue;
		}

		#region IAppEvent

		/// <summary><see cref="IAppEvent.Sender"/></summary>
		public object Sender { get { return _sender; } }

		#endregion IAppEvent

		#region IAppEventInstanceInfo

		/// <summary>
		/// Returns the ticket passed to the constructor as is, which may be null.
		/// </summary>
		public IInstanceTicket Ticket
		{
			get { return _ticket; }
		}

		#endregion

		#region IAppEvent

		/// <summary><see cref="IAppEvent.Item"/></summary>
		public object this[string paramName]
		{
			// Every lookup by name returns null and assignments are dropped, so the two values are
			// readable only through OriginalValue and NewValue.
			get { return null; }
			set { }
		}

		#endregion IAppEvent

		#region IUserCurrencyChangedEvent

		public string OriginalValue
		{
			get { return _originalValue; }
		}

		public string NewValue
		{
			get { return _newValue; }
		}

		#endregion
	}
}
