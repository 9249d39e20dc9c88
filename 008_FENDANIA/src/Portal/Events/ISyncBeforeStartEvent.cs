using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// Raised before a synchronisation starts; a handler sets Cancel to skip it.
    /// </summary>
    public interface ISyncBeforeStartEvent : ISyncEvent, ICancellableEvent
    {
    }
}
