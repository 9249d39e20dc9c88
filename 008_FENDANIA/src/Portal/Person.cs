/*
 * Defines a person entity whose values live in the base entity's property storage. The constructor
 * registers eight property names, and each typed getter reads its value by name without further
 * checks. Identity comes from a fixed object UID and version 1.0. Equality compares InternalID
 * only, and Clone copies the data into a new Person through CloneTo.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class Person : EntityBase, IPerson
	{
		#region Private members

		private readonly Guid	_objectUID = new Guid("{3FCC10FD-7FC2-4b51-9F70-D8A9A3901918}");
		private ushort		_objectMajorVersion = 1;
		private ushort		_objectMinorVersion = 0;

		#region Properties
		/// <summary>
		/// Returns a new array on every call, so a caller cannot alter the names later instances
		/// register.
		/// </summary>
		public static string[] EntityProperties
		{
			get { return new string[] { "InternalID", "FirstName", "LastName", "Street", 
				"City", "ZIPCode", "District", "Country" }; }
		}
		#endregion

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Default constructor. Sets data for IEntity properties.
		/// </summary>
		public Person() 
		{
			initialize();
		}

		private void initialize()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#endregion Constructors

		#region Overriden methods

		#region Public members

		public override Guid ObjectUID
		{
			get	{ return _objectUID;	}	
		}

		public override ushort ObjectMajorVersion
		{
			get { return _objectMajorVersion; }
		}

		public override ushort ObjectMinorVersion
		{
			get {	return _objectMinorVersion; }
		}

		#endregion
		#endregion Overriden methods

		#region IPerson fields

		public string FirstName
		{	
			get { return GetPropertyWithNoCheck<string>("FirstName"); }
		}

		public string LastName
		{	
			get { return GetPropertyWithNoCheck<string>("LastName"); }
		}

		public string Street
		{	
			get { return GetPropertyWithNoCheck<string>("Street"); }
		}

		public string City
		{	
			get { return GetPropertyWithNoCheck<string>("City"); }
		}

		public string ZIPCode
		{	
			get { return GetPropertyWithNoCheck<string>("ZIPCode"); }
		}

		public string District
		{	
			get { return GetPropertyWithNoCheck<string>("District"); }
		}

		public string Country
		{	
			get { return GetPropertyWithNoCheck<string>("Country"); }
		}

		#endregion

		public override bool Equals(IEntity entity)
		{
			// Two persons with the same InternalID are equal even when their names or addresses
			// differ.
			return base.InternalIDEquals(entity);
		}

		public override object Clone()
		{
			Person person = new Person();
			// The new Person's constructor has already registered the property names before data
			// is copied in.
			CloneTo(person);
			return person;
		}

	}
}
