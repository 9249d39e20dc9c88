using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Výdejní místo dopravce.
    /// </summary>
    public class QITransportLocation : QIEntityBase<QITransportLocation>, IQITransportLocation
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "LocationName", "LocationCode", "Street", "City", "ZIPCode", "District", "Region", "Country", "Address", "ContactEmail", "ContactPhone", "OpeningHours", "GpsX", "GpsY", "CountryIC", "CountryU" };

        public QITransportLocation()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public string LocationName
        {
            get { return GetPropertyWithNoCheck<string>("LocationName"); }
            set { SetPropertyWithNoCheck("LocationName", value); }
        }
        public string LocationCode
        {
            get { return GetPropertyWithNoCheck<string>("LocationCode"); }
            set { SetPropertyWithNoCheck("LocationCode", value); }
        }
        public string Street
        {
            get { return GetPropertyWithNoCheck<string>("Street"); }
            set { SetPropertyWithNoCheck("Street", value); }
        }
        public string City
        {
            get { return GetPropertyWithNoCheck<string>("City"); }
            set { SetPropertyWithNoCheck("City", value); }
        }
        public string ZIPCode
        {
            get { return GetPropertyWithNoCheck<string>("ZIPCode"); }
            set { SetPropertyWithNoCheck("ZIPCode", value); }
        }
        public string District
        {
            get { return GetPropertyWithNoCheck<string>("District"); }
            set { SetPropertyWithNoCheck("District", value); }
        }
        public string Region
        {
            get { return GetPropertyWithNoCheck<string>("Region"); }
            set { SetPropertyWithNoCheck("Region", value); }
        }
        public string Country
        {
            get { return GetPropertyWithNoCheck<string>("Country"); }
            set { SetPropertyWithNoCheck("Country", value); }
        }
        public string Address
        {
            get { return GetPropertyWithNoCheck<string>("Address"); }
            set { SetPropertyWithNoCheck("Address", value); }
        }
        public string ContactEmail
        {
            get { return GetPropertyWithNoCheck<string>("ContactEmail"); }
            set { SetPropertyWithNoCheck("ContactEmail", value); }
        }
        public string ContactPhone
        {
            get { return GetPropertyWithNoCheck<string>("ContactPhone"); }
            set { SetPropertyWithNoCheck("ContactPhone", value); }
        }
        public string OpeningHours
        {
            get { return GetPropertyWithNoCheck<string>("OpeningHours"); }
            set { SetPropertyWithNoCheck("OpeningHours", value); }
        }
        public decimal GpsX
        {
            get { return GetPropertyWithNoCheck<decimal>("GpsX"); }
            set { SetPropertyWithNoCheck("GpsX", value); }
        }
        public decimal GpsY
        {
            get { return GetPropertyWithNoCheck<decimal>("GpsY"); }
            set { SetPropertyWithNoCheck("GpsY", value); }
        }
        public long CountryIC
        {
            get { return GetPropertyWithNoCheck<long>("CountryIC"); }
            set { SetPropertyWithNoCheck("CountryIC", value); }
        }
        public int CountryU
        {
            get { return GetPropertyWithNoCheck<int>("CountryU"); }
            set { SetPropertyWithNoCheck("CountryU", value); }
        }

        public override object Clone()
        {
            QITransportLocation entity = new QITransportLocation();
            CloneTo(entity);
            return entity;
        }
    }
}
