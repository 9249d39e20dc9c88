/*
 * Entity for one access-rights record, holding a login's IC and U, a function name and an integer
 * rights value. Its properties are stored by name in the base entity through
 * GetPropertyWithNoCheck and SetPropertyWithNoCheck, after the constructor registers the names
 * from EntityProperties.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Xml;
using TELVINIA.Web;

namespace FENDANIA.Portal
{
	public class QIAccessRights : EntityBase, IQIAccessRights
	{
		private static string[] _propCache;
		/// <summary>
		/// The name list is built on first read and then reused for every instance; the SQL factory
		/// uses the same list as its column set.
		/// </summary>
		public static string[] EntityProperties
		{
			get
			{
				if (_propCache == null)
				{
					List<string> tmpList = new List<string> { };
					tmpList.AddRange(new [] {
						"InternalID",
						"LoginIC",
						"LoginU",
						"FunctionName",
						"AccessRights",
						 });
					_propCache = tmpList.ToArray();
				}
				return _propCache;
			}
		}

		readonly Guid _objectUID = new Guid("{39F349F0-A519-43b8-AE86-8FAC4A118B64}");
		ushort _objectMajorVersion = 1;
		ushort _objectMinorVersion = 0;
		#region Constructors

		public QIAccessRights()
		{
			initialize();
		}

		#endregion

		#region Initialization methods

		private void initialize()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#endregion

		#region IQIAccessRights Members

		public override Guid ObjectUID
		{
			get { return this._objectUID; }
		}

		public override ushort ObjectMajorVersion
		{
			get { return this._objectMajorVersion; }
		}

		public override ushort ObjectMinorVersion
		{
			get { return this._objectMinorVersion; }
		}

		public Int64 LoginIC
		{
			get {
				return this.GetPropertyWithNoCheck<Int64>("LoginIC");
			}
			set {
				SetPropertyWithNoCheck("LoginIC", value);
			}
		}

		public Int32 LoginU
		{
			get {
				return this.GetPropertyWithNoCheck<Int32>("LoginU");
			}
			set {
				SetPropertyWithNoCheck("LoginU", value);
			}
		}

		public String FunctionName
		{
			get {
				return this.GetPropertyWithNoCheck<String>("FunctionName");
			}
			set {
				SetPropertyWithNoCheck("FunctionName", value);
			}
		}

		public Int32 AccessRights
		{
			get {
				return this.GetPropertyWithNoCheck<Int32>("AccessRights");
			}
			set {
				SetPropertyWithNoCheck("AccessRights", value);
			}
		}



		/// <summary>
		/// Two records are equal only when the other entity is an IQIAccessRights and their
		/// internal IDs match; login and function values are not compared.
		/// </summary>
		public override Boolean Equals(IEntity entity)
		{
			IQIAccessRights entityTemp = entity as IQIAccessRights;
			if (entityTemp == null) return false;
			return this.InternalIDEquals(entity);
		}



		/// <summary>
		/// Creates a fresh instance, so its property list is registered, then lets the base class
		/// copy the values into it.
		/// </summary>
		public override object Clone()
		{
			QIAccessRights entity = new QIAccessRights();
			base.CloneTo(entity);
			return entity;
		}
		#endregion
	}
}
