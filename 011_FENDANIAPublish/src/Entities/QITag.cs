using System;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Tag (table Tags); posts get their tags through PostTags.
	/// </summary>
	public class QITag : QIEntityBase<QITag>, IQITag
	{
		public static string[] EntityProperties => new string[] {
					"TagName",
					"TagDescription",
					"Hidden"};

		public QITag()
		{
			propertiesList.AddRange(EntityProperties);
		}

		/// <summary>
		/// The key as "IC,U".
		/// </summary>
		public override object InternalID
		{
			get { return new QIObjectID(IC, U).ToString(); }
		}

		public string TagName
		{
			get { return GetPropertyWithNoCheck<string>("TagName"); }
			set { SetPropertyWithNoCheck("TagName", value); }
		}

		public string TagDescription
		{
			get { return GetPropertyWithNoCheck<string>("TagDescription"); }
			set { SetPropertyWithNoCheck("TagDescription", value); }
		}

		public bool Hidden
		{
			get { return GetPropertyWithNoCheck<bool>("Hidden"); }
			set { SetPropertyWithNoCheck("Hidden", value); }
		}

		public override bool Equals(IEntity entity)
		{
			IQIObjectBase other = entity as IQIObjectBase;
			return other != null && Equals(other.IC, other.U);
		}

		public override object Clone()
		{
			QITag clone = new QITag();
			CloneTo(clone);
			return clone;
		}
	}
}
