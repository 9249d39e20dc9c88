/*
 * Extends ISyncEvent with an integer ProcessStatus, so its handlers also get every sync field.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface ISyncStatusChangedEvent : ISyncEvent
    {
        int ProcessStatus { get; }
    }
}
