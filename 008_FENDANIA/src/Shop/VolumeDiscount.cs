/*
 * Represents a volume discount as two decimals, Amount and DiscountPct, read by property name from
 * storage in EntityBase. The constructor registers the three property names before any getter
 * runs, Equals compares internal IDs only, and Clone fills a freshly built instance through
 * CloneTo.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class VolumeDiscount : EntityBase, IVolumeDiscount
    {
        /// <summary>
        /// Hides the base member of the same name. Each read returns a new array.
        /// </summary>
        public static new string[] EntityProperties
        {
            get
            {
                return new string[]{ "InternalID", "Amount", "DiscountPct" };
            }
        }

        /// <summary>
        /// Constant for every instance, so it identifies the type rather than one discount.
        /// </summary>
        private readonly Guid _objectUID = new Guid("{EB32B598-434F-45c1-92DE-F6CFC345E2E6}");

        private readonly ushort _objectMajorVersion = 1;
        private readonly ushort _objectMinorVersion = 0;

        public VolumeDiscount()
        {
            this.initialize();
        }

        #region Private Methods

        private void initialize()
        {
            // Amount and DiscountPct are read by these exact strings, so names have to stay in
            // step.
            this.propertiesList.AddRange(EntityProperties);
        }

        #endregion

        #region IEntityInfo Members

        public override Guid ObjectUID { get { return _objectUID; } }

        public override ushort ObjectMajorVersion { get { return _objectMajorVersion; } }

        public override ushort ObjectMinorVersion { get { return _objectMinorVersion; } }

		#endregion

        #region IVolumeDiscount Members

        public decimal Amount { get { return this.GetPropertyWithNoCheck<decimal>("Amount"); } }

        public decimal DiscountPct { get { return this.GetPropertyWithNoCheck<decimal>("DiscountPct"); } }

        #endregion

        #region IEntity Members

        public override bool Equals(IEntity entity)
        {
            // Two discounts with the same internal ID are equal even if Amount or DiscountPct
            // differ.
            return base.InternalIDEquals(entity);
        }

        public override object Clone()
        {
            // The constructor registers the property names before CloneTo copies values into the
            // new object.
            VolumeDiscount entity = new VolumeDiscount();

            CloneTo(entity);

            return entity;
        }

        #endregion
    }
}
