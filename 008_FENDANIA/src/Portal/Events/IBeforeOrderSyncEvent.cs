/*
 * An order event that handlers can cancel, exposing the order as an XmlDocument.
 */
using System.Xml;
using TELVINIA.Utils.Events;


namespace FENDANIA.Portal.Events
{
    public interface IBeforeOrderSyncEvent : IOrderEvent, ICancellableEvent
    {
        XmlDocument OrderDocument { get; }
    }
}
