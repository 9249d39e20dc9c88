/*
 * Persists help-desk attachment rows to the HelpDeskAttachments table and keeps their binary
 * content as files in the help-desk upload directories. A save writes the entity's data to disk
 * when it changed, settles the IsImported and FileSize values from configuration, per-item flags
 * and files already on disk, and then runs a single UPDATE-or-INSERT command keyed on IC and U.
 * Removals work the other way round: they delete the matching files and the database rows
 * together. Every query built by the base class passes through the overridable replaceValues hook
 * before it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using System.IO;
using System.Threading;
using TELVINIA.Utils;
using FENDANIA.Portal;
using System.Web.Hosting;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskAttachmentSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskAttachment>
	{
		/// <summary>
		/// Table name handed to the base initialize; all SQL for this factory targets it.
		/// </summary>
		private readonly string _sqlTableName = "HelpDeskAttachments";

		#region Constructors

		public QIHelpDeskAttachmentSQLFactory() {
			initialize();
		}

		public QIHelpDeskAttachmentSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskAttachmentSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize(_sqlTableName, QIHelpDeskAttachment.EntityProperties);
			// The identity is the composite of both columns, matching the WHERE [IC]=@IC AND
			// [U]=@U test in the save command.
			identityColumnName = "IC, U";
		}

		#endregion

		/// <summary>
		/// Returns the SQL unchanged here; subclasses can rewrite the text, and
		/// createEntitiesFromSqlQuery, exists and getCount all route their SQL through it before
		/// calling the base.
		/// </summary>
		protected virtual string replaceValues(string sql) {
			return sql;
		}

		protected override IEnumerable<QIHelpDeskAttachment> createEntitiesFromSqlQuery(string sql) {
			sql = replaceValues(sql);
			return base.createEntitiesFromSqlQuery(sql);
		}

		protected override bool exists(string sql) {
			sql = replaceValues(sql);
			return base.exists(sql);
		}

		protected override int getCount(string sql) {
			sql = replaceValues(sql);
			return base.getCount(sql);
		}

		/// <summary>
		/// Makes up to three write attempts, 100 ms apart, while the failure is an IOException, for
		/// example a file briefly locked by another process.
		/// </summary>
		private void saveData(string path, byte[] data) {
			int count = 0;

			while (true) {
				try {
					count++;
					File.WriteAllBytes(path, data);
				}
				catch (IOException) {
					// On the third IOException the loop gives up and the method returns without
					// throwing.
					if (count == 3)
						break;

					Thread.Sleep(100);
					continue;
				}
				catch {
					// Catch all !!!
				}

				// Reached after a successful write or after an exception of any other type; either
				// way the loop ends and nothing is rethrown.
				break;
			}
		}

		/// <summary>
		/// Builds the upsert command, writes the file content first, and then binds the parameters;
		/// IsImported and FileSize are decided only after several checks, so they are bound near
		/// the end. A null entity is ignored.
		/// </summary>
		protected override void saveEntity(QIHelpDeskAttachment entity, string[] updateTestColumns, bool useTransaction) {
			IDbCommand dr;
			bool dataUnavailable;
			bool importState;
			bool fromPortal;
			ISqlBasedProvider sqlHelper;
			int? fileSize;

			if (entity == null) return;

			// The global HelpDesk setting is the default; a non-empty NoData property on the
			// entity replaces it for this item only.
			dataUnavailable = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("HelpDesk", "NoDataAttachments"));
			// Per item settings override
			if (!entity.IsPropertyEmpty("NoData"))
				dataUnavailable = Tools.StringToBool(entity["NoData"].ToString());

			// An entity with both keys at zero has no identity yet, so temporary keys are assigned
			// before they are used in the file name and the WHERE clause.
			if (entity.IC == 0 && entity.U == 0) {
				long temporaryIC;
				int temporaryU;

				CreateTempICU(out temporaryIC, out temporaryU);
				entity.IC = temporaryIC;
				entity.U = temporaryU;
			}

			importState = (entity.State & EntityState.Import) == EntityState.Import;

			// Imported rows with no status yet start out as NotUploaded.
			if (importState && entity.ProcessStatus == 0)
				entity.ProcessStatus = (int)HelpDeskAttachmentProcessStatus.NotUploaded;

			sqlHelper = getSqlHelper();

			// V pøípadì, že se jedná pouze o záznam do první verze databáze pøílohy, tak stejnì nahráváme data, i když se pokoušíme
			// použít funkci DataUnavailable na true
			using (dr = sqlHelper.CreateCommand()) {
				// One batch: the UPDATE matches on IC and U, and when it touches no row,
				// @@ROWCOUNT is 0 and the same values are inserted, so one command serves both new
				// and existing attachments.
				dr.CommandText = String.Format("SET DATEFORMAT ymd\n"+
						"UPDATE {0} SET [LastUpdate]=@LastUpdate, [TicketDescIC]=@TicketDescIC, [TicketDescU]=@TicketDescU, [Name]=@Name, [FileName]=@FileName, [Type]=@Type, [FileSize]=@FileSize, [MD5Hash]=@MD5Hash, [ProcessStatus]=@ProcessStatus, [ErrorMessage]=@ErrorMessage, [SyncStartDate]=@SyncStartDate, [SyncEndDate]=@SyncEndDate, [SyncLastCallDate]=@SyncLastCallDate, [SyncRetryCount]=@SyncRetryCount, [SyncBytesSent]=@SyncBytesSent, [IsImported]=@IsImported, [ISDataState]=@ISDataState, [LastDataUpdate]=@LastDataUpdate WHERE [IC]=@IC AND [U]=@U \n" +
						"IF (@@ROWCOUNT = 0) INSERT INTO {0} ([InternalID], [IC], [U], [LastUpdate], [TicketDescIC], [TicketDescU], [Name], [FileName], [Type], [FileSize], [MD5Hash], [ProcessStatus], [ErrorMessage], [SyncStartDate], [SyncEndDate], [SyncLastCallDate], [SyncRetryCount], [SyncBytesSent], [IsImported], [ISDataState], [LastDataUpdate]) VALUES (@InternalID, @IC, @U, @LastUpdate, @TicketDescIC, @TicketDescU, @Name, @FileName, @Type, @FileSize, @MD5Hash, @ProcessStatus, @ErrorMessage, @SyncStartDate, @SyncEndDate, @SyncLastCallDate, @SyncRetryCount, @SyncBytesSent, @IsImported, @ISDataState, @LastDataUpdate)", SqlHelper.MakeTableName(dbSchema, this.TableName));

				// We don't need to resave the data again if value hasn't changed
				if (entity.IsPropertyModified("Data") && entity.Data != null && entity.Data.Length > 0) {
					string uploadPath;

					// Zápis dat do souboru
					uploadPath = HostingEnvironment.MapPath(PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk));

					// Imported data goes into an Import subfolder of the upload directory rather
					// than the directory itself.
					if (importState)
						uploadPath = Tools.EnsureEndingSeparator(uploadPath) + "Import";

					// Ujistíme se, že složka existuje
					if (!Directory.Exists(uploadPath))
						Directory.CreateDirectory(uploadPath);

					// The attachment file name comes from the controller, so the file can be found
					// again later from the entity alone.
					string filePath = String.Format("{0}{1}", Tools.EnsureEndingSeparator(uploadPath), HelpDeskController.Attachments.GetAttachmentFileName(entity));

					saveData(filePath, entity.Data);
				}

				// Both a missing id and Guid.Empty count as unset and get a fresh id.
				if (entity.InternalID == null || (entity.InternalID is Guid && ((Guid)entity.InternalID) == Guid.Empty)) {
					entity.CreateNewId();
				}

				// A string id is turned into a Guid because the parameter is UniqueIdentifier; a
				// string that is not a valid Guid makes the Guid constructor throw here.
				if (entity.InternalID is string)
					entity["InternalID"] = new Guid(entity.InternalID as string);

				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@InternalID", System.Data.SqlDbType.UniqueIdentifier, entity.InternalID));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", System.Data.SqlDbType.BigInt, entity.IC));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@U", System.Data.SqlDbType.Int, entity.U));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@LastUpdate", System.Data.SqlDbType.DateTime, entity.LastUpdate));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@TicketDescIC", System.Data.SqlDbType.BigInt, entity.TicketDescIC));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@TicketDescU", System.Data.SqlDbType.Int, entity.TicketDescU));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@Name", System.Data.SqlDbType.NVarChar, entity.Name));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@FileName", System.Data.SqlDbType.NVarChar, entity.FileName));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@Type", System.Data.SqlDbType.Int, (int)entity.Type));

				// When data is unavailable, or ISDataState is 1, the row is never flagged for
				// import.
				if (dataUnavailable || entity.ISDataState == 1)
				{
					entity.IsImported = false;
				}

				// An import request is dropped when it cannot be checked (no positive size or no
				// hash) or when an identical file is already on disk.
				if (entity.IsImported) {
					// If there is already an existing attachment with same file name, size and md5 hash, skip the import
					if (entity.FileSize > 0 && entity.MD5Hash != null) {
						var uploadPath = PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
						var filePath = String.Format("{0}{1}", uploadPath, HelpDeskController.Attachments.GetAttachmentFileName(entity));

						if (File.Exists(filePath)) {
							using (var rs = File.OpenRead(filePath)) {
								var hash = SecTools.GetMD5(rs);
								// Hashes are compared ignoring case, so upper- and lower-case hex
								// forms match.
								if (hash.Equals(entity.MD5Hash, StringComparison.InvariantCultureIgnoreCase))
								{
									entity.IsImported = false;
								}
							}
						}
					}
					else {
						entity.IsImported = false;
					}
				
				}

				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@MD5Hash", System.Data.SqlDbType.VarChar, entity.MD5Hash));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@ProcessStatus", System.Data.SqlDbType.Int, entity.ProcessStatus));

				if (entity.IsPropertyEmpty("ErrorMessage"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@ErrorMessage", System.Data.SqlDbType.NVarChar, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@ErrorMessage", System.Data.SqlDbType.NVarChar, -1, entity.ErrorMessage));

				if (entity.IsPropertyEmpty("SyncStartDate"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncStartDate", System.Data.SqlDbType.DateTime, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncStartDate", System.Data.SqlDbType.DateTime, entity.SyncStartDate));

				if (entity.IsPropertyEmpty("SyncEndDate"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncEndDate", System.Data.SqlDbType.DateTime, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncEndDate", System.Data.SqlDbType.DateTime, entity.SyncEndDate));

				if (entity.IsPropertyEmpty("SyncLastCallDate"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncLastCallDate", System.Data.SqlDbType.DateTime, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncLastCallDate", System.Data.SqlDbType.DateTime, entity.SyncLastCallDate));

				if (entity.IsPropertyEmpty("SyncRetryCount"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncRetryCount", System.Data.SqlDbType.Int, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncRetryCount", System.Data.SqlDbType.Int, entity.SyncRetryCount));

				if (entity.IsPropertyEmpty("SyncBytesSent"))
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncBytesSent", System.Data.SqlDbType.Int, null));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@SyncBytesSent", System.Data.SqlDbType.Int, entity.SyncBytesSent));

				// An empty FileSize property is written as NULL; columnAllowsNull permits this
				// column.
				fileSize = null;

				if (!entity.IsPropertyEmpty("FileSize"))
					fileSize = entity.FileSize;

				fromPortal = Tools.ToBool(entity["FromPortal"]);

				// Only for imports without data: a portal item whose FileSize is -1 takes its real
				// size from the file on disk, or the missing file is logged and the size stays -1.
				if ((importState && dataUnavailable))
				{
					if (entity.FileSize == -1 && fromPortal)
					{
						// V této situaci se FileSize doplní
						string filePath = PortalController.Settings.GetUploadDirectory(FunctionModule.HelpDesk) + entity.FileName;
						FileInfo fi = new FileInfo(filePath);

						if (!fi.Exists)
						{
							// Soubor neexistuje - byl smazán ???
							string text = PortalController.Globalization.GetText("Text.AttachmentDataNotFound", " Příloha \"%%\" (ID=%%): Soubor \"%%\" nebyl nalezen.");
							// Each %% marker is filled in turn; with the default text the split
							// gives four parts, so the result is part0 + Name + part1 + "IC,U" +
							// part2 + filePath + part3.
							var parts = text.Split(new string[] { "%%" }, StringSplitOptions.None);

							if (parts.Length > 1)
							{
								text = parts[0] + entity.Name;
								for (int i = 1; i < parts.Length; i++)
								{
									text += parts[i];

									if (i == 1)
										text += String.Format("{0},{1}", entity.IC, entity.U);
									else if (i == 2)
										text += filePath;
								}
							}

							// Musíme poslat nìkam hlášku
							PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "Portal.Sync", entity["System.ImportId"].ToString(), text);
						}
						else
						{
							// The file length is a long and is narrowed to int to fit the Int
							// column.
							fileSize = (int)fi.Length;
						}
					}
				}

				// Pokud nemame soubor, tak nemuzeme pozadavat stazeni souboru
				if (entity.Type == QIAttachmentTypes.File && entity.FileSize == -1 && fromPortal == false)
				{
					entity.IsImported = false;
				}

				// A true flag is written as 1; false is written as NULL, never as 0.
				if (entity.IsImported)
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@IsImported", System.Data.SqlDbType.Bit, true));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@IsImported", System.Data.SqlDbType.Bit, null));

				if (fileSize.HasValue)
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@FileSize", System.Data.SqlDbType.Int, fileSize.Value));
				else
					dr.Parameters.Add(SqlHelper.MakeSqlParameter("@FileSize", System.Data.SqlDbType.Int, null));


				// Empty properties are written as NULL, otherwise their values are written.
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@ISDataState", SqlDbType.Int, entity.IsPropertyEmpty("ISDataState") ? null : (object)entity.ISDataState));
				dr.Parameters.Add(SqlHelper.MakeSqlParameter("@LastDataUpdate", SqlDbType.DateTime, entity.IsPropertyEmpty("LastDataUpdate") ? null : (object)entity.LastDataUpdate));

				try {
					// The saved event fires only after the command succeeds; any exception
					// propagates unchanged.
					sqlHelper.ExecSqlNonQuery(dr);

					invokeEntitySavedEvent(entity);
				}
				catch (Exception) {
					throw;
				}
			}
		}

		/// <summary>
		/// Picks the directory from ProcessStatus: anything below Uploaded is still in the temp
		/// upload directory, otherwise the file is in the main upload directory.
		/// </summary>
		protected override void removeEntity(QIHelpDeskAttachment attachment) {
			string path;

			path = attachment.ProcessStatus < (int)HelpDeskAttachmentProcessStatus.Uploaded ? PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk) : PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk);
			path = String.Format("{0}{1}", path, HelpDeskController.Attachments.GetAttachmentFileName(null as IQIHelpDeskTicket, attachment));

			// The file is deleted before the row, so if the delete throws, the database row
			// remains.
			File.Delete(path);

			base.removeEntity(attachment);
		}

		/// <summary>
		/// Clears the table first and then deletes every file at the top level of both the upload
		/// and temp upload directories; subfolders such as Import are not touched.
		/// </summary>
		protected override void removeAllEntities() {
			base.removeAllEntities();

			DirectoryInfo di = new DirectoryInfo(PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk));
			foreach (var fi in di.GetFiles()) {
				fi.Delete();
			}

			di = new DirectoryInfo(PortalController.Settings.GetPhysicalTempUploadDirectory(FunctionModule.HelpDesk));
			foreach (var fi in di.GetFiles()) {
				fi.Delete();
			}
		}

		/// <summary>
		/// A NonMatchingCondition deletes nothing, and a null or empty condition matches the whole
		/// table.
		/// </summary>
		protected override void removeEntities(Condition condition) {
			String where;
			String sql;
			ArrayList arr;

			if (condition is NonMatchingCondition)
				return;

			where = condition == null ? "" : condition.ToString();

			if (!String.IsNullOrEmpty(where))
				where = " WHERE " + where;

			// The affected rows are read before the base deletion, because their file names can no
			// longer be queried afterwards.
			sql = "SELECT IC, U, TicketDescIC, TicketDescU, FileName FROM " + base.FullTableName + where;
			arr = getSqlHelper().ExecSqlReaderToArrayList(sql);

			base.removeEntities(condition);

			if (arr != null && arr.Count > 0) {
				for (int i = 0; i < arr.Count; i++) {
					object[] oi;
					string fileName;
					string path;

					oi = arr[i] as object[];

					// IC musí být bigint (0 = 0)
					if ((int)oi[1] == 0) {
						// Column order is IC, U, TicketDescIC, TicketDescU, FileName, so a row 55,
						// 0, 10, 1, "report.pdf" gives "10_1_55_0_report.pdf"; only rows whose U
						// value is 0 have their file deleted.
						fileName = String.Format("{0}_{1}_{2}_{3}_{4}", oi[2], oi[3], oi[0], oi[1], Path.GetFileName(oi[4] as string));
						path = String.Format("{0}{1}", PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.HelpDesk), fileName);

						File.Delete(path);
					}
				}
			}
		}
			
		/// <summary>
		/// IsImported and FileSize are written as NULL by saveEntity, so they are allowed to be
		/// null whatever their letter case.
		/// </summary>
		protected override bool columnAllowsNull(string columnName) {
			string columnNameLower = columnName.ToLowerInvariant();
			if ("isimported".Equals(columnNameLower) || "filesize".Equals(columnNameLower))
				return true;
			else
				return base.columnAllowsNull(columnName);
		}

		/// <summary>
		/// NoData and FromPortal are per-item flags read during saveEntity; they are not table
		/// columns, so they are kept out of generated SQL.
		/// </summary>
		protected override bool isPropertyPersistable(IEntityPropertyMapper mapper, QIHelpDeskAttachment entity, string propertyName, bool isSaveQuery) {
			if ("NoData".Equals(propertyName) || "FromPortal".Equals(propertyName))
				return false;

			return base.isPropertyPersistable(mapper, entity, propertyName, isSaveQuery);
		}
	}
}
