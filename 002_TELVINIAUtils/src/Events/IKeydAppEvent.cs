namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Specifikuje rozhraní aplikační události, pro kterou je definován klíč.
  /// </summary>
  /// <remarks>
  /// <para>Událost může být identifikována pomocí jména <c>EventName</c> nebo
  /// klíče <c>Key</c>.</para>
  /// </remarks>
  public interface IKeydAppEvent : IAppEvent
  {
    /// <summary>
    /// Lets the event be identified by a key object instead of by EventName.
    /// </summary>
    object Key {get;}
  }
}
