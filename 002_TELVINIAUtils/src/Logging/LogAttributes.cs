using System;

namespace TELVINIA.Utils.Logging
{
  /// <summary>
  /// Debug, Trace, TraceDebug and Profile are diagnostic types in addition to the error and
  /// information ones.
  /// </summary>
  public enum LogItemTypes
  {
    Undefined,
    Information,
    Warning,
    Error,
    Exception,
    ExternalError,
    Debug,
    Trace,
    TraceDebug,
    Profile,

    // Other names the callers use for the types above.
    LogUndefined = Undefined,
    Info = Information, Notification = Information, Audit = Information, StringInfo = Information,
    Init = Information, Query = Information, ForceLog = Information, Application = Information,
    LogWarning = Warning, PortalWarning = Warning, Inaccurateness = Warning, Security = Warning, SecurityAuditFailure = Warning,
    // A name kept for backward compatibility that no longer resolves (e.g. a filter attribute that maps to no column).
    Backward = Warning,
    LogError = Error, Critical = Error, CriticalError = Error, UnknownError = Error, ProcessError = Error, Failure = Error,
    ServerError = Exception,
    LogDebug = Debug, FullDebug = Debug,
    InternalDebugLog = TraceDebug,
    ProfileLog = Profile
  }

  /// <summary>
  /// Ordered from least to most output, so the levels can be compared by their numeric value.
  /// </summary>
  public enum LogLevel
  {
    ExceptionOnly,
    Basic,
    Extended,

    Limited = Basic,
    Detail = Extended
  }
}
