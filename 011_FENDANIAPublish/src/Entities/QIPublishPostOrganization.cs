using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Organization that may read a post of availability 2 (table PostOrganizations).
	/// </summary>
	public class QIPublishPostOrganization : EntityBase, IQIPublishPostOrganization
	{
		public static string[] EntityProperties => new string[] { "PostIC", "PostU", "OrganizationIC", "OrganizationU" };

		public QIPublishPostOrganization()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public long PostIC
		{
			get { return GetPropertyWithNoCheck<long>("PostIC"); }
			set { SetPropertyWithNoCheck("PostIC", value); }
		}

		public int PostU
		{
			get { return GetPropertyWithNoCheck<int>("PostU"); }
			set { SetPropertyWithNoCheck("PostU", value); }
		}

		public long OrganizationIC
		{
			get { return GetPropertyWithNoCheck<long>("OrganizationIC"); }
			set { SetPropertyWithNoCheck("OrganizationIC", value); }
		}

		public int OrganizationU
		{
			get { return GetPropertyWithNoCheck<int>("OrganizationU"); }
			set { SetPropertyWithNoCheck("OrganizationU", value); }
		}

		/// <summary>
		/// Links are equal when both of their keys are.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIPublishPostOrganization other = entity as IQIPublishPostOrganization;
			return other != null && other.PostIC == PostIC && other.PostU == PostU && other.OrganizationIC == OrganizationIC && other.OrganizationU == OrganizationU;
		}

		public override object Clone()
		{
			QIPublishPostOrganization clone = new QIPublishPostOrganization();
			CloneTo(clone);
			return clone;
		}
	}
}
