using System;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Post of the publishing module (table Posts), keyed by IC and U and placed in the group
	/// GroupIC/GroupU. Availability says who may read it: 0 everyone, 1 signed-in users, 2 only the
	/// organizations (PostOrganizations) and logins (PostExternalLogins) linked to the post.
	/// </summary>
	public class QIPublishPost : QIEntityBase<QIPublishPost>, IQIPublishPost
	{
		public static string[] EntityProperties => new string[] {
					"Code",
					"Name",
					"ShortName",
					"Author",
					"Annotation",
					"PublicationDate",
					"PublicationEndDate",
					"DisplayInListEndDate",
					"Important",
					"GroupIC",
					"GroupU",
					"Hidden",
					"Availability",
					"Description",
					"DescriptionHTML"};

		public QIPublishPost()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#region Properties

		/// <summary>
		/// The key as "IC,U".
		/// </summary>
		public override object InternalID
		{
			get { return new QIObjectID(IC, U).ToString(); }
		}

		public string Code
		{
			get { return GetPropertyWithNoCheck<string>("Code"); }
			set { SetPropertyWithNoCheck("Code", value); }
		}

		public string Name
		{
			get { return GetPropertyWithNoCheck<string>("Name"); }
			set { SetPropertyWithNoCheck("Name", value); }
		}

		public string ShortName
		{
			get { return GetPropertyWithNoCheck<string>("ShortName"); }
			set { SetPropertyWithNoCheck("ShortName", value); }
		}

		public string Author
		{
			get { return GetPropertyWithNoCheck<string>("Author"); }
			set { SetPropertyWithNoCheck("Author", value); }
		}

		public string Annotation
		{
			get { return GetPropertyWithNoCheck<string>("Annotation"); }
			set { SetPropertyWithNoCheck("Annotation", value); }
		}

		public DateTime PublicationDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("PublicationDate"); }
			set { SetPropertyWithNoCheck("PublicationDate", value); }
		}

		public DateTime PublicationEndDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("PublicationEndDate"); }
			set { SetPropertyWithNoCheck("PublicationEndDate", value); }
		}

		public DateTime DisplayInListEndDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("DisplayInListEndDate"); }
			set { SetPropertyWithNoCheck("DisplayInListEndDate", value); }
		}

		public bool Important
		{
			get { return GetPropertyWithNoCheck<bool>("Important"); }
			set { SetPropertyWithNoCheck("Important", value); }
		}

		public long GroupIC
		{
			get { return GetPropertyWithNoCheck<long>("GroupIC"); }
			set { SetPropertyWithNoCheck("GroupIC", value); }
		}

		public int GroupU
		{
			get { return GetPropertyWithNoCheck<int>("GroupU"); }
			set { SetPropertyWithNoCheck("GroupU", value); }
		}

		public int Hidden
		{
			get { return GetPropertyWithNoCheck<int>("Hidden"); }
			set { SetPropertyWithNoCheck("Hidden", value); }
		}

		public int Availability
		{
			get { return GetPropertyWithNoCheck<int>("Availability"); }
			set { SetPropertyWithNoCheck("Availability", value); }
		}

		public string Description
		{
			get { return GetPropertyWithNoCheck<string>("Description"); }
			set { SetPropertyWithNoCheck("Description", value); }
		}

		public string DescriptionHTML
		{
			get { return GetPropertyWithNoCheck<string>("DescriptionHTML"); }
			set { SetPropertyWithNoCheck("DescriptionHTML", value); }
		}

		#endregion Properties

		#region Equality, cloning

		/// <summary>
		/// Posts are equal when their IC and U are.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIObjectBase other = entity as IQIObjectBase;
			return other != null && Equals(other.IC, other.U);
		}

		public bool Equals(IQIPublishPost post)
		{
			return post != null && Equals(post.IC, post.U);
		}

		public override object Clone()
		{
			QIPublishPost clone = new QIPublishPost();
			CloneTo(clone);
			return clone;
		}

		#endregion Equality, cloning
	}
}
