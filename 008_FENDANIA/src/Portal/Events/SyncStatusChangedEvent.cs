/*
 * An application event that reports a sync step. It carries a sync name, an order number, a method
 * type, a process status and an optional XML import element. These values are fixed by the
 * constructor. They can be read through typed properties or through the string indexer, which
 * answers these five names and hands any other name to the base event.
 */
using System.Xml;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events {
    public class SyncStatusChangedEvent: AppEventBase, ISyncStatusChangedEvent {

        private string _syncName;
        private int _orderNumber;
        private string _syncMethodType;
        private int _processStatus;
        private XmlElement _importElement;

        /// <summary>
        /// Leaves ImportElement null; neither constructor passes a parameter dictionary to the
        /// base.
        /// </summary>
        public SyncStatusChangedEvent(object sender, string syncName, int orderNumber, string syncMethodType, int processStatus) :
            this(sender, syncName, orderNumber, syncMethodType, processStatus, null) {
        }

        public SyncStatusChangedEvent(object sender, string syncName, int orderNumber, string syncMethodType, int processStatus,
        XmlElement importElement): base(sender) {
            _syncName = syncName;
            _orderNumber = orderNumber;
            _syncMethodType = syncMethodType;
            _processStatus = processStatus;
            _importElement = importElement;
        }

        /// <summary>
        /// Getting "ProcessStatus" returns the stored field as a boxed int, while an unlisted name
        /// such as "Foo" falls through to base["Foo"].
        /// </summary>
        public override object this[string paramName] 
        {
            get{
                switch (paramName) {
                    case "SyncName":
                        return SyncName;
                    case "OrderNumber":
                        return OrderNumber;
                    case "SyncMethodType":
                        return SyncMethodType;
                    case "ProcessStatus":
                        return ProcessStatus;
                    case "ImportElement":
                        return ImportElement;
                    default:
                        return base[paramName];
                }
            }

            // Setting always goes to the base. So after this["SyncName"] = "x", reading
            // this["SyncName"] still returns the constructor's value, not "x".
            set {
                base[paramName] = value;
            }
        }

        public string SyncName => _syncName;

        public int OrderNumber => _orderNumber;

        public string SyncMethodType => _syncMethodType;

        public XmlElement ImportElement => _importElement;

        public int ProcessStatus => _processStatus;

    }

}
