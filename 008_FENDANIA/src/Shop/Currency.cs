/*
 * Represents a currency whose Name and Ratio are read by property name from storage kept in
 * EntityBase. The constructor registers the three property names, Equals compares internal IDs
 * only, and Clone builds a fresh Currency before CloneTo fills it.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class Currency : EntityBase, ICurrency
    {
        /// <summary>
        /// Hides the base member of the same name. Each read returns a new array, so a caller that
        /// changes it affects no one else.
        /// </summary>
        public static new string[] EntityProperties
        {
            get
            {
                return new string[]{ "InternalID", "Name", "Ratio" };
            }
        }

        private readonly Guid _objectUID = new Guid("{69034AA2-3ED8-4d67-A089-BF2B80497C46}");

        private ushort _objectMajorVersion = 1;
        private ushort _objectMinorVersion = 0;

        public Currency()
        {
            this.initialize();
        }

        #region Private Methods

        private void initialize()
        {
            // The getters below look values up by these same strings, so a renamed property has to
            // change in both places.
            this.propertiesList.AddRange(EntityProperties);
        }

        #endregion

        #region IEntityInfo Members

        public override Guid ObjectUID { get { return _objectUID; } }

        public override ushort ObjectMajorVersion { get { return _objectMajorVersion; } }

        public override ushort ObjectMinorVersion { get { return _objectMinorVersion; } }

		#endregion

        #region ICurrency Members

        public virtual string Name { get { return this.GetPropertyWithNoCheck<string>("Name"); } }

        public decimal Ratio { get { return this.GetPropertyWithNoCheck<decimal>("Ratio"); } }

        #endregion

        #region IEntity Members

        public override bool Equals(IEntity entity)
        {
            return InternalIDEquals(entity);
        }

        public override object Clone()
        {
            // Built through the constructor so the property names are registered before CloneTo
            // copies values in.
            Currency entity = new Currency();

            CloneTo(entity);

            return entity;
        }

        #endregion
    }
}
