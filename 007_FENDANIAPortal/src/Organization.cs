using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Organization (company) of the portal: its name, codes and address (IOrganization), base of QIOrganization.
    /// </summary>
    public class Organization : EntityBase, IOrganization
    {
        public static string[] EntityProperties
        {
            get
            {
                return new[] { "InternalID", "OrganizationName", "OrganizationCode", "VATNumber", "RegNumber", "Street", "HouseNumber",
                    "City", "ZIPCode", "District", "Country", "DealerCategoryName" };
            }
        }

        private readonly Guid _objectUID = new Guid("{3F0B7C1E-5A2D-4E7B-9C41-6D8E2B1F0A53}");

        public Organization()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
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

        public string OrganizationName { get { return GetPropertyWithNoCheck<string>("OrganizationName"); } set { SetPropertyWithNoCheck("OrganizationName", value); } }
        public string OrganizationCode { get { return GetPropertyWithNoCheck<string>("OrganizationCode"); } set { SetPropertyWithNoCheck("OrganizationCode", value); } }
        public string VATNumber { get { return GetPropertyWithNoCheck<string>("VATNumber"); } set { SetPropertyWithNoCheck("VATNumber", value); } }
        public string RegNumber { get { return GetPropertyWithNoCheck<string>("RegNumber"); } set { SetPropertyWithNoCheck("RegNumber", value); } }
        public string Street { get { return GetPropertyWithNoCheck<string>("Street"); } set { SetPropertyWithNoCheck("Street", value); } }
        public string HouseNumber { get { return GetPropertyWithNoCheck<string>("HouseNumber"); } set { SetPropertyWithNoCheck("HouseNumber", value); } }
        public string City { get { return GetPropertyWithNoCheck<string>("City"); } set { SetPropertyWithNoCheck("City", value); } }
        public string ZIPCode { get { return GetPropertyWithNoCheck<string>("ZIPCode"); } set { SetPropertyWithNoCheck("ZIPCode", value); } }
        public string District { get { return GetPropertyWithNoCheck<string>("District"); } set { SetPropertyWithNoCheck("District", value); } }
        public string Country { get { return GetPropertyWithNoCheck<string>("Country"); } set { SetPropertyWithNoCheck("Country", value); } }
        public string DealerCategoryName { get { return GetPropertyWithNoCheck<string>("DealerCategoryName"); } set { SetPropertyWithNoCheck("DealerCategoryName", value); } }

        public override object Clone()
        {
            Organization copy = new Organization();
            CloneTo(copy);
            return copy;
        }
    }
}
