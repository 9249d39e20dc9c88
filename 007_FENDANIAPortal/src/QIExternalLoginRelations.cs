using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Relation of a login to its parent login (a user acting for another one).
    /// </summary>
    public class QIExternalLoginRelations : EntityBase, IQIExternalLoginRelations
    {
        public static string[] EntityProperties
        {
            get { return new[] { "InternalID", "LoginIC", "LoginU", "ParentLoginIC", "ParentLoginU" }; }
        }

        private readonly Guid _objectUID = new Guid("{B41C9E27-6F0A-4D83-8E15-2A7C9D3F6B10}");

        public QIExternalLoginRelations()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        public long LoginIC
        {
            get { return GetPropertyWithNoCheck<long>("LoginIC"); }
            set { SetPropertyWithNoCheck("LoginIC", value); }
        }

        public int LoginU
        {
            get { return GetPropertyWithNoCheck<int>("LoginU"); }
            set { SetPropertyWithNoCheck("LoginU", value); }
        }

        public long ParentLoginIC
        {
            get { return GetPropertyWithNoCheck<long>("ParentLoginIC"); }
            set { SetPropertyWithNoCheck("ParentLoginIC", value); }
        }

        public int ParentLoginU
        {
            get { return GetPropertyWithNoCheck<int>("ParentLoginU"); }
            set { SetPropertyWithNoCheck("ParentLoginU", value); }
        }

        public override object Clone()
        {
            QIExternalLoginRelations copy = new QIExternalLoginRelations();
            CloneTo(copy);
            return copy;
        }
    }
}
