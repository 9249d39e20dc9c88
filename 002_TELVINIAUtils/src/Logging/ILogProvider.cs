using System;
using System.Collections.Generic;

namespace TELVINIA.Utils.Logging
{
  /// <summary>
  /// Specifies the methods that must be exported by all log servers.
  /// </summary>
  public interface ILogProvider
  {
    /// <param name="login">Unique login name (Windows domain account for example at the <c>Desktop</c> application)</param>
    /// <param name="sessionID">Unique login session identifier</param>
    /// <param name="functionName">Source where this log is written</param>
    /// <param name="correlationID"></param>
    /// <param name="message"></param>
    /// <param name="stackTrace"></param>
    void LogUndefined(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);


    /// <summary>
    /// All Log* methods share the same login, session, function and correlation arguments; the
    /// correlation ID ties together entries of one operation.
    /// </summary>
    void LogInformation(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);

    void LogWarning(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);

    void LogError(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);
    /// <summary>
    /// Takes the exception itself, so the message and stack trace come from it rather than from
    /// separate arguments.
    /// </summary>
    void LogException(Exception exception, string login, string sessionID,
                      string functionName, string correlationID);
    void LogException(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);

    void LogExternalError(string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);

    /// <summary>
    /// Generic form where the type comes from the caller; customData attaches extra key-value
    /// pairs.
    /// </summary>
    void LogItem(LogItemTypes type, string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace);

    void LogItem(LogItemTypes type, string login, string sessionID,
                      string functionName, string correlationID,
                      string message, string stackTrace, IDictionary<string, object> customData);

    /// <summary>
    /// Writes a prepared item, including its AllwaysWriteToLog flag and custom data.
    /// </summary>
    void LogItem(ILogItem item);
  }
}
