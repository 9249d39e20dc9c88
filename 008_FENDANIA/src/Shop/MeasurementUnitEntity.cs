/*
 * Represents a measurement unit as a code and a display name, read by property name from storage
 * in EntityBase. The constructor registers the three property names. Equals treats two units as
 * equal when both strings match, whatever their internal IDs, and Clone copies into a fresh
 * instance.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
	public class MeasurementUnitEntity : EntityBase, IMeasurementUnit
	{
        /// <summary>
        /// Hides the base member of the same name. Each read returns a new array.
        /// </summary>
        public static new string[] EntityProperties
		{
			get
			{
				return new string[]{ "InternalID", "MeasurementUnit", "MeasurementUnitName" };
			}
		}

        private readonly Guid _objectUID = new Guid("{648363D5-46E8-4d23-9553-87D46CE94105}");

        private ushort _objectMajorVersion = 1;
        private ushort _objectMinorVersion = 0;

		public MeasurementUnitEntity()
		{
			this.initialize();
		}

		#region Private Methods

		private void initialize()
		{
            // The two getters below read by these exact strings, so a renamed property has to
            // change here as well.
            this.propertiesList.AddRange(EntityProperties);
		}

		#endregion
		
		#region IEntityInfo Members
		
		public override Guid ObjectUID { get { return _objectUID; } }

        public override ushort ObjectMajorVersion { get { return _objectMajorVersion; } }

        public override ushort ObjectMinorVersion { get { return _objectMinorVersion; } }

		#endregion
		
		#region IMeasurementUnit Members

        public virtual string MeasurementUnit { get { return this.GetPropertyWithNoCheck<string>("MeasurementUnit"); } }

        public string MeasurementUnitName { get { return this.GetPropertyWithNoCheck<string>("MeasurementUnitName"); } }

		#endregion
		
		#region IEntity Members

		public override bool Equals(IEntity entity)
		{
			// A null entity, or one that does not implement IMeasurementUnit, gives null here and
			// so compares as not equal.
			IMeasurementUnit t = entity as IMeasurementUnit;

            if (t == null)
                return false;

            // The static string.Equals is ordinal and case-sensitive, and it treats two nulls as
            // equal. So "kg" and "KG" differ, while two units whose code and name are both null
            // match.
            return string.Equals(MeasurementUnit, t.MeasurementUnit) &&
                string.Equals(MeasurementUnitName, t.MeasurementUnitName);
		}
		
		public override object Clone()
		{
			// Built through the constructor so the property names are registered before CloneTo
			// copies values in.
			MeasurementUnitEntity entity = new MeasurementUnitEntity();
			
			CloneTo(entity);
			
			return entity;
		}
		
		#endregion
	}
}
