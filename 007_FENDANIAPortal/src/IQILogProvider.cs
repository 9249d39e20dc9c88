/*
 * Extends ILogProvider with ways to log a ready-made QI item or build one from type, login,
 * session, function name, correlation ID, message and stack trace, and to send a batch of items.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Logging;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Specifies an interface for a QILog provider.
	/// </summary>
	public interface IQILogProvider : ILogProvider
	{
		#region Public Members

		void LogItem(IQILogItem item);

		void LogItem(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool internalItem);

		/// <summary>
		/// Same fields as the overload above, plus a dictionary of custom data keyed by name.
		/// </summary>
		void LogItem(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool internalItem, IDictionary<string, object> customData);

		void SendLogItems(IQILogItem[] logItems);

		#endregion Public Members
	}
}
