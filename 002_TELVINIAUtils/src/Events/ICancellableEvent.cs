namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Úkolem rozhraní je zajistit možnost zrušení události.
  /// </summary>
  public interface ICancellableEvent
  {
    /// <summary>
    /// Handlers set this to true to stop the action the event announces.
    /// </summary>
    bool Cancel {get; set; }
  }
}
