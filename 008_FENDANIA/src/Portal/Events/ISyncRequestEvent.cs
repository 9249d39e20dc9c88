/*
 * A sync request event with a name, an integer method and priority, request text and a queue order
 * number.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface ISyncRequestEvent : IAppEvent
    { 
        string Name { get; }
        int Method { get; }
        int Priority { get; }
        string Request { get; }
        int QueueOrderNumber { get; }
    }
}
