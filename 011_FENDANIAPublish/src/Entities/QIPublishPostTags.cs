using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Tag of a post, in the order given by Order (table PostTags).
	/// </summary>
	public class QIPublishPostTags : EntityBase, IQIPublishPostTags
	{
		public static string[] EntityProperties => new string[] { "PostIC", "PostU", "TagIC", "TagU", "Order" };

		public QIPublishPostTags()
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

		public long TagIC
		{
			get { return GetPropertyWithNoCheck<long>("TagIC"); }
			set { SetPropertyWithNoCheck("TagIC", value); }
		}

		public int TagU
		{
			get { return GetPropertyWithNoCheck<int>("TagU"); }
			set { SetPropertyWithNoCheck("TagU", value); }
		}

		public int Order
		{
			get { return GetPropertyWithNoCheck<int>("Order"); }
			set { SetPropertyWithNoCheck("Order", value); }
		}

		/// <summary>
		/// Links are equal when both of their keys are.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIPublishPostTags other = entity as IQIPublishPostTags;
			return other != null && other.PostIC == PostIC && other.PostU == PostU && other.TagIC == TagIC && other.TagU == TagU;
		}

		public override object Clone()
		{
			QIPublishPostTags clone = new QIPublishPostTags();
			CloneTo(clone);
			return clone;
		}
	}
}
