/*
 * A static facade that forwards each log call, with its login, session, function, correlation and
 * message fields, to an ILogProvider resolved from ServiceContainer at the moment of the call.
 * Nothing is cached, so a provider registered or replaced after startup is used by the next call.
 * When no provider can be found, every method returns without logging and without throwing.
 */
using System;

namespace TELVINIA.Utils.Logging
{
    /// <summary>
    /// Статический класс, позволяющий абстрагировать вызываемый код от способа ведения лога. В зависимости от абстракции - должен быть зарегистрирован провайдер.
    /// </summary>
    public static class Logger
    {
        public static void LogUndefined(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            // All arguments pass through unchanged; any exception thrown by the provider itself is
            // not caught here and reaches the caller.
            if (provider != null) provider.LogUndefined(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        public static void LogInformation(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogInformation(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        public static void LogWarning(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogWarning(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        public static void LogError(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogError(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        /// <summary>
        /// Passes the Exception object itself to the provider, with no separate message or
        /// stackTrace argument; the overload below takes those as strings instead.
        /// </summary>
        public static void LogException(Exception exception, string login, string sessionID, string functionName, string correlationID)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogException(exception, login, sessionID, functionName, correlationID);
        }

        public static void LogException(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogException(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        public static void LogExternalError(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogExternalError(login, sessionID, functionName, correlationID, message, stackTrace);
        }

        /// <summary>
        /// The caller picks the level through LogItemTypes instead of by method name, which suits
        /// code that chooses the level at run time.
        /// </summary>
        public static void LogItem(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace);
        }

        /// <summary>
        /// Hands a prebuilt ILogItem to the provider as is.
        /// </summary>
        public static void LogItem(ILogItem item)
        {
            var provider = getLogProvider();
            if (provider != null) provider.LogItem(item);
        }

        private static ILogProvider getLogProvider()
        {
            // The application container wins whenever it exists: the common container is consulted
            // only when ApplicationServiceContainer is null, not when it merely has no
            // ILogProvider registered, in which case its GetService result is returned as is.
            if (ServiceContainer.ApplicationServiceContainer != null)
                return ServiceContainer.ApplicationServiceContainer.GetService<ILogProvider>();
            else if (ServiceContainer.CommonServiceContainer != null)
                return ServiceContainer.CommonServiceContainer.GetService<ILogProvider>();

            return null;
        }
    }
}
