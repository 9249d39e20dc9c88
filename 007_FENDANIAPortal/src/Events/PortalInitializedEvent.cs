/*
 * Event carrying its sender and the XML configuration document it was raised with, exposed
 * read-only through ConfigDocument.
 */
using System.Xml;

namespace FENDANIA.Portal.Events
{
    public class PortalInitializedEvent : TELVINIA.Utils.Events.AppEventBase, IPortalInitializedEvent
    {
		private XmlDocument _configDoc;

        public PortalInitializedEvent(object sender, XmlDocument configDocument)
            : base(sender)
        {
			_configDoc = configDocument;
        }

        public XmlDocument ConfigDocument { get { return _configDoc; } }
    }
}
