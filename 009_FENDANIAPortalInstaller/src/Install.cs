/*
 * Installs portal packages delivered as zip archives. The archive is unpacked into a target
 * directory, optionally after first zipping up the existing files it will overwrite. An XML
 * installation script found there is then run through the XmlScriptEngine instance this class
 * holds. The variable names this class puts into that engine (ZIPFile, TargetDir, ScriptName,
 * ScriptFullPath, TemplatesSubDir) are the same keys InstallDB, WriteToWebConfig and the SQL
 * script runners read from their Hashtable argument. InstallDB connects, or falls back to an admin
 * connection, optionally creates the database, then applies schema, data and update scripts in
 * that order after substituting placeholders such as {DBName}, {DBOwner} and {DBCollate}. Progress
 * and errors are appended to ~/WebInstaller.log by writeInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using TELVINIA.Utils.Xml;
using TELVINIA.Utils.Data;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Data.SqlClient;
using TELVINIA.XmlScriptEngine;
using System.Web.Hosting;
using static TELVINIA.Utils.ServiceContainer;
using TELVINIA.Utils.Configuration;
using System.Web;
using TELVINIA.Utils.Web;
using TELVINIA.Utils;
using FENDANIA.Portal.Security;
using SqlConnectionStringBuilder = TELVINIA.Utils.Data.SqlConnectionStringBuilder;
namespace FENDANIA.Portal.Installer
{
	public class Install
	{
		/// <summary>
		/// One engine serves every script run on this instance, so variables added by earlier calls
		/// remain in the same Variables collection for later scripts.
		/// </summary>
		private TELVINIA.XmlScriptEngine.Engine _scriptEngine;
		private string _logFile;
		/// <summary>
		/// Defaults to true; when false, writeInfo drops every message.
		/// </summary>
		private bool _writeToLogFile = true;
		public Install()
		{
			_scriptEngine = new TELVINIA.XmlScriptEngine.Engine();
			_scriptEngine.IsInHostingEnvironment = true;
			IConfigManager conf = ApplicationServiceContainer.GetService<IConfigManager>();
			string templatesSD = null;
			if (conf != null)
				templatesSD = conf.GetValue("", "TemplatesDir");
			// TemplatesSubDir stays null when no config manager is registered or TemplatesDir is
			// unset; otherwise the trailing slash is removed, so "~/Templates/" becomes
			// "~/Templates".
			if (!String.IsNullOrEmpty(templatesSD))
				templatesSD = VirtualPathUtility.RemoveTrailingSlash(templatesSD);
			_scriptEngine.Variables["TemplatesSubDir"] = templatesSD;
			// The log sits in the web application root; writeInfo only appends to it and never
			// truncates it.
			_logFile = HostingEnvironment.MapPath("~/WebInstaller.log");
		}

		public bool WriteToLogFile
		{
			get { return _writeToLogFile; }
			set { _writeToLogFile = value; }
		}
		string _zipFileName = null;

		public string ZipFileName
		{
			get { return _zipFileName; }
			set
			{
				_zipFileName = value;
				// Clearing the cached file list makes the next GetAllZipFileEntries call read the
				// newly assigned archive.
				_fileEntriesCache = null;
			}
		}
		string[] _fileEntriesCache = null;
		string[] _dirEntriesCache = null;
		/// <summary>
		/// Reads the archive once per ZipFileName value and then returns the same array. A missing
		/// archive yields null, which leaves the cache empty, so the file is checked again on the
		/// next call.
		/// </summary>
		public string[] GetAllZipFileEntries()
		{
			if (_fileEntriesCache == null)
				_fileEntriesCache = GetAllZipFileEntries(ZipFileName);
			return _fileEntriesCache;
		}

		public string[] GetAllZipFileEntries(string fileName)
		{
			// A missing archive gives null rather than an exception; an archive with no file
			// entries gives an empty array.
			if (!File.Exists(fileName))
				return null;
			List<string> res = new List<string>();
			using (ZipFile zip = new ZipFile(fileName))
			{
				foreach (ZipEntry entry in zip)
				{
					if (entry.IsFile)
						res.Add(entry.Name);
				}
			}
			return res.ToArray();
		}
		public string[] GetAllZipDirEntries()
		{
			if (_dirEntriesCache == null)
				_dirEntriesCache = GetAllZipDirEntries(ZipFileName);
			return _dirEntriesCache;
		}

		/// <summary>
		/// Same scan as for files, but keeps only directory entries, with names exactly as stored
		/// in the archive.
		/// </summary>
		public string[] GetAllZipDirEntries(string fileName)
		{
			if (!File.Exists(fileName))
				return null;
			List<string> res = new List<string>();
			using (ZipFile zip = new ZipFile(fileName))
			{
				foreach (ZipEntry entry in zip)
				{
					if (entry.IsDirectory)
						res.Add(entry.Name);
				}
			}
			return res.ToArray();
		}

		public string GetZipEntryAsString(string entryName)
		{
			return GetZipEntryAsString(ZipFileName, entryName);
		}

		public string GetZipEntryAsString(string fileName, string entryName)
		{
			// Returns null both when the archive is missing and when it has no entry with that
			// exact name.
			if (!File.Exists(fileName))
				return null;
			string res = null;
			using (ZipFile zip = new ZipFile(fileName))
			{
				ZipEntry entry = zip.GetEntry(entryName);
				if (entry == null)
					return null;
				using (Stream zipStream = zip.GetInputStream(entry))
				{
					// The reader honours a UTF-8 or UTF-16 byte order mark and otherwise decodes
					// as UTF-8; the whole entry is read into memory.
					using (StreamReader sr = new StreamReader(zipStream, true))
					{
						res = sr.ReadToEnd();
					}
				}
			}
			return res;
		}
		public void ExtractZipFile(string fileName, string targetDirectory)
		{
			// Every entry is validated before anything is written. A single entry resolving
			// outside targetDirectory, for example "../web.config", aborts with a ZipException
			// before FastZip runs.
			using (ZipFile zip = new ZipFile(fileName))
			{
				foreach (ZipEntry entry in zip)
				{
					if (!isInsideDirectory(targetDirectory, Path.Combine(targetDirectory, entry.Name)))
						throw new ZipException("Entry " + entry.Name + " is outside of the target directory");
				}
			}
            // FastZip then extracts the entries, creating empty directories and restoring each
            // entry's timestamp.
            FastZip fz = new FastZip();
            fz.CreateEmptyDirectories = true;
            fz.RestoreDateTimeOnExtract = true;
            fz.ExtractZip(fileName, targetDirectory, null);
		}

		public void UnzipFileWithBackup(string fileName, string targetDirectory, string backupFileName)
		{
			UnzipFileWithBackup(fileName, targetDirectory, backupFileName, CompressionMethod.Deflated);
		}

		/// <summary>
		/// The backup stores the current versions of files the package will overwrite, under the
		/// same entry names, so extracting the backup over targetDirectory puts them back. Files
		/// that the package newly adds are not recorded in it.
		/// </summary>
		public void UnzipFileWithBackup(string fileName, string targetDirectory, string backupFileName, CompressionMethod compressionMethod)
		{
			// The backup's folder is created first because ZipFile.Create cannot write into a
			// missing directory.
			if (!Directory.Exists(Path.GetDirectoryName(backupFileName)))
				Directory.CreateDirectory(Path.GetDirectoryName(backupFileName));
			//First make backup file
			using (ZipFile backupZip = ZipFile.Create(backupFileName))
			{
				backupZip.BeginUpdate();
				using (ZipFile zip = new ZipFile(fileName))
				{
					foreach (ZipEntry entry in zip)
					{
						string curFileName = Path.Combine(targetDirectory, entry.Name);
						// Entries resolving outside the target are left out of the backup;
						// ExtractZipFile below then rejects the package because of them.
						if (!isInsideDirectory(targetDirectory, curFileName))
							continue;
						if (entry.IsFile && File.Exists(curFileName))
						{
							// fileDataSource opens the file only when CommitUpdate writes the
							// archive, so no file handles are held while entries are collected.
							backupZip.Add(new fileDataSource(curFileName), entry.Name);
						}
						else if (entry.IsDirectory && Directory.Exists(curFileName))
						{
							backupZip.AddDirectory(entry.Name);
						}
					}
				}
				backupZip.CommitUpdate();
			}
			// Extraction starts only after the backup is committed and closed, so the backup holds
			// the files as they were before being overwritten.
			ExtractZipFile(fileName, targetDirectory);
		}

		/// <summary>
		/// Unlike ExtractZipFile, this skips and logs unsafe entries instead of aborting. A failure
		/// on one file is logged by extractEntry and the remaining entries continue; a missing
		/// archive returns without doing anything.
		/// </summary>
		public void UnzipFile(string fileName, string targetDirectory)
		{
			if (!File.Exists(fileName))
				return;
			using (ZipFile zipf = new ZipFile(fileName))
			{
				foreach (ZipEntry entry in zipf)
				{
					string curFileName = Path.Combine(targetDirectory, entry.Name);
					if (!isInsideDirectory(targetDirectory, curFileName))
					{
						writeInfo(String.Format("<span style=\"color:red;\">Cannot expand {0} (outside of the target directory)</span><br/>\n", entry.Name));
						continue;
					}
					if (entry.IsFile)
					{
						writeInfo("Expanding " + curFileName + "<br/>\n");
						extractEntry(zipf, entry, curFileName);
					}
					else if (entry.IsDirectory)
					{
						Directory.CreateDirectory(curFileName);
					}
				}
			}
		}

		/// <summary>
		/// Resolves both paths to absolute form and checks containment by prefix. With base
		/// "C:\site", entry "bin/a.dll" gives "C:\site\bin\a.dll", which is inside; "..\x.txt"
		/// gives "C:\x.txt", which is outside.
		/// </summary>
		private static bool isInsideDirectory(string baseDirectory, string path)
		{
			// The root always ends in exactly one separator, so "C:\site" does not prefix-match
			// "C:\site2\file". An empty base means the process's current directory.
			string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			// The second test accepts a path that is the base directory itself, such as an entry
			// "./".
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
				|| (full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Overwrites any existing file. Afterwards, creation, last-write and last-access times are
		/// all set to the entry's timestamp. Any exception, including a parent folder that does not
		/// exist yet, is logged and swallowed, so the caller carries on with the next entry.
		/// </summary>
		private void extractEntry(ZipFile zipFile, ZipEntry entry, string targetName)
		{
			try
			{
				byte[] buffer;
				using (FileStream fs = File.Create(targetName))
				{
					buffer = new byte[4096];
					using (Stream zipStream = zipFile.GetInputStream(entry))
					{
						StreamUtils.Copy(zipStream, fs, buffer);
					}
				}
				FileInfo fi = new FileInfo(targetName);
				DateTime dt;
				fi.LastWriteTime = fi.LastAccessTime = dt = entry.DateTime;
				fi.CreationTime = dt;
			}
			catch (Exception ex)
			{
				writeInfo(String.Format("<span style=\"color:red;\">Cannot expand {0} ({1})</span><br/>\n", targetName, ex.Message));
			}
		}

		public void DoInstall(string fileName, string targetDirectory)
		{
			DoInstall(fileName, targetDirectory, null);
		}
		public void DoInstall(string fileName, string targetDirectory, string backupFileName)
		{
			// Without a backup name the package is unpacked entry by entry; with one, it is backed
			// up and then extracted all-or-nothing.
			if (string.IsNullOrEmpty(backupFileName))
				UnzipFile(fileName, targetDirectory);
			else
			{
				if (string.IsNullOrEmpty(backupFileName))
					backupFileName = string.Format("bkp_{0}.zip", Path.GetFileNameWithoutExtension(fileName));
				// Keeps an existing backup. If "bkp_site.zip" exists, "bkp_site_0.zip",
				// "bkp_site_1.zip" and so on are tried, and the first free name is used.
				if (File.Exists(backupFileName))
				{
					int i = 0;
					while (File.Exists(backupFileName.Replace(".zip", "_" + i.ToString() + ".zip"))) i++;
					backupFileName = backupFileName.Replace(".zip", "_" + i.ToString() + ".zip");
				}
				UnzipFileWithBackup(fileName, targetDirectory, backupFileName);
				_scriptEngine.Variables.Add("BackupZIPFile", fileName);
			}
			// The installation script runs after extraction in both branches, because it is looked
			// up inside targetDirectory.
			DoInstallWithoutUnzip(fileName, targetDirectory);
		}
		/// <summary>
		/// path is used only for its file name: "Portal_3.zip" makes it look for "Portal_3.config"
		/// in targetDirectory, then "Installation.config". If neither exists it returns without
		/// running anything.
		/// </summary>
		public void DoInstallWithoutUnzip(string path, string targetDirectory)
		{
			//Process the configuration script
			XmlDocument doc = new XmlDocument();
			string scriptName = Path.GetFileNameWithoutExtension(path) + ".config";
			string scriptFullName = Path.Combine(targetDirectory, scriptName);
			if (!File.Exists(scriptFullName))
			{
				scriptFullName = Path.Combine(targetDirectory, "Installation.config");
				if (!File.Exists(scriptFullName))
					return;
			}
			doc.Load(scriptFullName);
			// These variables are set before Process so the script can refer to the package,
			// target folder and its own location.
			_scriptEngine.Variables.Add("ZIPFile", path);
			_scriptEngine.Variables.Add("TargetDir", targetDirectory);
			_scriptEngine.Variables.Add("ScriptName", Path.GetFileName(scriptFullName));
			_scriptEngine.Variables.Add("ScriptFullPath", scriptFullName);
			_scriptEngine.Process(doc);
		}

		/// <summary>
		/// Publishes the script's name and full path to the engine, then runs it like a
		/// stream-based script.
		/// </summary>
		public void ExecuteScript(string path)
		{
			_scriptEngine.Variables.Add("ScriptName", Path.GetFileName(path));
			_scriptEngine.Variables.Add("ScriptFullPath", path);
			ExecuteScript(File.OpenRead(path));
		}
		/// <summary>
		/// The whole stream is parsed as one XML document and handed to the shared engine.
		/// </summary>
		public void ExecuteScript(Stream inStream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(inStream);
			_scriptEngine.Process(doc);
		}
		/// <summary>
		/// A Value attribute on the named child of the root takes precedence over the element's
		/// inner text; a missing element gives null.
		/// </summary>
		private string getConfigValue(XmlDocument config, string name)
		{
			XmlElement el = config.DocumentElement[name];
			if (el != null)
			{
				if (el.HasAttribute("Value")) return el.GetAttribute("Value");
				else return el.InnerText;
			}
			else
				return null;
		}
		private string getConfigValue(IDictionary variables, string name)
		{
			return getConfigValue(variables, name, null);
		}
		/// <summary>
		/// An absent key or a null value both give defaultValue; anything else is converted with
		/// ToString.
		/// </summary>
		private string getConfigValue(IDictionary variables, string name, string defaultValue)
		{
			object res = variables[name];
			return (res == null) ? defaultValue : res.ToString();
		}

		/// <summary>
		/// Returns the portal user's connection string, not the admin one. Scripts run in this
		/// order: create database (admin fallback only), Portal_schema*.sql, Portal_data.sql,
		/// Portal_update*.sql, then the DBCollate row. Any SQL failure is logged and rethrown.
		/// </summary>
		public string InstallDB(Hashtable variables)
		{
			string fName = Path.GetFileName(getConfigValue(variables, "ZIPFile"));
			// usePortal is true when ZIPFile is unset or its name starts with RPortal, DPortal or
			// PPortal (case-insensitive). It decides where the connection string and collation
			// come from and whether the scripts folder gets a default.
			bool usePortal = (string.IsNullOrEmpty(fName) || fName.StartsWith("RPortal", StringComparison.InvariantCultureIgnoreCase)
				|| fName.StartsWith("DPortal", StringComparison.InvariantCultureIgnoreCase) || fName.StartsWith("PPortal", StringComparison.InvariantCultureIgnoreCase));
			string cStringAdmin = getConfigValue(variables, "AdminConnectionString");
			string cString = getConfigValue(variables, "ConnectionString");
			//Used for creating DB only if web.config was already updated
			if (string.IsNullOrEmpty(cString) && usePortal)
			{
				// This reads the SiteSqlServer entry from web.config in TargetDir, which only
				// exists after WriteToWebConfig or an earlier install has written it.
				cString = loadCStringFromWebConfig(variables);
			}
			// The trailing separator lets {DBFilePath} be followed directly by the file name in
			// the create scripts.
			string DBFilesPath = Tools.EnsureEndingSeparator(HttpCallContext.Current.Server.MapPath("~/App_data"));
			string DBFileName = getConfigValue(variables, "DBFileName");
			//Parse ConnectionString
			string DBName;
			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(cString);
			Exception lastException;
			bool adminCStringUsed = false;

			string portalUserPwd = getConfigValue(variables, "PortalUserPassword");
			AesQI cr = new FENDANIA.Portal.Security.AesQI();
			// Password resolution: an empty PortalUserPassword keeps the connection string's own
			// password, or forces an empty one when SQL authentication is used. A supplied value
			// is decrypted with AesQI and written into the connection string.
			if (string.IsNullOrEmpty(portalUserPwd))
			{
				if (string.IsNullOrEmpty(csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.Password)))
				{
					if (!Tools.StringToBool(csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.IntegratedSecurity)))
					{
						portalUserPwd = "";
						csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.Password, portalUserPwd);
					}
				}
				else
				{
					portalUserPwd = csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.Password);
				}
			}
			else
			{
				portalUserPwd = cr.Decrypt(portalUserPwd);
				csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.Password, portalUserPwd);
			}
			cString = csb.ToString();
			// Captured before any admin fallback, so the returned string is always the portal
			// user's connection with the resolved password.
			string resCString = cString;
			writeInfo("Testing Connection String");
			if (!SqlHelper.TestConnection(cString, out lastException))
			{
				writeInfo(string.Format("TestConnection failed\n{0}\nStack:\n{1}\n", lastException.Message, lastException.StackTrace));
				if (string.IsNullOrEmpty(cStringAdmin))
				{
					// Without AdminConnectionString, the fallback reuses the same server but
					// targets master with integrated security and no user name or password.
					csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.InitialCatalog, "master");
					csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.UserID, "");
					csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.Password, "");
					csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.IntegratedSecurity, Boolean.TrueString);
					cStringAdmin = csb.ConnectionString;
				}
				if (csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.InitialCatalog).Equals("master", StringComparison.InvariantCultureIgnoreCase))
				{
					csb.SetProperty(SqlConnectionStringBuilder.KnownProperties.InitialCatalog, "master");
				}
				// If the admin connection also fails, its exception propagates and nothing is
				// created.
				if (!SqlHelper.TestConnection(cStringAdmin, out lastException))
					throw lastException;
				cString = cStringAdmin;
				adminCStringUsed = true;
				// The catalog cannot be taken from the connection string here, because the
				// database may not exist yet; the DBName variable names it instead.
				DBName = getConfigValue(variables, "DBName");
			}
			else
			{
				DBName = csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.InitialCatalog);
			}

			string DBCollate = null;
			if (!usePortal)
			{
				// Non-portal packages take the collation from variables. Portal packages read the
				// DBCollate row from qi_Configuration, so a missing row means no COLLATE clause.
				DBCollate = getConfigValue(variables, "DBCollate");
			}
			else
			{
				using (SqlHelper helper = new SqlHelper(cString))
				{
					string sql = "SELECT Value from qi_Configuration WHERE [Name] = 'DBCollate'";
					object retVal = helper.ExecSqlScalar(sql);
					if (retVal != null && !(retVal is DBNull))
						DBCollate = retVal.ToString();
				}
			}
			// With DBCollate "Latin1_General", {DBCollate} becomes "COLLATE Latin1_General_CI_AI";
			// when it is empty, the placeholder becomes an empty string.
			string strDBCollate = String.IsNullOrEmpty(DBCollate) ? string.Empty : "COLLATE " + DBCollate + "_CI_AI";
			string DBOwner = getConfigValue(variables, "DBOwner");
			//As install script could have no DBOwner at all, we have to try to get DBOwner from web.config
			//At least we will use dbo as DBOwner which is standard SQL Server DB Owner
			if (string.IsNullOrEmpty(DBOwner) || "{DBOwner}".Equals(DBOwner))
			{
				DBOwner = "dbo";
				XPathDocument doc = new XPathDocument(Tools.EnsureEndingSeparator(HttpCallContext.Current.Server.MapPath("~")) + "web.config");
				XmlElement providerEl = XPathCache.SelectSingleNode(doc, "/configuration/dotnetnuke/data[@defaultProvider='SqlDataProvider']/providers/add[@name='SqlDataProvider']") as XmlElement;
				if (providerEl != null)
					DBOwner = providerEl.GetAttribute("databaseOwner");
				writeInfo(string.Format("DBOwner: {0}\n", DBOwner));
			}
			// Both spellings are normalised. "dbo" gives strDBOwner "dbo" and DBOwner "dbo.";
			// "dbo." gives the same pair.
			string strDBOwner = DBOwner;
			if (DBOwner.EndsWith("."))
				strDBOwner = DBOwner.Substring(0, DBOwner.Length - 1);
			else
				DBOwner = DBOwner + ".";

			string strDBVersion = getConfigValue(variables, "PortalVersion");
			string sqlScriptsPath = getConfigValue(variables, "SQLScriptsPath");
			if (string.IsNullOrEmpty(sqlScriptsPath) && !usePortal)
				sqlScriptsPath = "~/Install/QIPortal/Install/DB/";
			sqlScriptsPath = HttpCallContext.Current.Server.MapPath(sqlScriptsPath);
			// If the folder is missing, nothing is executed, but the method still logs success and
			// returns the connection string.
			if (Directory.Exists(sqlScriptsPath))
			{
				string portal_createDB = null;
				// A database is created only on the admin fallback path; a working portal
				// connection means the database already exists.
				if (adminCStringUsed)
				{
					StringBuilder sb = null;
					if (File.Exists(Path.Combine(sqlScriptsPath, "Portal_createDB.sql")))
					{
						writeInfo("Reading Portal_createDB.sql\n");
						sb = new StringBuilder(File.ReadAllText(Path.Combine(sqlScriptsPath, "Portal_createDB.sql")));
					}
					else if (File.Exists(Path.Combine(sqlScriptsPath, "Portal_createDB_attach.sql")))
					{
						// The attach script is used only when {DBFileName}.mdf is already present
						// in App_data.
						if (File.Exists(Path.Combine(DBFilesPath, string.Format("{0}.mdf", DBFileName))))
						{
							writeInfo("Reading Portal_createDB_attach.sql\n");
							sb = new StringBuilder(File.ReadAllText(Path.Combine(sqlScriptsPath, "Portal_createDB_attach.sql")));
						}
					}
					if (sb != null)
					{
						//we have sql script or template for DB creation. It must be always started
						sb = sb.Replace("GO\r\n", "\r\n").Replace("go\r\n", "\r\n")
							.Replace("{DBName}", DBName).Replace("'{DBOwner}'", string.Format("'{0}'", strDBOwner)).Replace("[{DBOwner}]", string.Format("[{0}]", strDBOwner))
							.Replace("{DBOwner}", DBOwner).Replace("{DBCollate}", strDBCollate).Replace("{DBFilePath}", DBFilesPath)
							.Replace("{DBFileName}", (string.Format("{0}.mdf", DBFileName)))
							.Replace("{DBLogName}", (string.Format("{0}_log.ldf", DBFileName))).Replace("{PortalUserPwd}", portalUserPwd);
						checkSQLForEndingGo(sb);
						portal_createDB = sb.ToString();
					}
				}

				writeInfo("Reading Portal_schema*.sql\n");
				string[] portalSchemaFiles = Directory.GetFiles(sqlScriptsPath, "Portal_schema*.sql");
				// Names sort as strings, so Portal_schema10.sql runs before Portal_schema2.sql
				// unless numbers are padded.
				Array.Sort(portalSchemaFiles);

				writeInfo("Reading Portal_data.sql\n");
				string portalData = null;
				if (File.Exists(Path.Combine(sqlScriptsPath, "Portal_data.sql")))
				{
					portalData = File.ReadAllText(Path.Combine(sqlScriptsPath, "Portal_data.sql"));
					portalData = portalData.Replace("GO\r\n", "\r\n").Replace("go\r\n", "\r\n")
					  .Replace("{DBName}", DBName).Replace("'{DBOwner}'", string.Format("'{0}'", strDBOwner)).Replace("[{DBOwner}]", string.Format("[{0}]", strDBOwner))
					  .Replace("{DBOwner}", DBOwner).Replace("{DBCollate}", strDBCollate).Replace("{PortalVersion}", strDBVersion);
					// Same trimming as checkSQLForEndingGo, applied to a string: a final "\r\nGO"
					// with no line break after it survives the GO replacements above.
					if (portalData.EndsWith("\r\nGO", StringComparison.InvariantCultureIgnoreCase))
						portalData = portalData.Substring(0, portalData.Length - 4);
				}
				//Update scripts

				writeInfo("Reading Portal_update.sql\n");
				string[] updateScripts = Directory.GetFiles(sqlScriptsPath, "Portal_update*.sql");
				Array.Sort(updateScripts);

				// UseSQLTransaction defaults to false. Without it, scripts that succeeded before a
				// failure stay applied.
				bool updateInTransaction = Tools.StringToBool(getConfigValue(variables, "UseSQLTransaction", "false"));

				string tmpSQL = null;
				using (SqlHelper helper = new SqlHelper(cString))
				{
					helper.Timeout = 600;
					if (updateInTransaction)
						helper.BeginTransaction();
					try
					{
						if (adminCStringUsed && !string.IsNullOrEmpty(portal_createDB))
						{
							writeInfo("Checking/creating DB file.");
							tmpSQL = portal_createDB;
							helper.ExecSqlNonQuery(portal_createDB);
						}

						for (int i = 0; i < portalSchemaFiles.Length; i++)
						{
							writeInfo(string.Format("Applying DB Schema \"{0}\"", Path.GetFileName(portalSchemaFiles[i])));
							StringBuilder sb = new StringBuilder(File.ReadAllText(portalSchemaFiles[i]));
							sb = sb.Replace("{DBName}", DBName).Replace("'{DBOwner}'", string.Format("'{0}'", strDBOwner)).Replace("[{DBOwner}]", string.Format("[{0}]", strDBOwner))
								.Replace("{DBOwner}", DBOwner).Replace("{DBCollate}", strDBCollate).Replace("{PortalVersion}", strDBVersion)
								.Replace("GO\r\n", "\r\n").Replace("go\r\n", "\r\n");
							checkSQLForEndingGo(sb);
							tmpSQL = sb.ToString();
							helper.ExecSqlNonQuery(tmpSQL);
						}
						if (!string.IsNullOrEmpty(portalData))
						{
							writeInfo("Filling initial data.");
							tmpSQL = portalData;
							helper.ExecSqlNonQuery(portalData);
						}
						for (int i = 0; i < updateScripts.Length; i++)
						{
							writeInfo(string.Format("Applying update script \"{0}\"", Path.GetFileName(updateScripts[i])));
							StringBuilder sb = new StringBuilder(File.ReadAllText(updateScripts[i]));
							sb = sb.Replace("{DBName}", DBName).Replace("'{DBOwner}'", string.Format("'{0}'", strDBOwner)).Replace("[{DBOwner}]", string.Format("[{0}]", strDBOwner))
								.Replace("{DBOwner}", DBOwner).Replace("{DBCollate}", strDBCollate).Replace("{PortalVersion}", strDBVersion)
								.Replace("GO\r\n", "\r\n").Replace("go\r\n", "\r\n");
							checkSQLForEndingGo(sb);
							tmpSQL = sb.ToString();
							helper.ExecSqlNonQuery(tmpSQL);
						}
						//Add DBCollate in configuration table
						if (!usePortal && !string.IsNullOrEmpty(DBCollate))
						{
							// Single quotes are doubled so a collation name containing one still
							// forms a valid string literal.
							string sql = string.Format("INSERT INTO {1}qi_Configuration(Name, Value) VALUES ('DBCollate', '{0}')", DBCollate.Replace("'", "''"), DBOwner);
							tmpSQL = sql;
							helper.ExecSqlNonQuery(sql);
						}
						if (updateInTransaction)
							helper.CommitTransaction();
					}
					catch (Exception ex)
					{
						//DO NOT TRY TO UPDATE DB !
						writeInfo(string.Format("Exception: {0}\nStack:\n{1}\n", ex.Message, ex.StackTrace));
						if (updateInTransaction)
						{
							try
							{
								writeInfo("Transaction rollback");
								helper.RollbackTransaction();
							}
							catch
							{
							}
						}
						// For SQL errors, every entry in Errors is logged with its number,
						// severity, procedure and line, since one batch can raise several.
						SqlException sqlException = ex as SqlException;
						if (sqlException != null)
						{
							string s = "\n";
							for (int i = 0; i < sqlException.Errors.Count; i++)
							{
								SqlError currError = sqlException.Errors[i];
								s += new string('-', 50) + "\nSQL Error " + i.ToString() + ": \n"
									+ "\t Message: " + currError.Message + "\n"
									+ "\t Class: " + currError.Class.ToString() + "\n"
									+ "\t Number: " + currError.Number.ToString() + "\n"
									+ "\t State: " + currError.State.ToString() + "\n"
									+ "\t Source: " + currError.Source + "\n"
									+ "\t Procedure: " + currError.Procedure + "\n"
									+ "\t Line: " + currError.LineNumber.ToString() + "\n";
							}
							writeInfo(string.Format("SqlException: \n{0}\n", s));
						}
						if (!string.IsNullOrEmpty(tmpSQL))
						{
							// Writes the failing batch to ~/SQLScript.err for inspection. Any
							// occurrence of the password, which {PortalUserPwd} may have inserted,
							// is replaced with asterisks first.
							string errSQL = string.IsNullOrEmpty(portalUserPwd) ? tmpSQL : tmpSQL.Replace(portalUserPwd, "********");
							File.WriteAllText(HostingEnvironment.MapPath("~/SQLScript.err"), errSQL);
						}
						// throw; rethrows the original exception with its stack trace intact,
						// after logging and rollback.
						throw;
					}
				}
			}
			else
			{
				writeInfo(string.Format("SQL scripts directory \"{0}\" not found.", sqlScriptsPath));
			}
			writeInfo("Install successfuly finished.");
			return resCString;
		}

		public void ExecuteAllSqlScripts(Hashtable variables, string path)
		{
			// The path is treated as virtual only inside a hosted application. Files run in
			// string-sorted order, each on its own connection, and without a shared transaction.
			string sPath = (HostingEnvironment.IsHosted) ? HostingEnvironment.MapPath(path) : path;
			string[] files = Directory.GetFiles(sPath, "*.sql");
			if (files == null || files.Length == 0)
				return;
			Array.Sort(files);
			foreach (string file in files)
			{
				executeSqlScriptInternal(variables, file);
			}
		}

		public void ExecuteSqlScript(Hashtable variables, string path)
		{
			if (HostingEnvironment.IsHosted)
				path = HostingEnvironment.MapPath(path);
			executeSqlScriptInternal(variables, path);
		}

		/// <summary>
		/// Runs one script against ConnectionString with no database creation step. The local names
		/// are the reverse of InstallDB: here DBOwner is the bare name and strDBOwner the dotted
		/// prefix. PortalVersion falls back to CurrentPortalVersion.
		/// </summary>
		private void executeSqlScriptInternal(Hashtable variables, string path)
		{
			string cString = getConfigValue(variables, "ConnectionString");

			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(cString);
			string DBName = csb.GetProperty(SqlConnectionStringBuilder.KnownProperties.InitialCatalog);

			string strDBOwner = getConfigValue(variables, "DBOwner");
			string DBOwner = strDBOwner;
			if (strDBOwner.EndsWith("."))
				DBOwner = strDBOwner.Substring(0, strDBOwner.Length - 1);
			else
				strDBOwner = strDBOwner + ".";

			string DBCollate = getConfigValue(variables, "DBCollate");
			string strDBCollate = String.IsNullOrEmpty(DBCollate) ? string.Empty : "COLLATE " + DBCollate + "_CI_AI";

			string strDBVersion = getConfigValue(variables, "PortalVersion") ?? getConfigValue(variables, "CurrentPortalVersion");
			StringBuilder sb = new StringBuilder(File.ReadAllText(path));
			sb = sb.Replace("{DBName}", DBName).Replace("'{DBOwner}'", string.Format("'{0}'", DBOwner)).Replace("[{DBOwner}]", string.Format("[{0}]", DBOwner))
				.Replace("{DBOwner}", strDBOwner).Replace("{DBCollate}", strDBCollate).Replace("{PortalVersion}", strDBVersion)
				.Replace("GO\r\n", "\r\n").Replace("go\r\n","\r\n");
			checkSQLForEndingGo(sb);
			using (SqlHelper helper = new SqlHelper(cString))
			{
				helper.Timeout = 600;
				//we need execute only sql without DB creation commands
				helper.ExecSqlNonQuery(sb.ToString());
			}
		}

		/// <summary>
		/// Removes one trailing CR LF followed by "go" in any case, e.g. "SELECT 1\r\nGO" becomes
		/// "SELECT 1"; text of four characters or fewer is left alone.
		/// </summary>
		private void checkSQLForEndingGo(StringBuilder sb)
		{
			if (sb != null && sb.Length > 4)
			{
				int i = sb.Length;
				if (sb[i - 4] == '\r' && sb[i - 3] == '\n' && Char.ToLower(sb[i - 2]) == 'g' && Char.ToLower(sb[i - 1]) == 'o')
				{
					sb.Length -= 4;
				}
			}
		}

		/// <summary>
		/// Returns the connectionString attribute of the SiteSqlServer entry in TargetDir's
		/// web.config.
		/// </summary>
		private string loadCStringFromWebConfig(Hashtable variables)
		{
			string targetDir = variables["TargetDir"] as string;
			string configFilename = Path.Combine(targetDir, "web.config");
			XmlDocument doc = new XmlDocument();
			doc.Load(configFilename);
			XmlAttribute att = XPathCache.SelectSingleNode(doc, "/configuration/connectionStrings/add[@name='SiteSqlServer']/@connectionString") as XmlAttribute;
			return att.Value;
		}
		public void WriteToWebConfig(Hashtable variables)
		{
			string targetDir = variables["TargetDir"] as string;
			if (string.IsNullOrEmpty(targetDir))
				targetDir = "~/";
			// A ren_web.config in the target folder takes precedence over web.config; whichever
			// file is loaded is saved back in place.
			string configFilename = Path.Combine(targetDir, "ren_web.config");
			if (!File.Exists(configFilename))
				configFilename = Path.Combine(targetDir, "web.config");
			XmlDocument doc = new XmlDocument();
			doc.Load(configFilename);

			//ConnectionStrings
			XmlElement cNode = XPathCache.SelectSingleNode(doc, "/configuration/connectionStrings/add[@name='SiteSqlServer']") as XmlElement;
			// When the SiteSqlServer entry is missing, it is appended under an existing
			// connectionStrings element with the SqlClient provider.
			if (cNode == null)
			{
				XmlElement cStringsNode = XPathCache.SelectSingleNode(doc, "/configuration/connectionStrings") as XmlElement;
				cNode = cStringsNode.AppendChild(doc.CreateElement("add")) as XmlElement;
				cNode.SetAttribute("name", "SiteSqlServer");
				cNode.SetAttribute("providerName", "System.Data.SqlClient");
			}
			cNode.SetAttribute("connectionString", variables["ConnectionString"] as string);
			//DBOwner
			string DBOwner = variables["DBOwner"] as string;
			if (!string.IsNullOrEmpty(DBOwner) && !"{DBOwner}".Equals(DBOwner))
			{
				// databaseOwner is stored without the trailing dot, so "dbo." is written as "dbo".
				if (DBOwner.EndsWith("."))
					DBOwner = DBOwner.Substring(0, DBOwner.Length - 1);
				XmlElement providerNode = XPathCache.SelectSingleNode(doc, "/configuration/dotnetnuke/data[@defaultProvider='SqlDataProvider']/providers/add[@name='SqlDataProvider']") as XmlElement;
				if (providerNode != null)
					providerNode.SetAttribute("databaseOwner", DBOwner);
			}
			//machine key
			XmlElement mkNode = XPathCache.SelectSingleNode(doc, "/configuration/system.web/machineKey") as XmlElement;
			// A machineKey element is created under system.web if absent. Keys come from
			// ValidationKey and DecryptionKey, and a fixed text is used when either is empty.
			if (mkNode == null)
			{
				XmlElement webNode = XPathCache.SelectSingleNode(doc, "/configuration/system.web") as XmlElement;
				mkNode = webNode.AppendChild(doc.CreateElement("machineKey")) as XmlElement;
			}
			string keyVal = variables["ValidationKey"] as string;
			if (string.IsNullOrEmpty(keyVal)) keyVal = "VALIDATION_KEY_PLACEHOLDER";
			mkNode.SetAttribute("validationKey", keyVal);
			keyVal = variables["DecryptionKey"] as string;
			if (string.IsNullOrEmpty(keyVal)) keyVal = "DECRYPTION_KEY_PLACEHOLDER";
			mkNode.SetAttribute("decryptionKey", keyVal);
			// The algorithms are always set to 3DES and SHA1, whatever the element held before.
			mkNode.SetAttribute("decryption", "3DES");
			mkNode.SetAttribute("validation", "SHA1");

			doc.Save(configFilename);
		}
		/// <summary>
		/// Each message is preceded by a dashed separator line; failures to write the log are
		/// ignored so logging never interrupts an install.
		/// </summary>
		private void writeInfo(string str)
		{
			if (!_writeToLogFile)
				return;
			try
			{
				File.AppendAllText(_logFile, "\n-------------------------\n" + str);
			}
			catch (Exception)
			{
				//we do not need write info to log if an access error occurs
			}
		}

		/// <summary>
		/// Adapts a file path to the zip library's data source interface; the library calls
		/// GetSource when it writes the entry.
		/// </summary>
		private class fileDataSource : IStaticDataSource
		{
			readonly string _fName;
			public fileDataSource(string fileName)
			{
				_fName = fileName;
			}
			public Stream GetSource()
			{
				return File.OpenRead(_fName);
			}
		}
	}
}
