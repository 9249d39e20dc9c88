using System;
using System.Web;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskAttachment : EntityBase, IQIHelpDeskAttachment
	{
		/// <summary>
		/// A new array is built on each access. The constructor adds these names after the shared
		/// QI common properties.
		/// </summary>
		public static string[] EntityProperties => new string[] {
					"InternalID",
					"TicketDescIC",
					"TicketDescU",
					"Name",
					"FileName",
					"Type",
					"Data",
					"MD5Hash",
					"FileSize",
					"ProcessStatus",
					"ErrorMessage",
					"SyncStartDate",
					"SyncEndDate",
					"SyncLastCallDate",
					"SyncRetryCount",
					"SyncBytesSent",
					"IsImported",
					"ISDataState",
					"LastDataUpdate",
					"NoData",
					"FromPortal"};


		#region Members

		/// <summary>
		/// Fixed type identifier returned by ObjectUID; all instances share the same value.
		/// </summary>
		private readonly Guid _objectUID = new Guid("{E5D11DCB-074A-445e-BDDB-A7D51A6C1A5D}");
		private long _orgIC = 0;
		private int _orgU = 0;

		#endregion Members

		#region Constructors

		public QIHelpDeskAttachment()
		{
			initialize ();
		}

		private void initialize()
		{
			propertiesList.AddRange (QIEntityHelper.QICommonEntityProperties);
			propertiesList.AddRange (EntityProperties);
		}

		#endregion Constructors

		#region Properties

		public override Guid ObjectUID
		{
			get
			{
				return _objectUID;
			}
		}

		public long IC
		{
			get { return GetPropertyWithNoCheck<long> ("IC"); }
			set { SetPropertyWithNoCheck ("IC", value); }
		}

		public int U
		{
			get { return GetPropertyWithNoCheck<int> ("U"); }
			set { SetPropertyWithNoCheck ("U", value); }
		}

		public DateTime LastUpdate
		{
			get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
			set { SetPropertyWithNoCheck("LastUpdate", value); }
		}

		// QIHelpDeskAttachment properties
		
		/// <summary>
		/// Help desk ticket description IC.
		/// </summary>
		public long TicketDescIC
		{
			get { return GetPropertyWithNoCheck<long>("TicketDescIC"); }
			set { SetPropertyWithNoCheck ("TicketDescIC", value); }
		}
		/// <summary>
		/// Help desk ticket description U.
		/// </summary>
		public int TicketDescU
		{
			get { return GetPropertyWithNoCheck<int>("TicketDescU"); }
			set { SetPropertyWithNoCheck ("TicketDescU", value); }
		}
		public string Name
		{
			get { return GetPropertyWithNoCheck<string>("Name"); }
			set { SetPropertyWithNoCheck ("Name", value); }
		}
		public string FileName
		{
			get { return GetPropertyWithNoCheck<string>("FileName"); }
			set { SetPropertyWithNoCheck ("FileName", value); }
		}

		public QIAttachmentTypes Type
		{
			get { return GetPropertyWithNoCheck<QIAttachmentTypes>("Type"); }
			set { SetPropertyWithNoCheck ("Type", value); }
		}

		/// <summary>
		/// Attachment file content.
		/// </summary>
		public byte[] Data
		{
			get { return GetPropertyWithNoCheck<byte[]>("Data"); }
			set { SetPropertyWithNoCheck ("Data", value); }
		}

		/// <summary>
		/// MD5 hash code of attachment content (Base64 string).
		/// </summary>
		public string MD5Hash
		{
			get { return GetPropertyWithNoCheck<string>("MD5Hash"); }
			set { SetPropertyWithNoCheck ("MD5Hash", value); }
		}

		/// <summary>
		/// File size.
		/// </summary>
		public int FileSize
		{
			get { return GetPropertyWithNoCheck<int>("FileSize"); }
			set { SetPropertyWithNoCheck ("FileSize", value); }
		}

		/// <summary>
		/// Gets or sets sync status.
		/// </summary>
		/// <remarks> See enum <see cref="Status"/>.</remarks>
		public int ProcessStatus
		{
			get { return GetPropertyWithNoCheck<int>("ProcessStatus"); }
			set { SetPropertyWithNoCheck ("ProcessStatus", value); }
		}

		/// <summary>
		/// Gets or sets error message. Contains detailed information, if <see cref="ProcessStatus"/> == <b>Status.Error</b>.
		/// </summary>
		public string ErrorMessage
		{
			get { return GetPropertyWithNoCheck<string>("ErrorMessage"); }
			set { SetPropertyWithNoCheck ("ErrorMessage", value); }
		}

		/// <summary>
		/// Gets or sets date in which synchronization of ticket begins.
		/// </summary>
		public DateTime SyncStartDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("SyncStartDate"); }
			set { SetPropertyWithNoCheck ("SyncStartDate", value); }
		}

		/// <summary>
		/// Gets or sets date in which synchronization of ticket ends.
		/// </summary>
		public DateTime SyncEndDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("SyncEndDate"); }
			set { SetPropertyWithNoCheck ("SyncEndDate", value); }
		}

		/// <summary>
		/// Gets or sets date of last calling ticket synchronization.
		/// </summary>
		public DateTime SyncLastCallDate
		{
			get { return GetPropertyWithNoCheck<DateTime>("SyncLastCallDate"); }
			set { SetPropertyWithNoCheck ("SyncLastCallDate", value); }
		}

		/// <summary>
		/// Gets or sets retry count. Number of attempts when send sync response.
		/// </summary>
		public int SyncRetryCount
		{
			get { return GetPropertyWithNoCheck<int>("SyncRetryCount"); }
			set { SetPropertyWithNoCheck ("SyncRetryCount", value); }
		}

		/// <summary>
		/// Gets or sets already packed file size (put in data send message).
		/// </summary>
		public int SyncBytesSent
		{
			get { return GetPropertyWithNoCheck<int>("SyncBytesSent"); }
			set { SetPropertyWithNoCheck ("SyncBytesSent", value); }
		}

		public bool IsImported
		{
			get { return GetPropertyWithNoCheck<bool>("IsImported"); }
			set { SetPropertyWithNoCheck ("IsImported", value); }
		}


		public int ISDataState
		{
			get { return GetPropertyWithNoCheck<int>("ISDataState"); }
			set { SetPropertyWithNoCheck ("ISDataState", value); }
		}

		/// <summary>
		/// Last insert and update date for <b>Data</b> property.
		/// </summary>
		public DateTime LastDataUpdate
		{
			get { return GetPropertyWithNoCheck<DateTime>("LastDataUpdate"); }
			set { SetPropertyWithNoCheck ("LastDataUpdate", value); }
		}

		/// <summary>
		/// Gets or sets value determining if attachment has data field.
		/// </summary>
		public bool NoData
		{
			get { return GetPropertyWithNoCheck<bool>("NoData"); }
			set { SetPropertyWithNoCheck("NoData", value); }
		}

		/// <summary>
		/// Gets or sets value determining if attachment is created as portal only (not in is pf).
		/// </summary>
		public bool FromPortal
		{
			get { return GetPropertyWithNoCheck<bool>("FromPortal"); }
			set { SetPropertyWithNoCheck("FromPortal", value); }
		}
		#endregion Properties

		/// <summary>
		/// The first IC and U that are not null and not zero are kept as System.OrgIC and
		/// System.OrgU. Later changes do not replace them, so the original identifiers survive a
		/// change of key.
		/// </summary>
		protected override void SetPropertyWithNoCheck(string propertyName, object value)
		{
			if (value != null && value != DBNull.Value)
			{
				// A value of zero does not count as set, so a later non-zero IC still becomes the
				// original.
				if (propertyName.Equals("IC") && _orgIC == 0)
				{
					_orgIC = (long)convertValue(value, typeof(long));
					_values["System.OrgIC"] = _orgIC;
				}
				else if (propertyName.Equals("U") && _orgU == 0)
				{
					_orgU = (int)convertValue(value, typeof(int));
					_values["System.OrgU"] = _orgU;
				}
			}
			base.SetPropertyWithNoCheck (propertyName, value);
		}

		/// <summary>
		/// Determine property of entity can be pesisted via objects factory
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		protected override bool isPropertyPersistable(string propertyName)
		{
			// Data property is not persisted.
			if ("Data".Equals(propertyName))
				return false;
			return base.isPropertyPersistable(propertyName);
		}

		/// <summary>
		/// Equality depends only on IC and U; two attachments with the same pair count as equal
		/// whatever their other values.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIHelpDeskAttachment target = entity as IQIHelpDeskAttachment;
			if (target == null) return false;

			return Equals (target.IC, target.U);
		}
		public bool Equals(long ic, int u)
		{
			return IC.Equals(ic) && U.Equals(u);
		}

		/// <summary>
		/// Builds a new instance and copies the values into it with CloneTo.
		/// </summary>
		public override object Clone()
		{
			QIHelpDeskAttachment att = new QIHelpDeskAttachment();
			CloneTo(att);

			return att;
		}
	}
}
