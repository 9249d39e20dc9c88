/*
 * Describes one log entry: its type, date, source function, correlation id, message, stack trace,
 * login and session. It also has a write flag and a get-only custom data dictionary.
 */
using System;
using System.Collections.Generic;

namespace TELVINIA.Utils.Logging
{
  /// <summary>
  /// Specify one log item
  /// </summary>
  public interface ILogItem
  {
    bool AllwaysWriteToLog { get; set; }
    DateTime Date { get; set; }
    LogItemTypes LogType { get; set; }
    string FunctionName { get; set; }
    string CorrelationID { get; set; }
    string MessageText { get; set; }
    string StackTrace { get; set; }
    string Login { get; set; }
    string SessionID { get; set; }
    IDictionary<string, object> CustomData { get; }
  }
}
