using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Způsob platby (typ platby a konfigurace platební brány, povolený typ přihlášení, sleva na objednávku).
    /// </summary>
    public class QIPaymentMethod : QIEntityBase<QIPaymentMethod>, IQIPaymentMethod
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "AllowedLoginType", "PaymentOrderDiscountPct", "PaymentMethodName", "Order", "PaymentType", "PaymentConfiguration" };

        public QIPaymentMethod()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(new string[] { "IC", "U" });
            propertiesList.AddRange(EntityProperties);
        }

        public int AllowedLoginType
        {
            get { return GetPropertyWithNoCheck<int>("AllowedLoginType"); }
            set { SetPropertyWithNoCheck("AllowedLoginType", value); }
        }
        public decimal PaymentOrderDiscountPct
        {
            get { return GetPropertyWithNoCheck<decimal>("PaymentOrderDiscountPct"); }
            set { SetPropertyWithNoCheck("PaymentOrderDiscountPct", value); }
        }
        public string PaymentMethodName
        {
            get { return GetPropertyWithNoCheck<string>("PaymentMethodName"); }
            set { SetPropertyWithNoCheck("PaymentMethodName", value); }
        }
        public int Order
        {
            get { return GetPropertyWithNoCheck<int>("Order"); }
            set { SetPropertyWithNoCheck("Order", value); }
        }
        public int PaymentType
        {
            get { return GetPropertyWithNoCheck<int>("PaymentType"); }
            set { SetPropertyWithNoCheck("PaymentType", value); }
        }
        public string PaymentConfiguration
        {
            get { return GetPropertyWithNoCheck<string>("PaymentConfiguration"); }
            set { SetPropertyWithNoCheck("PaymentConfiguration", value); }
        }

        public override object Clone()
        {
            QIPaymentMethod entity = new QIPaymentMethod();
            CloneTo(entity);
            return entity;
        }
    }
}
