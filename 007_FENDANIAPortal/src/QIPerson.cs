using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Person of a user (QI system person): name, address and the address goods are sent to.
    /// </summary>
    public class QIPerson : EntityBase, IQIPerson
    {
        public static string[] EntityProperties
        {
            get { return new[] { "InternalID", "FirstName", "LastName", "Street", "City", "ZIPCode", "District", "Country", "RecipientName", "RecipientStreet", "RecipientCity", "RecipientZIPCode", "RecipientCountry", "SendInfoApproval", "CountryIC", "CountryU", "RecipientCountryIC", "RecipientCountryU" }; }
        }

        private readonly Guid _objectUID = new Guid("{7D2E4A91-0C3B-4F58-A6E2-91B3C5D7E804}");

        public QIPerson()
        {
            propertiesList.AddRange(EntityProperties);
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        public string FirstName
        {
            get { return GetPropertyWithNoCheck<string>("FirstName"); }
            set { SetPropertyWithNoCheck("FirstName", value); }
        }

        public string LastName
        {
            get { return GetPropertyWithNoCheck<string>("LastName"); }
            set { SetPropertyWithNoCheck("LastName", value); }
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

        public string Country
        {
            get { return GetPropertyWithNoCheck<string>("Country"); }
            set { SetPropertyWithNoCheck("Country", value); }
        }

        public string RecipientName
        {
            get { return GetPropertyWithNoCheck<string>("RecipientName"); }
            set { SetPropertyWithNoCheck("RecipientName", value); }
        }

        public string RecipientStreet
        {
            get { return GetPropertyWithNoCheck<string>("RecipientStreet"); }
            set { SetPropertyWithNoCheck("RecipientStreet", value); }
        }

        public string RecipientCity
        {
            get { return GetPropertyWithNoCheck<string>("RecipientCity"); }
            set { SetPropertyWithNoCheck("RecipientCity", value); }
        }

        public string RecipientZIPCode
        {
            get { return GetPropertyWithNoCheck<string>("RecipientZIPCode"); }
            set { SetPropertyWithNoCheck("RecipientZIPCode", value); }
        }

        public string RecipientCountry
        {
            get { return GetPropertyWithNoCheck<string>("RecipientCountry"); }
            set { SetPropertyWithNoCheck("RecipientCountry", value); }
        }

        public int SendInfoApproval
        {
            get { return GetPropertyWithNoCheck<int>("SendInfoApproval"); }
            set { SetPropertyWithNoCheck("SendInfoApproval", value); }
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

        public long RecipientCountryIC
        {
            get { return GetPropertyWithNoCheck<long>("RecipientCountryIC"); }
            set { SetPropertyWithNoCheck("RecipientCountryIC", value); }
        }

        public int RecipientCountryU
        {
            get { return GetPropertyWithNoCheck<int>("RecipientCountryU"); }
            set { SetPropertyWithNoCheck("RecipientCountryU", value); }
        }

        public long IC
        {
            get { return GetPropertyWithNoCheck<long>("IC"); }
            set { SetPropertyWithNoCheck("IC", value); }
        }

        public int U
        {
            get { return GetPropertyWithNoCheck<int>("U"); }
            set { SetPropertyWithNoCheck("U", value); }
        }

        public DateTime LastUpdate
        {
            get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
            set { SetPropertyWithNoCheck("LastUpdate", value); }
        }

        /// <summary>
        /// The person has the QI identification IC/U.
        /// </summary>
        public bool Equals(long ic, int u)
        {
            return IC == ic && U == u;
        }

        public override object Clone()
        {
            QIPerson copy = new QIPerson();
            CloneTo(copy);
            return copy;
        }
    }
}
