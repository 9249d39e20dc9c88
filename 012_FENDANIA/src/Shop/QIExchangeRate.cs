using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Kurz měny: převod z výchozí do cílové měny s pravidly zaokrouhlení.
    /// </summary>
    public class QIExchangeRate : QIEntityBase<QIExchangeRate>, IQIExchangeRate
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "RateType", "RoundingPrecisionExclVAT", "RoundingPrecisionInclVAT", "RoundingMethod", "CalculationMethod", "InitialCurrency", "TargetCurrency", "ExchangeRate", "NumberTargetCurrUnits" };

        public QIExchangeRate()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(new string[] { "IC", "U" });
            propertiesList.AddRange(EntityProperties);
        }

        public short RateType
        {
            get { return GetPropertyWithNoCheck<short>("RateType"); }
            set { SetPropertyWithNoCheck("RateType", value); }
        }
        public short RoundingPrecisionExclVAT
        {
            get { return GetPropertyWithNoCheck<short>("RoundingPrecisionExclVAT"); }
            set { SetPropertyWithNoCheck("RoundingPrecisionExclVAT", value); }
        }
        public short RoundingPrecisionInclVAT
        {
            get { return GetPropertyWithNoCheck<short>("RoundingPrecisionInclVAT"); }
            set { SetPropertyWithNoCheck("RoundingPrecisionInclVAT", value); }
        }
        public short RoundingMethod
        {
            get { return GetPropertyWithNoCheck<short>("RoundingMethod"); }
            set { SetPropertyWithNoCheck("RoundingMethod", value); }
        }
        public short CalculationMethod
        {
            get { return GetPropertyWithNoCheck<short>("CalculationMethod"); }
            set { SetPropertyWithNoCheck("CalculationMethod", value); }
        }
        public string InitialCurrency
        {
            get { return GetPropertyWithNoCheck<string>("InitialCurrency"); }
            set { SetPropertyWithNoCheck("InitialCurrency", value); }
        }
        public string TargetCurrency
        {
            get { return GetPropertyWithNoCheck<string>("TargetCurrency"); }
            set { SetPropertyWithNoCheck("TargetCurrency", value); }
        }
        public decimal ExchangeRate
        {
            get { return GetPropertyWithNoCheck<decimal>("ExchangeRate"); }
            set { SetPropertyWithNoCheck("ExchangeRate", value); }
        }
        public int NumberTargetCurrUnits
        {
            get { return GetPropertyWithNoCheck<int>("NumberTargetCurrUnits"); }
            set { SetPropertyWithNoCheck("NumberTargetCurrUnits", value); }
        }

        public override object Clone()
        {
            QIExchangeRate entity = new QIExchangeRate();
            CloneTo(entity);
            return entity;
        }
    }
}
