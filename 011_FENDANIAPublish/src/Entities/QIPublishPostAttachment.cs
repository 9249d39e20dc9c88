using System;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Attachment of a post (table PostAttachments), keyed by IC and U. PostIC and PostU come from
	/// the link in PostAttachmentRelations, so an attachment linked to several posts is read once
	/// per post.
	/// </summary>
	public class QIPublishPostAttachment : QIEntityBase<QIPublishPostAttachment>, IQIPublishPostAttachment
	{
		public static string[] EntityProperties => new string[] {
					"InternalID",
					"PostIC",
					"PostU",
					"Name",
					"FileName",
					"SearchCode",
					"Type",
					"Data",
					"DataEncoding",
					"MD5Hash",
					"DataLength",
					"FileSize",
					"IsImported",
					"ISDataState",
					"LastDataUpdate"};

		public QIPublishPostAttachment()
		{
			propertiesList.AddRange(EntityProperties);
		}

		#region Properties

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

		public string Name
		{
			get { return GetPropertyWithNoCheck<string>("Name"); }
			set { SetPropertyWithNoCheck("Name", value); }
		}

		public string FileName
		{
			get { return GetPropertyWithNoCheck<string>("FileName"); }
			set { SetPropertyWithNoCheck("FileName", value); }
		}

		public string SearchCode
		{
			get { return GetPropertyWithNoCheck<string>("SearchCode"); }
			set { SetPropertyWithNoCheck("SearchCode", value); }
		}

		public QIAttachmentTypes Type
		{
			get { return GetPropertyWithNoCheck<QIAttachmentTypes>("Type"); }
			set { SetPropertyWithNoCheck("Type", value); }
		}

		public byte[] Data
		{
			get { return GetPropertyWithNoCheck<byte[]>("Data"); }
			set { SetPropertyWithNoCheck("Data", value); }
		}

		public string DataEncoding
		{
			get { return GetPropertyWithNoCheck<string>("DataEncoding"); }
			set { SetPropertyWithNoCheck("DataEncoding", value); }
		}

		public string MD5Hash
		{
			get { return GetPropertyWithNoCheck<string>("MD5Hash"); }
			set { SetPropertyWithNoCheck("MD5Hash", value); }
		}

		public int DataLength
		{
			get { return GetPropertyWithNoCheck<int>("DataLength"); }
			set { SetPropertyWithNoCheck("DataLength", value); }
		}

		public int FileSize
		{
			get { return GetPropertyWithNoCheck<int>("FileSize"); }
			set { SetPropertyWithNoCheck("FileSize", value); }
		}

		public bool IsImported
		{
			get { return GetPropertyWithNoCheck<bool>("IsImported"); }
			set { SetPropertyWithNoCheck("IsImported", value); }
		}

		public int ISDataState
		{
			get { return GetPropertyWithNoCheck<int>("ISDataState"); }
			set { SetPropertyWithNoCheck("ISDataState", value); }
		}

		public DateTime LastDataUpdate
		{
			get { return GetPropertyWithNoCheck<DateTime>("LastDataUpdate"); }
			set { SetPropertyWithNoCheck("LastDataUpdate", value); }
		}

		#endregion Properties

		#region Equality, cloning

		/// <summary>
		/// Attachments are equal when their IC and U are (the post they are read for is not
		/// compared).
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIObjectBase other = entity as IQIObjectBase;
			return other != null && Equals(other.IC, other.U);
		}

		public override object Clone()
		{
			QIPublishPostAttachment clone = new QIPublishPostAttachment();
			CloneTo(clone);
			return clone;
		}

		#endregion Equality, cloning
	}
}
