using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Login that may read a post of availability 2 (table PostExternalLogins).
	/// </summary>
	public class QIPublishPostExternalLogins : EntityBase, IQIPublishPostExternalLogins
	{
		public static string[] EntityProperties => new string[] { "PostIC", "PostU", "LoginIC", "LoginU" };

		public QIPublishPostExternalLogins()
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

		public long LoginIC
		{
			get { return GetPropertyWithNoCheck<long>("LoginIC"); }
			set { SetPropertyWithNoCheck("LoginIC", value); }
		}

		public int LoginU
		{
			get { return GetPropertyWithNoCheck<int>("LoginU"); }
			set { SetPropertyWithNoCheck("LoginU", value); }
		}

		/// <summary>
		/// Links are equal when both of their keys are.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIPublishPostExternalLogins other = entity as IQIPublishPostExternalLogins;
			return other != null && other.PostIC == PostIC && other.PostU == PostU && other.LoginIC == LoginIC && other.LoginU == LoginU;
		}

		public override object Clone()
		{
			QIPublishPostExternalLogins clone = new QIPublishPostExternalLogins();
			CloneTo(clone);
			return clone;
		}
	}
}
