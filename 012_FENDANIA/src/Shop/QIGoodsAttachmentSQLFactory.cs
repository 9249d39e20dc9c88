/*
 * Loads, saves and removes goods attachments in the GoodsAttachments table, with the option of
 * keeping attachment bytes as files on disk instead of in the Data column. Every query that reads
 * entities, checks existence or counts rows is first rewritten by replaceValues, which joins the
 * goods relation table and adjusts the column list from UserParams flags. Saving upserts one row
 * per attachment, moves data to disk when that setting is on, and works out the IsImported flag
 * from type, size and MD5 hash. Removal deletes the matching disk files alongside the rows, and
 * save events are raised either per entity or once around a batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.Hosting;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Data;

namespace FENDANIA.Shop
{
	public class QIGoodsAttachmentSQLFactory : QIEntitySQLFactoryBase<QIGoodsAttachment>
	{
		private static Object _sync = new Object();
		private static volatile bool _initialized = false;
		/// <summary>
		/// True only while saveEntities is running, so that saveEntity leaves event raising to the
		/// batch loop instead of raising the events again for each entity.
		/// </summary>
		private bool _savingInTransaction;
		/// <summary>
		/// Read from portal settings when each factory instance is created; it decides whether
		/// image-or-lower attachment bytes live in files rather than in the Data column.
		/// </summary>
		private bool _dataOnDisk = PortalController.Settings.AttachmentsStoredOnDisk;
		private readonly string _sqlTableName = "GoodsAttachments";

		public QIGoodsAttachmentSQLFactory()
		{
			initialize();
		}
		public QIGoodsAttachmentSQLFactory(System.Data.SqlClient.SqlConnection connection)
			: base(connection)
		{
			initialize();
		}
		public QIGoodsAttachmentSQLFactory(String connectionString)
			: base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			if (!_initialized)
			{
				_initialized = true;
			}

			initialize(_sqlTableName, QIGoodsAttachment.EntityProperties);
			// The identity is the composite pair IC and U, which matches the WHERE [IC]=@IC AND
			// [U]=@U used by the upsert in saveEntity.
			identityColumnName = "IC, U";
		}

		protected virtual String replaceValues(String sql)
		{
			System.Text.StringBuilder sqlStringBuilder = new System.Text.StringBuilder(sql);

			Boolean noGoodsRelation = false;
			if (UserParams != null && UserParams.ContainsKey("NoGoodsRelation"))
				noGoodsRelation = (Boolean)UserParams["NoGoodsRelation"];

			if (!noGoodsRelation)
			{
				// The placeholders keep the replacement from running twice: replacing [GoodsIC]
				// with rel.[GoodsIC] directly and then replacing bare GoodsIC would give
				// rel.[rel.[GoodsIC]], whereas going through #GIC# makes both [GoodsIC] and
				// GoodsIC end as rel.[GoodsIC].
				sqlStringBuilder.Replace("[GoodsIC]", "#GIC#");
				sqlStringBuilder.Replace("GoodsIC", "#GIC#");
				sqlStringBuilder.Replace("[GoodsU]", "#GU#");
				sqlStringBuilder.Replace("GoodsU", "#GU#");
				sqlStringBuilder.Replace("#GIC#", "rel.[GoodsIC]");
				sqlStringBuilder.Replace("#GU#", "rel.[GoodsU]");

				sqlStringBuilder.Replace("/*JOIN*/", string.Format("INNER JOIN {0} rel ON rel.AttachmentIC = IC AND rel.AttachmentU = U /*JOIN*/",
					SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachmentRelations")));
			}
			else
			{
				// With no relation join, the goods key columns must be taken out of the select
				// list, because the attachments table is queried alone; only this exact text with
				// no spaces is matched.
				sqlStringBuilder.Replace("[GoodsIC],[GoodsU],", "");
			}

			// DataLength is computed by SQL Server from the stored bytes, so it is zero or NULL
			// for rows whose data was moved to disk; entitiesCreated fixes that afterwards.
			sqlStringBuilder.Replace("[DataLength]", "DATALENGTH([Data]) as [DataLength]");

			if (UserParams != null && UserParams.ContainsKey("NoData") && (Boolean)UserParams["NoData"])
			{
				// Only the text ",[Data]" is matched, so Data must not be the first column in the
				// list for this to take effect.
				sqlStringBuilder.Replace(",[Data]", ",NULL AS [Data]");
			}

			return sqlStringBuilder.ToString();
		}

		protected override IEnumerable<QIGoodsAttachment> createEntitiesFromSqlQuery(string sql)
		{
			// createEntitiesFromSqlQuery, exists and getCount all pass their SQL through
			// replaceValues first, so row lookups, existence checks and counts see the same join
			// and column changes.
			sql = replaceValues(sql);

			return base.createEntitiesFromSqlQuery(sql);
		}

		protected override IEnumerable<QIGoodsAttachment> entitiesCreated(IEnumerable<QIGoodsAttachment> entities)
		{
			IEnumerable<QIGoodsAttachment> attachments = base.entitiesCreated(entities);
			if (attachments == null)
				return null;

			// When data is on disk, DataLength from the query does not reflect the file, so for
			// each attachment whose file exists the length is read from the file instead.
			if (_dataOnDisk)
			{
				DirectoryInfo dir = new DirectoryInfo(PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
				if (dir.Exists)
				{
					foreach (QIGoodsAttachment attachment in attachments)
					{
						// This relies on the order of the QIAttachmentTypes values: only types at
						// or below Image are stored on disk, and the same test is used in
						// processDataOnDisk and the remove methods.
						if (attachment.Type > QIAttachmentTypes.Image)
							continue;

						FileInfo fileInf = new FileInfo(Path.Combine(dir.FullName, PortalUtils.GetAttachmentOnDiskFileName(attachment)));
						if (fileInf.Exists)
							attachment["DataLength"] = fileInf.Length;
					}
				}
			}

			return attachments;
		}

		protected override Boolean exists(String sql)
		{
			sql = replaceValues(sql);
			return base.exists(sql);
		}

		protected override Int32 getCount(String sql)
		{
			sql = replaceValues(sql);
			return base.getCount(sql);
		}

		protected override void saveEntities(IEnumerable<QIGoodsAttachment> entities, String[] updateTestColumns)
		{
			try
			{
				_savingInTransaction = true;
				// The input is turned into a list or array once, so the before-save loop, the base
				// save and the after-save loop all work on the same items instead of enumerating a
				// lazy sequence three times.
				IEnumerable<QIGoodsAttachment> entitiesList = (IEnumerable<QIGoodsAttachment>)(entities as List<QIGoodsAttachment>) ?? (entities as QIGoodsAttachment[] ?? entities.ToArray());
				foreach (QIGoodsAttachment entity in entitiesList)
				{
					invokeBeforeEntitySavedEvent(entity);
				}
				base.saveEntities(entitiesList, updateTestColumns);
				foreach (QIGoodsAttachment entity in entitiesList)
				{
					invokeEntitySavedEvent(entity); //events
				}
			}
			finally
			{
				_savingInTransaction = false;
			}

			base.saveEntities(entities, updateTestColumns);
		}

		protected override void saveEntity(QIGoodsAttachment entity, String[] updateTestColumns, Boolean useTransaction)
		{
			if (entity == null)
				return;

			ISqlBasedProvider helper = getSqlHelper();


			Int32 importMethodType = 0;
			// When the entity carries the Installed state, the import method number is read from
			// its System.ImportMethodType value; processDataOnDisk writes to disk for method 6
			// whatever the attachment type.
			Boolean impInstallationInProgress = (entity.State & EntityState.Installed) == EntityState.Installed;
			if (impInstallationInProgress)
			{
				importMethodType = (Int32)entity["System.ImportMethodType"];
			}


			// In temporary-table mode only IC, U and Data are upserted; the metadata columns, the
			// event raising and the IsImported rules below are not used in this path.
			if (UseTemporaryTable)
			{
				using (System.Data.IDbCommand cmd = helper.CreateCommand())
				{
					cmd.CommandText = String.Format("SET DATEFORMAT ymd\nUPDATE {0} SET [Data]=@Data WHERE [IC]=@IC AND [U]=@U \n" +
													"IF (@@ROWCOUNT = 0) INSERT INTO {0} ([IC], [U], [DATA]) VALUES (@IC,@U,@Data)\n",
						SqlHelper.MakeTableName(dbSchema, TableName)); //update data only


					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", System.Data.SqlDbType.BigInt, entity.IC));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@U", System.Data.SqlDbType.Int, entity.U));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Data", System.Data.SqlDbType.Image, entity.Data));

					helper.ExecSqlNonQuery(cmd);
				}
			}
			else
			{
				using (System.Data.IDbCommand cmd = helper.CreateCommand())
				{
					// The Data column is written only when Data was modified, so saving metadata
					// alone leaves the stored bytes in place.
					Boolean dataModified = entity.IsPropertyModified("Data");

					if (dataModified)
						cmd.CommandText = String.Format("SET DATEFORMAT ymd\nUPDATE {0} SET [IC]=@IC, [U]=@U, [LastUpdate]=@LastUpdate, [Name]=@Name, [FileName]=@FileName, [SearchCode]=@SearchCode, [Type]=@Type, [Data]=@Data, [DataHTML]=@DataHTML, [DataEncoding]=@DataEncoding, [MD5Hash]=@MD5Hash, [FileSize]=@FileSize, [IsImported]=@IsImported, [ISDataState]=@ISDataState, [LastDataUpdate]=@LastDataUpdate WHERE [IC]=@IC AND [U]=@U \n" +
														"IF (@@ROWCOUNT = 0) INSERT INTO {0} ([IC], [U], [LastUpdate], [Name], [FileName], [SearchCode], [Type], [Data], [DataHTML], [DataEncoding], [MD5Hash], [FileSize], [IsImported], [ISDataState], [LastDataUpdate]) VALUES (@IC, @U, @LastUpdate, @Name, @FileName, @SearchCode, @Type, @Data, @DataHTML, @DataEncoding, @MD5Hash, @FileSize, @IsImported, @ISDataState, @LastDataUpdate)",
							SqlHelper.MakeTableName(dbSchema, TableName));
					else
						cmd.CommandText = String.Format("SET DATEFORMAT ymd\nUPDATE {0} SET [IC]=@IC, [U]=@U, [LastUpdate]=@LastUpdate, [Name]=@Name, [FileName]=@FileName, [SearchCode]=@SearchCode, [Type]=@Type, [DataHTML]=@DataHTML, [DataEncoding]=@DataEncoding, [MD5Hash]=@MD5Hash, [FileSize]=@FileSize, [IsImported]=@IsImported, [ISDataState]=@ISDataState, [LastDataUpdate]=@LastDataUpdate WHERE [IC]=@IC AND [U]=@U \n" +
														"IF (@@ROWCOUNT = 0) INSERT INTO {0} ([IC], [U], [LastUpdate], [Name], [FileName], [SearchCode], [Type], [DataHTML], [DataEncoding], [MD5Hash], [FileSize], [IsImported], [ISDataState], [LastDataUpdate]) VALUES (@IC, @U, @LastUpdate, @Name, @FileName, @SearchCode, @Type, @DataHTML, @DataEncoding, @MD5Hash, @FileSize, @IsImported, @ISDataState, @LastDataUpdate)",
							SqlHelper.MakeTableName(dbSchema, TableName));

					//ADD GoodsAttachmentRelations for Goods's main picture
					if ("MainPicture".Equals(entity.SearchCode, StringComparison.InvariantCultureIgnoreCase) && impInstallationInProgress)
					{
						// During installation a MainPicture attachment is linked to its goods
						// through a relation row whose attachment key is the goods key itself, and
						// the IF NOT EXISTS keeps repeated saves from adding duplicate rows.
						cmd.CommandText += String.Format("\nIF NOT EXISTS (SELECT * FROM {0} rel WHERE rel.[GoodsIC]=@GoodsIC AND rel.[GoodsU]=@GoodsU AND rel.[AttachmentIC]=@GoodsIC AND rel.[AttachmentU]=@GoodsU)\n INSERT INTO {0} VALUES(@GoodsIC,@GoodsU,@GoodsIC,@GoodsU)",
							SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachmentRelations"));


						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GoodsIC", System.Data.SqlDbType.BigInt, entity.GoodsIC));
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GoodsU", System.Data.SqlDbType.Int, entity.GoodsU));

						// A hash is computed only if none is set and there are bytes to hash, so
						// that the IsImported check further down has a hash to compare against.
						if (entity.MD5Hash == null && entity.Data != null && entity.Data.Length != 0)
							entity["MD5Hash"] = SecTools.GetMD5(entity.Data);
					}

					//zero guid -> generate new
					if (entity.InternalID == null || (entity.InternalID is Guid && (Guid)entity.InternalID == Guid.Empty))
						entity.CreateNewId();


					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", System.Data.SqlDbType.BigInt, entity.IC));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@U", System.Data.SqlDbType.Int, entity.U));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@LastUpdate", System.Data.SqlDbType.DateTime, entity.LastUpdate));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Name", System.Data.SqlDbType.NVarChar, entity.Name));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@FileName", System.Data.SqlDbType.NVarChar, entity.FileName));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@SearchCode", System.Data.SqlDbType.NVarChar, entity.SearchCode));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Type", System.Data.SqlDbType.Int, (Int32)entity.Type));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DataHTML", System.Data.SqlDbType.NVarChar, entity.DataHTML));

					if (dataModified)
					{
						// This must run before @Data is added: when the bytes are written to disk,
						// the entity's Data is set to null, so the column is stored as NULL rather
						// than as a second copy.
						processDataOnDisk(entity, importMethodType);
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Data", System.Data.SqlDbType.Image, entity.Data));
					}


					// IsImported can stay true only for Image or Document attachments. For
					// example, an Image with FileSize -1 is cleared at once. With no hash, a size
					// of zero or less clears it. With a hash and a nonzero size, a disk file or
					// in-memory data whose MD5 matches clears it, and fills in a FileSize of -1
					// from the real length. With a hash and a size of zero, it stays set.
					if (entity.ISDataState == 1)
					{
						entity.IsImported = false;
					}

					if (entity.IsImported)
					{
						if (entity.Type == QIAttachmentTypes.Image || entity.Type == QIAttachmentTypes.Document)
						{
							//For -1 size of the file
							if ((entity.Type == QIAttachmentTypes.Image) && entity.FileSize == -1)
							{
								entity.IsImported = false;
							}

							if (String.IsNullOrEmpty(entity.MD5Hash))
							{
								if (entity.FileSize <= 0)
								{
									entity.IsImported = false;
								}
							}
							else
							{
								if (entity.FileSize != 0)
								{
									if (_dataOnDisk)
									{
										String uploadPath = PortalController.Settings.GetPhysicalUploadDirectory();
										String fullInserverFileName = HostingEnvironment.MapPath(PortalUtils.GetAttachmentOnDiskFullFileName(entity));
										if (File.Exists(fullInserverFileName))
										{
											using (var stream = File.OpenRead(fullInserverFileName))
											{
												String md5Hash = SecTools.GetMD5(stream);

												if (md5Hash.Equals(entity.MD5Hash, StringComparison.InvariantCultureIgnoreCase))
												{
													//Update file size to get it from file
													if (entity.FileSize == -1)
													{
														entity.FileSize = (Int32)new System.IO.FileInfo(fullInserverFileName).Length;
													}

													entity.IsImported = false;
												}
											}
										}
									}
									else if (entity.Data != null && entity.Data.Length != 0)
									{
										String dataHash = SecTools.GetMD5(entity.Data);
										if (dataHash.Equals(entity.MD5Hash, StringComparison.InvariantCultureIgnoreCase))
										{
											//Update file size to get it from file
											if (entity.FileSize == -1)
											{
												entity.FileSize = (Int32)entity.Data.Length;
											}

											entity.IsImported = false;
										}
									}
								}
							}
						}
						else
						{
							entity.IsImported = false;
						}
					}

					//SAVE IsImported
					if (entity.IsImported)
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IsImported", System.Data.SqlDbType.Bit, true));
					else
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IsImported", System.Data.SqlDbType.Bit, null));

					// CSS and JavaScript attachments are text: their encoding defaults to UTF-8
					// and no hash or file size is stored, while every other type stores the hash
					// and size with no encoding.
					if (entity.Type == QIAttachmentTypes.Css || entity.Type == QIAttachmentTypes.JavaScript)
					{
						String encoding = entity.DataEncoding ?? "UTF-8";
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DataEncoding", System.Data.SqlDbType.NVarChar, encoding));
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@MD5Hash", System.Data.SqlDbType.VarChar, DBNull.Value));
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@FileSize", System.Data.SqlDbType.VarChar, DBNull.Value));
					}
					else
					{
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DataEncoding", System.Data.SqlDbType.NVarChar, DBNull.Value));
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@MD5Hash", System.Data.SqlDbType.VarChar, entity.MD5Hash));
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@FileSize", System.Data.SqlDbType.VarChar, entity.FileSize));
					}

					// Properties that were never set are stored as NULL rather than as the type's
					// default value.
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ISDataState", System.Data.SqlDbType.Int, entity.IsPropertyEmpty("ISDataState") ? null : (Object)entity.ISDataState));
					cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@LastDataUpdate", System.Data.SqlDbType.DateTime, entity.IsPropertyEmpty("LastDataUpdate") ? null : (Object)entity.LastDataUpdate));

					if (dataModified) {
						// This flag on the entity marks the data change for whatever reads the
						// entity after the save.
						entity["System.AttachmentDataChanged"] = "1";
					}

					// Outside a batch, the before and after events wrap the single command; the
					// after event gets dataModified so it can add the AttachmentDataChanged
					// marker.
					if (!_savingInTransaction) {
						invokeBeforeEntitySavedEvent(entity);
					}

					SqlHelper.MultiProblemHandledQuery(delegate {
						helper.ExecSqlNonQuery(cmd, useTransaction);
					});
					
					if (!_savingInTransaction) {
						invokeEntitySavedEvent(entity, dataModified); //events
					}
				}
			}
		}

		/// <summary>
		/// Writes the attachment bytes to the on-disk directory, creating it if needed, and clears
		/// Data afterwards; it does nothing when disk storage is off, when the type is above Image
		/// and the import method is not 6, or when there are no bytes.
		/// </summary>
		private void processDataOnDisk(QIGoodsAttachment entity, Int32 importMethodType)
		{
			if (_dataOnDisk && (entity.Type <= QIAttachmentTypes.Image || importMethodType == 6))
			{
				if (entity.Data == null || entity.Data.Length == 0)
					return;

				DirectoryInfo dir = new DirectoryInfo(PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
				if (!dir.Exists) {
					dir.Create();
				}

				String fileName = Path.Combine(dir.FullName, PortalUtils.GetAttachmentOnDiskFileName(entity));
				saveData(fileName, entity.Data);
				entity["Data"] = null;
			}
		}

		/// <summary>
		/// Makes up to three write attempts, waiting 100 ms after each IOException; after the third
		/// IOException it returns without writing. Any other exception ends the loop without being
		/// rethrown, and a successful write is logged with the file name and byte count.
		/// </summary>
		private void saveData(String path, Byte[] data)
		{
			Int32 g = 0;
			while (true)
			{
				try
				{
					g++;
					System.IO.File.WriteAllBytes(path, data);
					PortalController.DataImport.WriteToLogFile(String.Format("Goods attachment, saved - {0}, length: {1}", Path.GetFileName(path), data.Length));
				}
				catch (System.IO.IOException)
				{
					if (g == 3)
						return;

					System.Threading.Thread.Sleep(100);
					continue;
				}
				catch
				{ }
				break;
			}
		}


		/// <summary>
		/// Matching attachments are loaded first so their disk files can be found from their keys
		/// and names, and then the rows are deleted through the base class.
		/// </summary>
		protected override void removeEntities(Condition condition)
		{
			EntitySelectQueryArgs sargs = new EntitySelectQueryArgs();
			sargs.AddColumns("IC", "U", "FileName", "Name", "SearchCode");
			sargs.Where = condition;

			IEnumerable<QIGoodsAttachment> attachments = base.getEntities(sargs);
			if (attachments != null)
			{
				DirectoryInfo dir = new DirectoryInfo(PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
				if (dir.Exists && _dataOnDisk)
				{
					foreach (QIGoodsAttachment attachment in attachments)
					{
						if (attachment.Type > QIAttachmentTypes.Image)
							continue;

						FileInfo fileInf = new FileInfo(Path.Combine(dir.FullName, PortalUtils.GetAttachmentOnDiskFileName(attachment)));
						if (fileInf.Exists)
							fileInf.Delete();
					}
				}
			}

			base.removeEntities(condition);
		}

		protected override void removeEntity(QIGoodsAttachment entity)
		{
			// The row is deleted before the file, so a failure while deleting the row leaves the
			// file in place.
			base.removeEntity(entity);

			if (_dataOnDisk && entity.Type <= QIAttachmentTypes.Image)
			{
				DirectoryInfo dir = new DirectoryInfo(PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
				if (dir.Exists)
				{
					FileInfo fileInf = new FileInfo(Path.Combine(dir.FullName, PortalUtils.GetAttachmentOnDiskFileName(entity)));
					if (fileInf.Exists)
						fileInf.Delete();
				}
			}
		}

		protected override void removeAllEntities()
		{
			// Every file in the attachment directory is deleted, not only files that belong to
			// goods attachments.
			base.removeAllEntities();
			if (_dataOnDisk)
			{
				DirectoryInfo dir = new DirectoryInfo(PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
				if (dir.Exists)
				{
					foreach (FileInfo fileInf in dir.GetFiles())
					{
						fileInf.Delete();
					}
				}
			}
		}

		/// <summary>
		/// When data changed, both the non-generic and the generic saved event are raised, each
		/// tagged AttachmentDataChanged = "1"; otherwise the base overload that takes only the
		/// entity is used.
		/// </summary>
		protected virtual void invokeEntitySavedEvent(IQIGoodsAttachment entity, Boolean dataModified) {
			if (dataModified) {
				IEntitySavedEvent nonGenericEvent = new EntitySavedEvent(this, entity, UseTemporaryTable);
				nonGenericEvent["AttachmentDataChanged"] = "1";
				EntitySavedEvent<IQIGoodsAttachment> entityGenericEvent = new EntitySavedEvent<IQIGoodsAttachment>(this, entity, UseTemporaryTable);
				entityGenericEvent["AttachmentDataChanged"] = "1";
				
				PortalController.Events.Invoke<IEntitySavedEvent>(nonGenericEvent);
				PortalController.Events.Invoke<IEntitySavedEvent<IQIGoodsAttachment>>(entityGenericEvent);
			} else {
				invokeEntitySavedEvent((QIGoodsAttachment)entity);
			}
		}
	}
}
