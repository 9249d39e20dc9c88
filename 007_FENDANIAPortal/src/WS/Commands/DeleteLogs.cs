/*
 * Deletes old operational data selected by a command XML: entries of the log entity, sync-queue
 * rows, user-settings rows and searched-term rows dated up to a cutoff, plus every file in the
 * image-cache folders of four modules. Execute checks the ExtAppID attribute, reads flags from a
 * DeleteLogParams element and runs each selected cleanup in its own try block, so one failing step
 * does not stop the others. Each failure is logged and collected through WriteExceptionToLog into
 * the shared _exceptions buffer. After all steps have run, Execute throws one exception carrying
 * the collected messages.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web.Hosting;
using System.Xml;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.WS.Commands
{
	/// <summary>
	/// Deletes logs from the database.
	/// </summary>
	public class DeleteLogs : ICommandExecutor
	{
		#region Fields

		/// <summary>
		/// Holds the error text gathered during an Execute run. WriteExceptionToLog creates it on
		/// the first failure, and the end of Execute reads it to decide whether to throw.
		/// </summary>
		private System.Text.StringBuilder _exceptions;

		#endregion

		#region ICommandExecutor Members
		/// <summary>
		/// Executes a command given by the commandName parameter.
		/// </summary>
		/// <param name="commandElement">Command element.</param>
		/// <returns>String containing XML output from the webservice.</returns>
		public object Execute(XmlNode commandElement)
		{
			// Accepts either a whole XmlDocument or an element, so the root element is used in
			// both cases.
			XmlElement elem = (commandElement is XmlDocument) ? ((XmlDocument)commandElement).DocumentElement : commandElement as XmlElement;

			string extAppID = elem.GetAttribute("ExtAppID");
			if (!PortalController.Settings.ExtAppID.Equals(extAppID))
				throw new Exception("External Application ID does not match.");

			// Searches the whole document for DeleteLogParams. Without it, nothing is deleted and
			// null is returned after the ExtAppID check has already passed.
			XmlElement deletePar = TELVINIA.Utils.Xml.XPathCache.SelectSingleNode(commandElement, "//./DeleteLogParams") as XmlElement;
			if (deletePar == null)
				return null;

			string toDate = deletePar.GetAttribute("ToDate");
			string logs = deletePar.GetAttribute("Logs");
			string syncQueue = deletePar.GetAttribute("SyncQueue");
			string imageCache = deletePar.GetAttribute("ImageCache");
			string userSettings = deletePar.GetAttribute("UserSettings");
			string searchedTerms = deletePar.GetAttribute("SearchedTerms");
			string dbSchema = PortalController.Settings.GetDBSchema();
			// The pattern is chosen by the characters present. A value with a space and a dot is
			// parsed with milliseconds, one with only a space to whole seconds, and any other as a
			// date alone at midnight. A missing or malformed ToDate makes ParseExact throw here,
			// before any deletion.
			DateTime dtTo = toDate.IndexOf(' ') > -1
				? (toDate.IndexOf('.') > -1 ? DateTime.ParseExact(toDate, "yyyy-MM-dd HH:mm:ss.fff", null) : DateTime.ParseExact(toDate, "yyyy-MM-dd HH:mm:ss", null))
				: DateTime.ParseExact(toDate, "yyyy-MM-dd", null);

			if (Tools.StringToBool(logs))
			{
				// log can be deleted in separate transaction
				try
				{
					// Log entries use a strict less-than on Date, while the SQL deletes below use
					// less-than-or-equal on their date columns.
					EntityHelper.RemoveEntities<IQILogItem>(new SqlEntityCondition("Date", dtTo, ComparsionOperator.LessThan));
				}
				catch (Exception ex)
				{
					PortalController.Logging.LogException(ex, "DeleteLogs", "Logs");
					WriteExceptionToLog(ex);
				}
			}

			if (Tools.StringToBool(syncQueue))
			{
				try
				{
					using (ISqlBasedProvider helper = new SqlHelper(PortalController.Settings.ConnectionString))
					using (IDbCommand cmd = helper.CreateCommand())
					{
						// The cutoff goes in as a typed parameter; only the table name is built
						// into the SQL text.
						cmd.CommandText = "DELETE FROM " + SqlHelper.MakeTableName(dbSchema, "qi_SyncQueue") + " WHERE Date <= @Date";	// dont use staticDBSchema
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Date", SqlDbType.DateTime, dtTo));
						helper.ExecSqlNonQuery(cmd);
					}
				}
				catch (Exception ex)
				{
					PortalController.Logging.LogException(ex, "DeleteLogs", "SyncQueue");
					WriteExceptionToLog(ex);
				}
			}

			if (Tools.StringToBool(userSettings))
			{
				// excluded system records (admin and admin_dnn, telvinia)
				try
				{
					using (ISqlBasedProvider helper = new SqlHelper(PortalController.Settings.ConnectionString))
					using (IDbCommand cmd = helper.CreateCommand())
					{
						// The CHARINDEX test keeps every row whose UserID contains a comma. Only
						// rows without a comma that were created on or before the cutoff are
						// removed.
						cmd.CommandText = "DELETE FROM " + SqlHelper.MakeTableName(dbSchema, "qi_UserSettings") + " WHERE (CHARINDEX(',', UserID) = 0) AND (CreateDate <= @Date)";	// dont use staticDBSchema
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Date", SqlDbType.DateTime, dtTo));
						helper.ExecSqlNonQuery(cmd);
					}
				}
				catch (Exception ex)
				{
					PortalController.Logging.LogException(ex, "DeleteLogs", "UserSettings");
					WriteExceptionToLog(ex);
				}
			}

			if (Tools.StringToBool(imageCache))
			{
				// The image cache is cleared without regard to the cutoff date. Each module gets
				// its own DeleteImageCache call, which catches its own errors.
				DeleteImageCache(FunctionModule.QIPortal);
				DeleteImageCache(FunctionModule.QIShop);
				DeleteImageCache(FunctionModule.QIHelpDesk);
				DeleteImageCache(FunctionModule.QIPublish);
			}

			if (Tools.StringToBool(searchedTerms))
			{
				try
				{
					using (ISqlBasedProvider helper = new SqlHelper(PortalController.Settings.ConnectionString))
					using (IDbCommand cmd = helper.CreateCommand())
					{
						cmd.CommandText = "DELETE FROM " + SqlHelper.MakeTableName(dbSchema, "qi_SearchedTerms") + " WHERE (LastSearchDate <= @Date)";   // dont use staticDBSchema
						cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Date", SqlDbType.DateTime, dtTo));
						helper.ExecSqlNonQuery(cmd);
					}
				}
				catch (Exception ex)
				{
					PortalController.Logging.LogException(ex, "DeleteLogs", "SearchedTerms");
					WriteExceptionToLog(ex);
				}
			}

			// Failures from every step reach the caller together here, after all selected steps
			// have run; deletions that succeeded stay done.
			if (_exceptions != null && _exceptions.Length > 0)
			{
				throw new Exception(_exceptions.ToString());
			}

			return null;
		}

		private void DeleteImageCache(FunctionModule module)
		{
			try
			{
				// Maps the module's virtual folder plus imageCache/ to a physical path; a missing
				// folder is skipped silently.
				string directory = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(module) + "imageCache/");
				if (Directory.Exists(directory))
				{
					// Only files directly in the folder are deleted, so subfolders and their files
					// remain. A failure on one file stops the loop for that module.
					foreach (string file in Directory.EnumerateFiles(directory, "*.*"))
					{
						File.Delete(file);
					}
				}
			}
			catch (Exception ex)
            {
				PortalController.Logging.LogException(ex, "DeleteLogs", "ImageCache-" + module.ToString());
				WriteExceptionToLog(ex);
			}
		}

		/// <summary>
		/// Appends the formatted message and a 50-dash separator line, so several failures read as
		/// separate blocks in the final exception.
		/// </summary>
		private void WriteExceptionToLog(Exception ex)
        {
			if (_exceptions == null)
				_exceptions = new StringBuilder();

			string errorMessage = PortalController.Logging.GetExceptionMessage(ex);
			_exceptions.AppendLine(errorMessage);
			_exceptions.AppendLine(new string('-', 50));
		}

		#endregion

		#region ICommandExecutor Members

		/// <summary>
		/// The command name is ignored; this overload delegates to the single-argument Execute.
		/// </summary>
		public object Execute(string commandName, XmlNode commandElement)
		{
			return Execute(commandElement);
		}

		public object Execute(string commandName, params object[] args)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
