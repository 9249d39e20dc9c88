namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Specifikuje rozhraní aplikační události, pro kterou je definován název.
  /// </summary>
  /// <remarks>
  /// <para>Událost může být identifikována pomocí jména <c>EventName</c> nebo
  /// klíče <c>Key</c>.</para>
  /// </remarks>
  public interface INamedAppEvent : IAppEvent
  {
    /// <summary>
    /// Lets the event be identified by name instead of by a Key object.
    /// </summary>
    string EventName {get;}
  }
}
