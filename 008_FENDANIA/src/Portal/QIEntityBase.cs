using System;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Base of the entities of the QI application server: keyed by the pair IC and U, with the
	/// LastUpdate timestamp (QIEntityHelper.QICommonEntityProperties). Entities of one class T are
	/// equal when their IC and U are.
	/// </summary>
	public abstract class QIEntityBase<T> : EntityBase, IQIEntity where T : QIEntityBase<T>
	{
		protected QIEntityBase()
		{
			propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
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

		public bool Equals(long ic, int u)
		{
			return IC == ic && U == u;
		}

		public override bool Equals(IEntity entity)
		{
			T other = entity as T;
			return other != null && other.Equals(IC, U);
		}

		public override int GetHashCode()
		{
			return IC.GetHashCode() ^ U;
		}
	}
}
