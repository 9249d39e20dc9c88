/*
 * Represents one shipment service: a shipment method, named by its IC and U pair, with price,
 * dimension and weight limits and an attached goods item. Values live in the EntityBase property
 * store and are read by name without checks. The property list is a static array built on first
 * use. The method entity is fetched lazily through the portal controller.
 */
using System;
using System.Collections.Generic;
using Portal = FENDANIA.Portal;

namespace FENDANIA.Shop {
    public class QIShipmentService : Portal.EntityBase, IQIShipmentService {
        private static string[] _propCache;
        /// <summary>
        /// Built on the first get and cached after that; ShipmentGoodsItem is not among these
        /// names.
        /// </summary>
        public static string[] EntityProperties {
            get {
                if (_propCache == null) {
                    List<string> properties = new List<string>();
                    properties.AddRange(new string[] {"InternalID", "ShipmentMethodIC", "ShipmentMethodU", "ShipmentMethodName", "LimitPrice", "LimitDimension", "LimitWeight"});
                    _propCache = properties.ToArray();
                }
                return _propCache;
            }
        }

        private IQIShipmentMethod _shipmentMethod = null;

        public QIShipmentService() {
            initialize();
        }

        private void initialize() {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        #region Portal.IEntity implementation

        public override Guid ObjectUID => new Guid("{D5CC0F71-9C2A-490e-9126-9EE2DEF5377F}");

        public override ushort ObjectMajorVersion => 1;

        public override ushort ObjectMinorVersion => 0;

		#endregion

		public long ShipmentMethodIC => GetPropertyWithNoCheck<long>("ShipmentMethodIC");

		public int ShipmentMethodU => GetPropertyWithNoCheck<int>("ShipmentMethodU");

		public string ShipmentMethodName => GetPropertyWithNoCheck<string>("ShipmentMethodName");

		/// <summary>
		/// The lookup runs only when ShipmentMethodIC is above zero and nothing is cached yet. A
		/// result that is null or does not implement IQIShipmentMethod leaves the field null, so
		/// the next get tries again.
		/// </summary>
		public IQIShipmentMethod ShipmentMethod {
            get {
                if (_shipmentMethod == null && ShipmentMethodIC > 0) {
                    _shipmentMethod = Portal.PortalController.Entity.GetEntityByICU<IShipmentMethod>(ShipmentMethodIC, ShipmentMethodU) as IQIShipmentMethod;
                }
                return _shipmentMethod;
            }
        }

		public decimal LimitPrice => GetPropertyWithNoCheck<decimal>("LimitPrice");

		public decimal LimitDimension => GetPropertyWithNoCheck<decimal>("LimitDimension");

		public decimal LimitWeight => GetPropertyWithNoCheck<decimal>("LimitWeight");

		public IQIGoods ShipmentGoodsItem => GetPropertyWithNoCheck<IQIGoods>("ShipmentGoodsItem");

		/// <summary>
		/// Accepts ShipmentGoodsItem as this entity's own property even though EntityProperties
		/// omits it, so a factory can set it.
		/// </summary>
		protected override bool HasOwnProperty(string propertyName) {
            if (propertyName.Equals("ShipmentGoodsItem")) return true;
            return base.HasOwnProperty(propertyName);
        }

        /// <summary>
        /// Two services are equal only when the other entity is an IQIShipmentService with the same
        /// InternalID.
        /// </summary>
        public override bool Equals(Portal.IEntity entity) {
            if (! (entity is IQIShipmentService)) return false;
            return InternalIDEquals(entity);
        }
        
        public override object Clone() {
            QIShipmentService entity = new QIShipmentService();
            CloneTo(entity);
            return entity;
        }

    }

}
