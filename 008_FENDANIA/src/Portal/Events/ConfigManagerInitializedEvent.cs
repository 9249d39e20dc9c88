/*
 * Wraps a configuration manager and the object that raised the notification; both are set once in
 * the constructor and read back unchanged, while the ticket and the named-parameter lookup carry
 * no data.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal.Events
{
	public class ConfigManagerInitializedEvent : IConfigManagerInitializedEvent
	{
		private object _sender = null;
		private IConfigManager _configManager = null;

		public ConfigManagerInitializedEvent(object sender, IConfigManager configManager)
		{
			_sender = sender;
			_configManager = configManager;
		}

		#region IAppEvent Members

		public object Sender
		{
			get
			{
				return _sender;
			}
		}

		public IInstanceTicket Ticket
		{
			get
			{
                return null;
			}
		}

		public object this[string paramName]
		{
			get
			{
				// Any name yields null, and assignments are discarded.
				return null;
			}
			set
			{
			}
		}

		#endregion

		#region IConfigManagerInitializedEvent Members

		public IConfigManager ConfigManager
		{
			get
			{
				return _configManager;
			}
		}

		#endregion
	}
}
