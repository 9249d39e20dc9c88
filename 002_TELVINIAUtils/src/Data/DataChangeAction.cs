namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Specify how the local data were changed.
  /// </summary>
  public enum DataChangeAction
  {
    /// <summary>
    /// A new data object was inserted.
    /// </summary>
    New,
    /// <summary>
    /// The current data object was modified.
    /// </summary>
    Modified,
    /// <summary>
    /// The current data object has been removed.
    /// </summary>
    Removed,
    /// <summary>
    /// All objects has been removed.
    /// </summary>
    RemovedAll
  }
}
