using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web.Hosting;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Attachments of posts (table PostAttachments). A read joins PostAttachmentRelations, so
	/// PostIC and PostU are those of the link and an attachment comes once per linked post.
	/// UserParams: NoData (true: the contents are not read), NoPostRelation (true: no join, no
	/// PostIC/PostU). With AttachmentsStoredOnDisk the contents of files and images are kept in the
	/// module's attachment directory instead of the Data column.
	/// </summary>
	public class QIPublishPostAttachmentSQLFactory : QIEntitySQLFactoryBase<QIPublishPostAttachment>
	{
		private readonly bool _dataOnDisk = PortalController.Settings.AttachmentsStoredOnDisk;

		public QIPublishPostAttachmentSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostAttachmentSQLFactory(System.Data.SqlClient.SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostAttachmentSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostAttachments");
			identityColumnName = "IC, U";
		}

		private bool userParam(string name)
		{
			return UserParams != null && UserParams.ContainsKey(name) && TELVINIA.Utils.Tools.ToBool(UserParams[name]);
		}

		/// <summary>
		/// Points PostIC/PostU at the relation table joined in, computes DataLength and leaves the
		/// contents out for NoData.
		/// </summary>
		protected virtual string replaceValues(string sql)
		{
			StringBuilder sb = new StringBuilder(sql);

			if (!userParam("NoPostRelation"))
			{
				sb.Replace("[PostIC]", "#PIC#").Replace("PostIC", "#PIC#").Replace("[PostU]", "#PU#").Replace("PostU", "#PU#");
				sb.Replace("#PIC#", "rel.[PostIC]").Replace("#PU#", "rel.[PostU]");
				sb.Replace("/*JOIN*/", string.Format("INNER JOIN {0} rel ON rel.AttachmentIC = /*TABLEORALIASWITHDOT*/IC AND rel.AttachmentU = /*TABLEORALIASWITHDOT*/U /*JOIN*/",
					SqlHelper.MakeTableName(dbSchema, "qi_PostAttachmentRelations")));
			}
			else
			{
				sb.Replace("[PostIC], [PostU], ", "");
			}

			sb.Replace("[DataLength]", "DATALENGTH([Data]) as [DataLength]");

			if (userParam("NoData"))
				sb.Replace(", [Data]", ", NULL AS [Data]");

			return sb.ToString();
		}

		protected override IEnumerable<QIPublishPostAttachment> createEntitiesFromSqlQuery(string sql)
		{
			return base.createEntitiesFromSqlQuery(replaceValues(sql));
		}

		protected override bool exists(string sql)
		{
			return base.exists(replaceValues(sql));
		}

		protected override int getCount(string sql)
		{
			return base.getCount(replaceValues(sql));
		}

		/// <summary>
		/// Contents kept on disk give DataLength from the file.
		/// </summary>
		protected override IEnumerable<QIPublishPostAttachment> entitiesCreated(IEnumerable<QIPublishPostAttachment> entities)
		{
			IEnumerable<QIPublishPostAttachment> attachments = base.entitiesCreated(entities);
			if (attachments == null || !_dataOnDisk) return attachments;

			foreach (QIPublishPostAttachment attachment in attachments)
			{
				if (!isKeptOnDisk(attachment)) continue;
				FileInfo file = new FileInfo(getDiskFileName(attachment));
				if (file.Exists) attachment["DataLength"] = (int)file.Length;
			}
			return attachments;
		}

		/// <summary>
		/// Saves the attachment row (update, else insert); the contents only when they changed. A
		/// main picture saved by an import is linked to its post under the post's own key.
		/// </summary>
		protected override void saveEntity(QIPublishPostAttachment entity, string[] updateTestColumns, bool useTransaction)
		{
			if (entity == null) return;

			ISqlBasedProvider helper = getSqlHelper();
			bool dataModified = entity.IsPropertyModified("Data");

			using (IDbCommand cmd = helper.CreateCommand())
			{
				string dataSet = dataModified ? ", [Data]=@Data" : "";
				string dataColumn = dataModified ? ", [Data]" : "";
				string dataValue = dataModified ? ", @Data" : "";
				cmd.CommandText = string.Format("SET DATEFORMAT ymd\nUPDATE {0} SET [InternalID]=@InternalID, [LastUpdate]=@LastUpdate, [Name]=@Name, [FileName]=@FileName, [SearchCode]=@SearchCode, [Type]=@Type{1}, [DataEncoding]=@DataEncoding, [MD5Hash]=@MD5Hash, [FileSize]=@FileSize, [IsImported]=@IsImported, [ISDataState]=@ISDataState, [LastDataUpdate]=@LastDataUpdate WHERE [IC]=@IC AND [U]=@U \n" +
					"IF (@@ROWCOUNT = 0) INSERT INTO {0} ([InternalID], [IC], [U], [LastUpdate], [Name], [FileName], [SearchCode], [Type]{2}, [DataEncoding], [MD5Hash], [FileSize], [IsImported], [ISDataState], [LastDataUpdate]) VALUES (@InternalID, @IC, @U, @LastUpdate, @Name, @FileName, @SearchCode, @Type{3}, @DataEncoding, @MD5Hash, @FileSize, @IsImported, @ISDataState, @LastDataUpdate)",
					SqlHelper.MakeTableName(dbSchema, TableName), dataSet, dataColumn, dataValue);

				if ((entity.State & EntityState.Installed) == EntityState.Installed && "MainPicture".Equals(entity.SearchCode, StringComparison.InvariantCultureIgnoreCase))
				{
					cmd.CommandText += string.Format("\nIF NOT EXISTS (SELECT * FROM {0} WHERE [PostIC]=@PostIC AND [PostU]=@PostU AND [AttachmentIC]=@IC AND [AttachmentU]=@U)\n INSERT INTO {0} ([PostIC], [PostU], [AttachmentIC], [AttachmentU]) VALUES (@PostIC, @PostU, @IC, @U)",
						SqlHelper.MakeTableName(dbSchema, "qi_PostAttachmentRelations"));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@PostIC", SqlDbType.BigInt, entity.PostIC));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@PostU", SqlDbType.Int, entity.PostU));
				}

				if (entity.InternalID == null || (entity.InternalID is Guid && (Guid)entity.InternalID == Guid.Empty))
					entity.CreateNewId();
				if (entity.InternalID is string)
					entity["InternalID"] = new Guid((string)entity.InternalID);
				if (entity.IsPropertyEmpty("LastUpdate"))
					entity.LastUpdate = DateTime.Now;

				if (dataModified)
				{
					if (entity.Data != null && entity.Data.Length > 0)
					{
						if (string.IsNullOrEmpty(entity.MD5Hash)) entity.MD5Hash = SecTools.GetMD5(entity.Data);
						if (entity.FileSize <= 0) entity.FileSize = entity.Data.Length;
					}
					// written to disk before @Data is bound: the row then keeps no contents
					saveDataOnDisk(entity);
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Data", SqlDbType.Image, (object)entity.Data ?? DBNull.Value));
				}

				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@InternalID", SqlDbType.UniqueIdentifier, entity.InternalID));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", SqlDbType.BigInt, entity.IC));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@U", SqlDbType.Int, entity.U));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@LastUpdate", SqlDbType.DateTime, entity.LastUpdate));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Name", SqlDbType.NVarChar, (object)entity.Name ?? DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@FileName", SqlDbType.NVarChar, (object)entity.FileName ?? DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@SearchCode", SqlDbType.NVarChar, (object)entity.SearchCode ?? DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Type", SqlDbType.Int, (int)entity.Type));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DataEncoding", SqlDbType.NVarChar, (object)entity.DataEncoding ?? DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@MD5Hash", SqlDbType.VarChar, (object)entity.MD5Hash ?? DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@FileSize", SqlDbType.Int, entity.FileSize));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IsImported", SqlDbType.Bit, entity.IsImported ? (object)true : DBNull.Value));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ISDataState", SqlDbType.Int, entity.IsPropertyEmpty("ISDataState") ? DBNull.Value : (object)entity.ISDataState));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@LastDataUpdate", SqlDbType.DateTime, entity.IsPropertyEmpty("LastDataUpdate") ? DBNull.Value : (object)entity.LastDataUpdate));

				// the image cache of the post file provider drops the old variants of changed contents
				if (dataModified) entity["System.AttachmentDataChanged"] = "1";

				invokeBeforeEntitySavedEvent(entity);
				helper.ExecSqlNonQuery(cmd, useTransaction);
				invokeEntitySavedEvent(entity);
				PortalController.Events?.Invoke<IEntitySavedEvent<IQIPublishPostAttachment>>(new EntitySavedEvent<IQIPublishPostAttachment>(this, entity, UseTemporaryTable));
			}
		}

		protected override void removeEntity(QIPublishPostAttachment entity)
		{
			base.removeEntity(entity);
			deleteDiskFile(entity);
		}

		protected override void removeEntities(Condition condition)
		{
			if (_dataOnDisk)
			{
				EntitySelectQueryArgs args = new EntitySelectQueryArgs();
				args.AddColumns("IC", "U", "Type", "FileName", "Name", "SearchCode");
				args.Where = condition;
				IEnumerable<QIPublishPostAttachment> attachments = base.getEntities(args);
				if (attachments != null)
				{
					foreach (QIPublishPostAttachment attachment in attachments)
						deleteDiskFile(attachment);
				}
			}
			base.removeEntities(condition);
		}

		/// <summary>
		/// Files and images are kept on disk; notes and links stay in the row.
		/// </summary>
		private bool isKeptOnDisk(IQIPublishPostAttachment attachment)
		{
			return attachment.Type <= QIAttachmentTypes.LinkToFile;
		}

		private string getDiskDirectory()
		{
			return HostingEnvironment.MapPath(PortalController.Settings.GetAttachmentOnDiskDirectory(FunctionModule.QIPublish));
		}

		private string getDiskFileName(IQIPublishPostAttachment attachment)
		{
			return Path.Combine(getDiskDirectory(), PortalUtils.GetAttachmentOnDiskFileName(attachment));
		}

		private void saveDataOnDisk(QIPublishPostAttachment entity)
		{
			if (!_dataOnDisk || !isKeptOnDisk(entity) || entity.Data == null || entity.Data.Length == 0) return;

			Directory.CreateDirectory(getDiskDirectory());
			File.WriteAllBytes(getDiskFileName(entity), entity.Data);
			entity["Data"] = null;
		}

		private void deleteDiskFile(QIPublishPostAttachment entity)
		{
			if (!_dataOnDisk || !isKeptOnDisk(entity)) return;

			FileInfo file = new FileInfo(getDiskFileName(entity));
			if (file.Exists) file.Delete();
		}
	}
}
