using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Vazba hodnoty rozlišovacího atributu na nadřazenou hodnotu.
    /// </summary>
    public class QIDistingAttrValueRelations : EntityBase, IQIDistingAttrValueRelations
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "ValueIC", "ValueU", "ParentValueIC", "ParentValueU" };

        public QIDistingAttrValueRelations()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long ValueIC
        {
            get { return GetPropertyWithNoCheck<long>("ValueIC"); }
            set { SetPropertyWithNoCheck("ValueIC", value); }
        }
        public int ValueU
        {
            get { return GetPropertyWithNoCheck<int>("ValueU"); }
            set { SetPropertyWithNoCheck("ValueU", value); }
        }
        public long ParentValueIC
        {
            get { return GetPropertyWithNoCheck<long>("ParentValueIC"); }
            set { SetPropertyWithNoCheck("ParentValueIC", value); }
        }
        public int ParentValueU
        {
            get { return GetPropertyWithNoCheck<int>("ParentValueU"); }
            set { SetPropertyWithNoCheck("ParentValueU", value); }
        }

        /// <summary>
        /// Equal when the key (ValueIC, ValueU, ParentValueIC, ParentValueU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIDistingAttrValueRelations other = entity as QIDistingAttrValueRelations;
            if (other == null)
                return false;
            return ValueIC.Equals(other.ValueIC) &&
                ValueU.Equals(other.ValueU) &&
                ParentValueIC.Equals(other.ParentValueIC) &&
                ParentValueU.Equals(other.ParentValueU);
        }

        public override object Clone()
        {
            QIDistingAttrValueRelations entity = new QIDistingAttrValueRelations();
            CloneTo(entity);
            return entity;
        }
    }
}
