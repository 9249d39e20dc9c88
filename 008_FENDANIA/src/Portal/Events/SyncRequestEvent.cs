/*
 * Carries a synchronization request as an event: the constructor stores the sender, name, method
 * code, priority, request text and queue order number once, and read-only properties return them
 * unchanged afterwards. The string indexer holds no data, so readers must use the typed
 * properties.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	/// Событие запроса синхронизации.
	/// </summary>
	public class SyncRequestEvent : ISyncRequestEvent
	{
		#region fields

		object _sender;
		string _name;
		int _method;
		int _queueOrderNumber;
		string _request;
		int _priority;

		#endregion fields

		#region ctor

		/// <summary>
		/// Создание события запроса синхронизации.
		/// </summary>
		/// <param name="sender"><see cref="IAppEvent.Sender"/></param>
		public SyncRequestEvent(object sender, string name, int method, int priority, string request, int queueOrderNumber)
		{
			// The constructor takes priority before request and queueOrderNumber last, so callers
			// passing positional integers must follow that order and not the field order.
			_sender = sender;
			_name = name;
			_method = method;
			_priority = priority;
			_request = request;
			_queueOrderNumber = queueOrderNumber;
		}

		#endregion ctor

		#region IAppEvent

		/// <summary><see cref="IAppEvent.Sender"/></summary>
		public object Sender { get { return _sender; } }

		/// <summary><see cref="ISyncRequestEvent.Name"/></summary>
		public string Name { get { return _name; } }

		/// <summary><see cref="ISyncRequestEvent.Method"/></summary>
		public int Method { get { return _method; } }

		/// <summary><see cref="ISyncRequestEvent.Priority"/></summary>
		public int Priority { get { return _priority; } }

		/// <summary><see cref="ISyncRequestEvent.Request"/></summary>
		public string Request { get { return _request; } }

		/// <summary><see cref="ISyncRequestEvent.QueueOrderNumber"/></summary>
		public int QueueOrderNumber { get { return _queueOrderNumber; } }

		/// <summary><see cref="IAppEvent.Item"/></summary>
		public object this[string paramName]
		{
			// Every parameter name reads as null and writes are discarded, so no value can be
			// fetched or attached by name.
			get { return null; }
			set { }
		}

		#endregion IAppEvent
	}
}
