/*
 * Wraps a QIGoodsDADefinition in an application event, storing the same definition as the base
 * Sender and in a private field that AttributeDefinition exposes read-only.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Shop {
    public class GoodsDistingAttrValueChangedEvent : AppEventBase, IGoodsDistingAttrValueChangedEvent {
        private QIGoodsDADefinition _attributeDefinition;
        
        public GoodsDistingAttrValueChangedEvent(QIGoodsDADefinition attributeDefinition) {
            Sender = attributeDefinition;
            _attributeDefinition = attributeDefinition;
        }

        public QIGoodsDADefinition AttributeDefinition
        {
            get { return _attributeDefinition; }
        }
    }
}
