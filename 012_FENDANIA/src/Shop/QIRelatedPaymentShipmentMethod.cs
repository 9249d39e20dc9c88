using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Povolená kombinace způsobu dopravy a platby.
    /// </summary>
    public class QIRelatedPaymentShipmentMethod : EntityBase, IQIRelatedPaymentShipmentMethod
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "ShipmentMethodIC", "ShipmentMethodU", "PaymentMethodIC", "PaymentMethodU" };

        public QIRelatedPaymentShipmentMethod()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long ShipmentMethodIC
        {
            get { return GetPropertyWithNoCheck<long>("ShipmentMethodIC"); }
            set { SetPropertyWithNoCheck("ShipmentMethodIC", value); }
        }
        public int ShipmentMethodU
        {
            get { return GetPropertyWithNoCheck<int>("ShipmentMethodU"); }
            set { SetPropertyWithNoCheck("ShipmentMethodU", value); }
        }
        public long PaymentMethodIC
        {
            get { return GetPropertyWithNoCheck<long>("PaymentMethodIC"); }
            set { SetPropertyWithNoCheck("PaymentMethodIC", value); }
        }
        public int PaymentMethodU
        {
            get { return GetPropertyWithNoCheck<int>("PaymentMethodU"); }
            set { SetPropertyWithNoCheck("PaymentMethodU", value); }
        }

        /// <summary>
        /// Equal when the key (ShipmentMethodIC, ShipmentMethodU, PaymentMethodIC, PaymentMethodU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIRelatedPaymentShipmentMethod other = entity as QIRelatedPaymentShipmentMethod;
            if (other == null)
                return false;
            return ShipmentMethodIC.Equals(other.ShipmentMethodIC) &&
                ShipmentMethodU.Equals(other.ShipmentMethodU) &&
                PaymentMethodIC.Equals(other.PaymentMethodIC) &&
                PaymentMethodU.Equals(other.PaymentMethodU);
        }

        public override object Clone()
        {
            QIRelatedPaymentShipmentMethod entity = new QIRelatedPaymentShipmentMethod();
            CloneTo(entity);
            return entity;
        }
    }
}
