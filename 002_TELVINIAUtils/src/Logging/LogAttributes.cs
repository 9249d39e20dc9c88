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
    Profile
  }

  /// <summary>
  /// Ordered from least to most output, so the levels can be compared by their numeric value.
  /// </summary>
  public enum LogLevel
  {
    ExceptionOnly,
    Basic,
    Extended
  }
}
