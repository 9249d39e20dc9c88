/*
 * A sync event that gives the sync name, an order number and a method type, with an XmlElement
 * under ImportElement.
 */
using System.Xml;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface ISyncEvent : IAppEvent
    {
        string SyncName { get; }
        int OrderNumber { get; }
        string SyncMethodType { get; }
        XmlElement ImportElement { get; }
    }
}
