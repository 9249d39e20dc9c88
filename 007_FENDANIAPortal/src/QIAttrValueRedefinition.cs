using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Redefinition of an attribute value: from the limit on, the value shows as the redefinition (value or image).
    /// </summary>
    public class QIAttrValueRedefinition : EntityBase, IAttrValueRedefinition
    {
        public static string[] EntityProperties
        {
            get { return new[] { "InternalID", "PortalID", "RedefinitionID", "LimitValue", "RedefinitionValue", "RedefinitionImageFile" }; }
        }

        private readonly Guid _objectUID = new Guid("{C8F31D5A-92E4-4B67-A0D9-5E1B7C2F8A36}");

        public QIAttrValueRedefinition()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        public string PortalID
        {
            get { return GetPropertyWithNoCheck<string>("PortalID"); }
            set { SetPropertyWithNoCheck("PortalID", value); }
        }

        public string RedefinitionID
        {
            get { return GetPropertyWithNoCheck<string>("RedefinitionID"); }
            set { SetPropertyWithNoCheck("RedefinitionID", value); }
        }

        public decimal LimitValue
        {
            get { return GetPropertyWithNoCheck<decimal>("LimitValue"); }
            set { SetPropertyWithNoCheck("LimitValue", value); }
        }

        public int RedefinitionValue
        {
            get { return GetPropertyWithNoCheck<int>("RedefinitionValue"); }
            set { SetPropertyWithNoCheck("RedefinitionValue", value); }
        }

        public string RedefinitionImageFile
        {
            get { return GetPropertyWithNoCheck<string>("RedefinitionImageFile"); }
            set { SetPropertyWithNoCheck("RedefinitionImageFile", value); }
        }

        public override object Clone()
        {
            QIAttrValueRedefinition copy = new QIAttrValueRedefinition();
            CloneTo(copy);
            return copy;
        }
    }
}
