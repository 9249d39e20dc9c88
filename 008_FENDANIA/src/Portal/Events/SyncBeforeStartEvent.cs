using TELVINIA.Utils.Events;
using System.Xml;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	/// Указывает, перед стартом задаче синхронихации
	/// </summary>
	public class SyncBeforeStartEvent : AppEventBase, ISyncBeforeStartEvent
	{
		#region fields

		string _syncName;
		int _orderNumber;
		string _syncMethodType;
		XmlElement _importElement;

		#endregion fields

		#region ctor

		/// <summary>
		/// Создание события. Указывает, что запущена синхронизация.
		/// </summary>
		/// <param name="sender"><see cref="IAppEvent.Sender"/></param>
		public SyncBeforeStartEvent(object sender, string syncName, int orderNumber, string syncMethodType)
			: this(sender, syncName, orderNumber, syncMethodType, null) { }

		/// <summary>
		/// Создание события. Указывает, что запущена синхронизация.
		/// </summary>
		/// <param name="sender"><see cref="IAppEvent.Sender"/></param>
		public SyncBeforeStartEvent(object sender, string syncName, int orderNumber, string syncMethodType, XmlElement importElement)
			: base(sender)
		{
			_syncName = syncName;
			_orderNumber = orderNumber;
			_syncMethodType = syncMethodType;
			// ImportElement stays null when the four-argument constructor is used, so readers must
			// allow for null.
			_importElement = importElement;
		}

		#endregion ctor

		#region IAppEvent

		/// <summary><see cref="IAppEvent.Item"/></summary>
		public override object this[string paramName]
		{
			get
			{
				// Only these four names are read from this event's fields. Any other name,
				// including null, falls through to the base indexer.
				switch (paramName)
				{
					case "SyncName": return SyncName;
					case "OrderNumber": return OrderNumber;
					case "SyncMethodType": return SyncMethodType;
					case "ImportElement": return ImportElement;
					default: return base[paramName];
				}
			}
			// Writes always go to the base indexer. Writing one of the four names above therefore
			// changes neither its property nor what this getter returns for it.
			set { base[paramName] = value; }
		}

		#endregion IAppEvent

		#region ISyncEvent

		/// <summary><see cref="ISyncEvent.SyncName"/></summary>
		public string SyncName { get { return _syncName; } }

		/// <summary><see cref="ISyncEvent.OrderNumber"/></summary>
		public int OrderNumber { get { return _orderNumber; } }

		/// <summary><see cref="ISyncEvent.SyncMethodType"/></summary>
		public string SyncMethodType { get { return _syncMethodType; } }

		/// <summary><see cref="ISyncEvent.ImportElement"/></summary>
		public XmlElement ImportElement { get { return _importElement; } }

		#endregion ISyncEvent

		#region ISyncBeforeStartEvent

		/// <summary>
		/// Starts false. Any handler may set it, and since it is a plain field the last value
		/// written is the one read afterwards.
		/// </summary>
		bool _cancel = false;
		/// <summary>
		/// Отменить запуск задачи синхронихации
		/// </summary>
		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		#endregion
	}
}
