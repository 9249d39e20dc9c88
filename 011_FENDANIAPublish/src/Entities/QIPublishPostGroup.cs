using System;
using System.Linq;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Group (category) of posts (table PostGroups). The groups form a tree through ParentIC and
	/// ParentU; a group without a parent (0, 0) is the root. IsActive, IsInPath, NodeType and Level
	/// are not stored: they come from the group tree of the groups controller and the selected
	/// group.
	/// </summary>
	public class QIPublishPostGroup : QIEntityBase<QIPublishPostGroup>, IQIPublishPostGroup
	{
		public static string[] EntityProperties => new string[] {
					"GroupName",
					"GroupShortName",
					"GroupShortPath",
					"GroupDescription",
					"GroupShortDescription",
					"ParentIC",
					"ParentU",
					"Order",
					"Hidden",
					"GroupPicture"};

		public QIPublishPostGroup()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#region Properties

		/// <summary>
		/// The key as "IC,U", the form the category tree uses for its node ids.
		/// </summary>
		public override object InternalID
		{
			get { return new QIObjectID(IC, U).ToString(); }
		}

		public string GroupName
		{
			get { return GetPropertyWithNoCheck<string>("GroupName"); }
			set { SetPropertyWithNoCheck("GroupName", value); }
		}

		public string GroupShortName
		{
			get { return GetPropertyWithNoCheck<string>("GroupShortName"); }
			set { SetPropertyWithNoCheck("GroupShortName", value); }
		}

		public string GroupDescription
		{
			get { return GetPropertyWithNoCheck<string>("GroupDescription"); }
			set { SetPropertyWithNoCheck("GroupDescription", value); }
		}

		public string GroupShortDescription
		{
			get { return GetPropertyWithNoCheck<string>("GroupShortDescription"); }
			set { SetPropertyWithNoCheck("GroupShortDescription", value); }
		}

		public long ParentIC
		{
			get { return GetPropertyWithNoCheck<long>("ParentIC"); }
			set { SetPropertyWithNoCheck("ParentIC", value); }
		}

		public int ParentU
		{
			get { return GetPropertyWithNoCheck<int>("ParentU"); }
			set { SetPropertyWithNoCheck("ParentU", value); }
		}

		public int Order
		{
			get { return GetPropertyWithNoCheck<int>("Order"); }
			set { SetPropertyWithNoCheck("Order", value); }
		}

		public bool Hidden
		{
			get { return GetPropertyWithNoCheck<bool>("Hidden"); }
			set { SetPropertyWithNoCheck("Hidden", value); }
		}

		public byte[] GroupPicture
		{
			get { return GetPropertyWithNoCheck<byte[]>("GroupPicture"); }
		}

		/// <summary>
		/// True for the selected group (PublishController.PostGroups.GetSelectedGroup).
		/// </summary>
		public bool IsActive
		{
			get { return Equals(PublishController.PostGroups.GetGroup(PublishController.PostGroups.GetSelectedGroup())); }
		}

		/// <summary>
		/// True for the selected group and its ancestors.
		/// </summary>
		public bool IsInPath
		{
			get
			{
				IQIPublishPostGroup[] path = PublishController.PostGroups.Controller?.GetFullGroupsPath(PublishController.PostGroups.GetGroup(PublishController.PostGroups.GetSelectedGroup()));
				return path != null && path.Any(g => Equals(g));
			}
		}

		/// <summary>
		/// 0 for a group without child groups (a leaf), 1 for a group with child groups.
		/// </summary>
		public int NodeType
		{
			get
			{
				IQIPublishPostGroup[] children = PublishController.PostGroups.Controller?.GetChildGroups(this, false, 0);
				return children == null || children.Length == 0 ? 0 : 1;
			}
		}

		/// <summary>
		/// Depth in the group tree: 0 for a top group, 1 for its children, ...
		/// </summary>
		public int Level
		{
			get
			{
				IQIPublishPostGroup[] path = PublishController.PostGroups.Controller?.GetFullGroupsPath(this);
				return path == null || path.Length == 0 ? 0 : path.Length - 1;
			}
		}

		#endregion Properties

		#region Equality, cloning

		public override bool Equals(IEntity entity)
		{
			IQIObjectBase other = entity as IQIObjectBase;
			return other != null && Equals(other.IC, other.U);
		}

		public bool Equals(IQIPublishPostGroup postGroup)
		{
			return postGroup != null && Equals(postGroup.IC, postGroup.U);
		}

		public override object Clone()
		{
			QIPublishPostGroup clone = new QIPublishPostGroup();
			CloneTo(clone);
			return clone;
		}

		#endregion Equality, cloning
	}
}
