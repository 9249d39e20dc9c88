using System;
using System.Collections.Generic;

using FENDANIA.Portal;
using FENDANIA.Portal.Data;

using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
	/// <summary>
	/// <c>QIOrderStateSynchronization</c> class provides a deconnected version of the order and cover state for the local instance.
	/// </summary>
	public class QIOrderStateSynchronization: EntityBase, IQIObjectBase, IQIObject
	{
		public static string[] EntityProperties
		{
			get
			{
				// Registered as the entity's property list at construction; IC and U are also
				// typed by the overrides below.
				return new[] { "InternalID", "IC", "U", "OrderStatus", "CoverStatus", "LastUpdate" };
			}
		}

		readonly Guid _objectUID = new Guid("{4BDD7393-4D8F-4bc4-8581-192ABB8B0C36}");
		readonly ushort _objectMajorVersion = 1;
		readonly ushort _objectMinorVersion = 0;

		private long _ic = 0L;
		private int _u = 0;

		public QIOrderStateSynchronization()
		{
			initialize();
		}

		#region Initialization

		private void initialize()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the unique identifier for the entity type.
		/// </summary>
		/// <value>The entity type unique identifier.</value>
		public override Guid ObjectUID
		{
			get { return _objectUID; }
		}

		/// <summary>
		/// Gets the object major version.
		/// </summary>
		/// <value>The object major version.</value>
		public override ushort ObjectMajorVersion
		{
			get { return _objectMajorVersion; }
		}

		/// <summary>
		/// Gets the object minor version.
		/// </summary>
		/// <value>The object minor version.</value>
		public override ushort ObjectMinorVersion
		{
			get { return _objectMinorVersion; }
		}

		/// <summary>
		/// Gets the ID of the order.
		/// </summary>
		public string OrderId
		{
			// This reads "OrderInternalID", which is not one of the names in EntityProperties.
			get { return GetPropertyWithNoCheck<string>("OrderInternalID"); }
		}

		/// <summary>
		/// Gets the cover instance identifier.
		/// </summary>
		public long IC
		{
			get { return _ic; }
			// The setter does nothing; IC only changes through SetPropertyWithNoCheck("IC", ...).
			set
			{
			}
		}

		/// <summary>
		/// Gets the cover entity update identifier.
		/// </summary>
		public int U
		{
			get { return _u; }
			// The setter does nothing; U only changes through SetPropertyWithNoCheck("U", ...).
			set
			{
			}
		}

		public int OrderStatus
		{
			get { return GetPropertyWithNoCheck<int>("OrderStatus"); }
		}

		public int CoverStatus
		{
			get { return GetPropertyWithNoCheck<int>("CoverStatus"); }
		}

		public DateTime LastUpdate
		{
			get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
		}

		#endregion

		#region Virtual methods overriding

		protected override object GetPropertyWithNoCheck(string propertyName)
		{
			// A zero IC or U is reported as null, so an unset identifier reads as absent rather
			// than as 0.
			if ("IC".Equals(propertyName)) return _ic == 0L ? null : (object)_ic;
			else if ("U".Equals(propertyName)) return _u == 0 ? null : (object)_u;
			else return base.GetPropertyWithNoCheck(propertyName);
		}

		protected override void SetPropertyWithNoCheck(string propertyName, object value)
		{
			// The base store is written first and the typed fields are then kept in step with it,
			// so IC and U read back from either path.
			base.SetPropertyWithNoCheck(propertyName, value);

			if ("IC".Equals(propertyName)) _ic = convertValue<long>(value);
			else if ("U".Equals(propertyName)) _u = convertValue<int>(value);
		}

		protected override Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
		{
			// IC and U are given fixed types here, so values stored under them convert to long and
			// int.
			if ("IC".Equals(propertyName)) return typeof(long);
			else if("U".Equals(propertyName)) return typeof(int);
			else return base.GetPropertyType(propertyName, checkValueTypeFirst);
		}

		#endregion
		
		#region IEquatable<IEntity> members

		/// <summary>
		/// Determines whether the specified entity is equal to
		/// the current FENDANIA.Shop.QIOrderStateSynchronization.
		/// </summary>
		/// <returns><c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.</returns>
		/// <param name="entity">The object to compare with the current object.</param>
		public override bool Equals(IEntity entity)
		{
			// Equality is by internal id only; IC and U are not compared here.
			return InternalIDEquals(entity);
		}

		#endregion
		
		#region Public methods

		/// <summary>
		/// Determines whether the specified cover instance identifier, update identifier is equal to
		/// the current FENDANIA.Shop.QIOrderStateSynchronization.
		/// </summary>
		/// <returns><c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.</returns>
		/// <param name="ic">Cover instance identifier.</param>
		/// <param name="u">Cover entity update identifier.</param>
		public bool Equals(long ic, int u)
		{
			// A pair of zeros matches an entity whose IC and U were never set.
			return IC.Equals(ic) && U.Equals(u);
		}

		#endregion

		public override object Clone()
		{
            // CloneTo copies into a fresh instance, whose constructor has already registered the
            // property list.
            QIOrderStateSynchronization clone = new QIOrderStateSynchronization();
			CloneTo(clone);
			return clone;
		}
	}
}
