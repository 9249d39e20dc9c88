namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Represents an object that supports suspending and resuming of its bindings.
  /// </summary>
  public interface ISupportSuspendBinding
  {
    /// <summary>
    /// Calls are expected in pairs, each SuspendBinding followed by a ResumeBinding.
    /// </summary>
    void SuspendBinding();
    void ResumeBinding();
  }
}
