using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Link of a post to an attachment; a post's main picture is linked under the post's own key (table PostAttachmentRelations).
	/// </summary>
	public class QIPublishPostAttachmentRelations : EntityBase, IQIPublishPostAttachmentRelations
	{
		public static string[] EntityProperties => new string[] { "PostIC", "PostU", "AttachmentIC", "AttachmentU" };

		public QIPublishPostAttachmentRelations()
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

		public long AttachmentIC
		{
			get { return GetPropertyWithNoCheck<long>("AttachmentIC"); }
			set { SetPropertyWithNoCheck("AttachmentIC", value); }
		}

		public int AttachmentU
		{
			get { return GetPropertyWithNoCheck<int>("AttachmentU"); }
			set { SetPropertyWithNoCheck("AttachmentU", value); }
		}

		/// <summary>
		/// Links are equal when both of their keys are.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIPublishPostAttachmentRelations other = entity as IQIPublishPostAttachmentRelations;
			return other != null && other.PostIC == PostIC && other.PostU == PostU && other.AttachmentIC == AttachmentIC && other.AttachmentU == AttachmentU;
		}

		public override object Clone()
		{
			QIPublishPostAttachmentRelations clone = new QIPublishPostAttachmentRelations();
			CloneTo(clone);
			return clone;
		}
	}
}
