namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Enumeration of concurrency checking options
  /// </summary>
  public enum ConcurrencyOptions
  {
    /// <summary>
    /// Selects how conflicting concurrent updates are handled, from no check at all up to rolling
    /// everything back.
    /// </summary>
    NoChecking,
    IgnoreConflicts, 
    RollbackAll
  }
}
