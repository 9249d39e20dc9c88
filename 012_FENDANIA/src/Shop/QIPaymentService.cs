using System;
using System.Collections.Generic;
using Portal = FENDANIA.Portal;

namespace FENDANIA.Shop {
    /// <summary>
    /// Platební služba: způsob platby s cenovým limitem objednávky a zbožím (poplatkem), které se
    /// za platbu účtuje.
    /// </summary>
    public class QIPaymentService : Portal.EntityBase, IQIPaymentService {
        public static readonly string[] EntityProperties = { "InternalID", "PaymentMethodIC", "PaymentMethodU", "PaymentMethodName", "LimitPrice" };

        /// <summary>
        /// Načte se při prvním čtení PaymentMethod.
        /// </summary>
        private IQIPaymentMethod _paymentMethod = null;

        public QIPaymentService() {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long PaymentMethodIC => GetPropertyWithNoCheck<long>("PaymentMethodIC");
        public int PaymentMethodU => GetPropertyWithNoCheck<int>("PaymentMethodU");
        public string PaymentMethodName => GetPropertyWithNoCheck<string>("PaymentMethodName");
        public decimal LimitPrice => GetPropertyWithNoCheck<decimal>("LimitPrice");

        public IQIPaymentMethod PaymentMethod {
            get {
                if (_paymentMethod == null && PaymentMethodIC > 0) {
                    _paymentMethod = Portal.PortalController.Entity.GetEntityByICU<IPaymentMethod>(PaymentMethodIC, PaymentMethodU) as IQIPaymentMethod;
                }
                return _paymentMethod;
            }
        }

        /// <summary>
        /// Zboží (poplatek) platby, načtené s platbou z připojených sloupců zboží.
        /// </summary>
        public IQIGoods PaymentGoodsItem => GetPropertyWithNoCheck<IQIGoods>("PaymentGoodsItem");

        protected override bool HasOwnProperty(string propertyName) {
            if (propertyName.Equals("PaymentGoodsItem")) return true;
            return base.HasOwnProperty(propertyName);
        }

        public override bool Equals(Portal.IEntity entity) {
            if (!(entity is IQIPaymentService)) return false;
            return InternalIDEquals(entity);
        }

        public override object Clone() {
            QIPaymentService entity = new QIPaymentService();
            CloneTo(entity);
            return entity;
        }
    }
}
