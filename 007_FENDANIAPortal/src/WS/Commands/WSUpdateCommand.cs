/*
 * Starts a portal update from an XML command and runs it on a background thread. Execute checks
 * the Update element's Type and Version against configuration, reserves the design slot for type
 * "2", registers with the hosting environment and starts an updater that works on its own copy of
 * the XML. The updater downloads the package in MD5-checked parts through a web service proxy
 * built by reflection, unless a matching local file exists. It then records a type "2" file as
 * pending, or installs anything else and reports completion. The completion response can carry
 * another Update element, which repeats the cycle. Shared state lives in
 * PortalController.DPortalPending and in QIPortalController.Instance's Status and updatingThread.
 */
using System;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.Hosting;
using TELVINIA.Utils;
using TELVINIA.XmlScriptEngine;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Logging;
using static TELVINIA.Utils.TypeResolver;
using static TELVINIA.Utils.ServiceContainer;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.WS.Commands;
using FENDANIA.Portal.src;
using FENDANIA.Portal.Security;
using System.Threading;

namespace FENDANIA.Portal.WS.Commands {
	public class WSUpdateCommand : ICommandExecutor, IRegisteredObject {
		/// <summary>
		/// The worker started by Execute; Stop waits on it.
		/// </summary>
		private Thread _updateThread = null; 

		#region ICommandExecutor Members

		/// <summary>
		/// Accepts an XmlDocument or an element, either of which must have an Update child; it
		/// returns null at once while the work runs on the new thread.
		/// </summary>
		public object Execute(System.Xml.XmlNode commandElement) {
			// load config
			IConfigManager cfgMgr = ApplicationServiceContainer.GetService<IConfigManager>();
			if (cfgMgr == null) throw new Exception("QIPortal Configuration Manager not found.");

			// check updates
			XmlElement updateElem;
			if (commandElement.NodeType == XmlNodeType.Document) updateElem = ((XmlDocument)commandElement).DocumentElement["Update"];
			else updateElem = commandElement["Update"];

			string updateType = updateElem.GetAttribute(@"Type");
			string updateVersion = updateElem.GetAttribute(@"Version");
			string portalVersion = cfgMgr.GetValue((string)null, "PortalVersion");

			// NoPortalUpdate blocks every type except "2".
			if (!"2".Equals(updateType) && Tools.StringToBool(cfgMgr.GetValue((string)null, "NoPortalUpdate"))) {
				throw new Exception("QIPortal settings do not allow updates.");
			}

			if (updateType.Equals("2")) {
				if (portalVersion != updateVersion) throw new Exception(string.Format("Design version ({0}) doesn't match the Portal version ({1})", updateVersion, portalVersion));
				// The "***" marker reserves the design slot so only one design install runs at a
				// time; the updater swaps it for the file name or clears it at the end.
				if (!string.IsNullOrEmpty(PortalController.DPortalPending)) throw new Exception(string.Format("Design file \"{0}\" is currently being installed.", PortalController.DPortalPending));
				PortalController.DPortalPending = "***";
			}
			else if (updateType.Equals("1")) {
				if (portalVersion != updateVersion) throw new Exception(string.Format("Update version ({0}) doesn't match the Portal version ({1})", updateVersion, portalVersion));
			}
			else if (updateType.Equals("0")) {
				// Type "0" to the same version needs AllowSameVersionReinstall.
				if (portalVersion == updateVersion && !Tools.StringToBool(cfgMgr.GetValue((string)null, "AllowSameVersionReinstall"))) throw new Exception(string.Format("Cannot reinstall to the same version ({0})", portalVersion));
			}

			// Registration lets ASP.NET call Stop on shutdown; the updater unregisters when it
			// finishes.
			HostingEnvironment.RegisterObject(this);
			// create and run updater
			updater u = new updater(commandElement, HttpContext.Current, this);

			QIPortalController.Instance.Status = PortalStatus.ProposedToUpdate;
			_updateThread = new Thread(new ThreadStart(u.DoUpdate));
			_updateThread.Start();
			return null;
		}

		public object Execute(string commandName, XmlNode commandElement) {
			return Execute(commandElement);
		}

		public object Execute(string commandName, params object[] args) {
			throw new NotSupportedException();
		}
	
		#endregion	

		/// <summary>
		/// Blocks until the worker ends and unregisters even if the join throws; the immediate flag
		/// is not used.
		/// </summary>
		public void Stop(bool immediate) {

			Thread.MemoryBarrier();
			try {
				if (_updateThread != null && _updateThread.IsAlive) {
					_updateThread.Join();
				}
			}
			finally{
				HostingEnvironment.UnregisterObject(this);
			}

		}
	}

	internal class updater {
		private XmlDocument _doc;
		private HttpContext _context;
		private IRegisteredObject _regObj;

		/// <summary> Proxy login method information from download stage. </summary>
		private System.Reflection.MethodInfo loginMi;
		/// <summary> Proxy logout method information from download stage. </summary>
		private System.Reflection.MethodInfo logoutMi;


		/// <summary>
		/// The node is imported into a new document so the worker holds its own copy;
		/// sendUpdateFinished may later replace it.
		/// </summary>
		public updater(XmlNode updateElem, HttpContext context, IRegisteredObject regObj) {
			_context = context;
			_regObj = regObj;
			_doc = new XmlDocument();
			if (updateElem.NodeType == XmlNodeType.Document) _doc.AppendChild(_doc.ImportNode(((XmlDocument)updateElem).DocumentElement, true));
			else _doc.AppendChild(_doc.ImportNode(updateElem, true));
		}

		public void DoUpdate() {
			System.Threading.Thread.Sleep(50);  // ujistime se, ze puvodni klient bezi v jiném threadu
			doUpdateInternal();
		}

		private void doUpdateInternal() {

			// Placeholders: app ID, type, version, file name, 1-based start position and part
			// length.
			string UPD_REQUEST_FORMAT = @"<?xml version=""1.0""?><UpdateDataRequest ExtAppID=""{0}""><Update Type=""{1}"" Version=""{2}"" FileName=""{3}"" StartPosition=""{4}"" Length=""{5}"" /></UpdateDataRequest>";

			// Restores the captured context so MapPath works on this thread.
			HttpCallContext.Current = _context;
			QIPortalController.Instance.updatingThread = System.Threading.Thread.CurrentThread;

			string fileName = string.Empty;
			string type = string.Empty;

			bool updateFailed = false;
			try {
				// Each pass handles one Update element; it ends when a design file is recorded,
				// the completion call returns true, or something fails.
				while(true){ 

				// prepare data
				XmlElement updateElem = (XmlElement)_doc.DocumentElement["Update"];
				type = updateElem.GetAttribute(@"Type");
				string version = updateElem.GetAttribute(@"Version");
				string fileHash = updateElem.GetAttribute(@"MD5HashFull");
				fileName = updateElem.GetAttribute(@"FileName");
				string localFileName = HttpCallContext.Current.Server.MapPath("~/Install/QIPortal/" + fileName);
				// An existing file is reused only when its MD5 matches MD5HashFull, compared
				// without regard to case.
				bool localFileOk = File.Exists(localFileName);
				if (localFileOk) {
					using (FileStream fs = File.OpenRead(localFileName)) {
						localFileOk = string.Equals(SecTools.GetMD5(fs), fileHash, StringComparison.InvariantCultureIgnoreCase);
						fs.Close();
					}
				}

				// download
				IConfigManager cfgMgr = ApplicationServiceContainer.GetService<IConfigManager>();
				string urlwsis = cfgMgr.GetValue((string)null, "UrlWSIS");
				string proxyname = cfgMgr.GetValue((string)null, "FENDANIA.Proxy");
				string loginIS = cfgMgr.GetValue((string)null, "LoginIS");
				string passwordIS = cfgMgr.GetValue((string)null, "PasswordIS");
				string extAppID = cfgMgr.GetValue((string)null, "ExtAppID");
				string portalVersion = cfgMgr.GetValue((string)null, "PortalVersion");

				// check update
				if (type.Equals("2")) {
					if (portalVersion != version) throw new Exception(string.Format("Design version ({0}) doesn't match the Portal version ({1})", version, portalVersion));
				}
				else if (type.Equals("1")) {
					if (portalVersion != version) throw new Exception(string.Format("Update version ({0}) doesn't match the Portal version ({1})", version, portalVersion));
				}
				else if (type.Equals("0")) {
					if (portalVersion == version && !Tools.StringToBool(cfgMgr.GetValue((string)null, "AllowSameVersionReinstall"))) throw new Exception(string.Format("Cannot reinstall to the same version ({0})", portalVersion));
				}

				Type proxyType = null;
				object proxyInstance = null;
				AesQI aes = new AesQI();

				// Type "0" always downloads; other types download only when the local file is
				// missing or its hash differs.
				if (type.Equals("0") || !localFileOk) {
					proxyType = CommonTypeResolver.GetType(proxyname);
					proxyInstance = Activator.CreateInstance(proxyType);
					System.Reflection.PropertyInfo pi = proxyType.GetProperty("Url");
					pi.SetValue(proxyInstance, urlwsis, null);
					pi = proxyType.GetProperty("Timeout");
					pi.SetValue(proxyInstance, 300000, null);

					System.Reflection.MethodInfo mi = proxyType.GetMethod("DownloadUpdate");
					loginMi = proxyType.GetMethod("Login");
					logoutMi = proxyType.GetMethod("Logout");
					FileStream fs = null;
					// The stored password is decrypted with AesQI before the proxy login, which
					// returns the ticket for the download calls.
					string userTicket = QIWS.CallQIWS(loginMi, logoutMi, loginMi, proxyInstance, new object[] { loginIS, aes.Decrypt(passwordIS) }) as string;
					try {
						bool finished = false;
						// Parts of 300000 bytes: the first request starts at 1 and, after 300000
						// good bytes, the next starts at 300001.
						int partLen = 300000;   // default length
						int pos = 0;
						string headerHash = "";
						int retryCount = 0;
						while (!finished) {
							int startPos = pos + 1;
							retryCount++;

							// creating download request
							string request = string.Format(UPD_REQUEST_FORMAT, extAppID, type, version, fileName, startPos, partLen);

							string response = "";
							byte[] fileData = null;
							try {
								object[] paramArray = new object[] { userTicket, extAppID, portalVersion, request, response, fileData };
								QIWS.CallQIWS(loginMi, logoutMi, mi, proxyInstance, paramArray);
								// The proxy returns the response XML and the data through the
								// fifth and sixth slots of the parameter array.
								response = paramArray[4].ToString();
								fileData = paramArray[5] as byte[];

								XmlDocument respDoc = new XmlDocument();
								respDoc.LoadXml(response);
								// check part
								XmlElement updRespElem = respDoc.DocumentElement["Update"];
								if (startPos == 1) {
									headerHash = updRespElem.GetAttribute("MD5HashFull");
								}
								string dataHash = updRespElem.GetAttribute("MD5HashPart");
								finished = Tools.StringToBool(updRespElem.GetAttribute("IsLastPart"));

								string downloadedHash = SecTools.GetMD5(fileData);
								if (!string.Equals(downloadedHash, dataHash, StringComparison.InvariantCultureIgnoreCase)) {
									// A part whose MD5 differs from MD5HashPart is dropped; pos is
									// unchanged, so the same start position is requested again.
									continue;
								}

								if (fs == null) {
									// The file is created, replacing any old one, only when the
									// first good part arrives.
									fs = new FileStream(localFileName, FileMode.Create, FileAccess.Write, FileShare.None);
									PortalController.Logging.LogItem(LogItemTypes.Debug, "WSUpdateCommand", null, "Created file: " + localFileName);
								}
								fs.Write(fileData, 0, fileData.Length);
								pos = pos + fileData.Length;
								retryCount = 0;	// data part downloaded Ok
							}
							catch (Exception ex1) {
								updateFailed = true;
								logException(fileName, ex1);
								// Any exception in a part ends the download and marks the update
								// as failed.
								break;  // fatal error
							}
						}
						if (type.Equals("2") && proxyInstance != null) {
							PortalController.Logging.LogItem(LogItemTypes.Debug, "WSUpdateCommand", null, "Sending UpdateFinished.");
							// sendUpdateFinished: if new XML is available do an update again
							sendUpdateFinished(proxyType, proxyInstance, loginIS, aes.Decrypt(passwordIS), extAppID, portalVersion, type, version, fileName);
						}
					}
					catch (Exception ex) {
						updateFailed = true;
						logException(fileName, ex);
					}
					finally {
						// Logs out when a ticket was obtained, closes the file and deletes a
						// partly written file after a failure.
						if (!string.IsNullOrEmpty(userTicket)) QIWS.CallQIWS(loginMi, logoutMi, logoutMi, proxyInstance, new object[] { userTicket });
						if (fs != null) {
							string failedFileName = fs.Name;

							fs.Flush();
							fs.Close();
							fs.Dispose();
							if (updateFailed) {
								File.Delete(failedFileName);
							}
							fs = null;
						}
					}
				}
				if (updateFailed) break;
				// install update
				try {
					if (type.Equals("2")) {
						// design updates only get downloaded, not installed - full ASP.Net application restart required
						PortalController.DPortalPending = fileName;
						break;
					}
					else {
						QIPortalController.Instance.Status = PortalStatus.Updating;
						FENDANIA.Portal.Installer.Install install = new FENDANIA.Portal.Installer.Install();
						PortalController.Logging.LogItem(LogItemTypes.Debug, "WSUpdateCommand", null, "Installing.");
						// Installs from the package into the application root, with a backup named
						// "bkp_" plus the package name.
						install.DoInstall(
							localFileName,
							HttpCallContext.Current.Server.MapPath("~"),
							HttpCallContext.Current.Server.MapPath("~/Install/QIPortal/Backup/bkp_" + Path.GetFileName(localFileName)));
						PortalController.Logging.LogItem(LogItemTypes.Debug, "WSUpdateCommand", null, "Sending UpdateFinished.");
						// True ends the loop; false means _doc now holds the server's reply and
						// the loop runs again with it.
						if (sendUpdateFinished(proxyType, proxyInstance, loginIS, aes.Decrypt(passwordIS), extAppID, portalVersion, type, version, fileName)) break;
					}
				}
				catch (Exception ex) {
					updateFailed = true;
					logException(fileName, ex);
				}
				if (updateFailed) break;
				};
				if (QIPortalController.Instance.Status == PortalStatus.Updating) {
					PortalController.Logging.LogItem(LogItemTypes.Debug, "WSUpdateCommand", null, "Update finished.");
				}
			}
			catch (Exception ex) {
				updateFailed = true;
				logException(fileName, ex);
			}
			finally {
				// Clears only the reservation marker, not a recorded design file name.
				if (PortalController.DPortalPending == "***") PortalController.DPortalPending = null;
				if (QIPortalController.Instance.Status != PortalStatus.Stopping) {
					// Unless the portal is stopping, the status returns to Running; sync threads
					// stay disabled only when an update whose file name starts with "RPortal"
					// failed.
					if (updateFailed && fileName.StartsWith("RPortal", StringComparison.InvariantCultureIgnoreCase)) {
						QIPortalController.Instance.CanStartSyncThreads = false;
					}
					else {
						QIPortalController.Instance.CanStartSyncThreads = true;
					}

					QIPortalController.Instance.Status = PortalStatus.Running;
					QIPortalController.Instance.updatingThread = null;
				}
				if (_regObj != null) HostingEnvironment.UnregisterObject(_regObj);
			}
		}

		/// <summary>
		/// Unwraps TargetInvocationException layers, and for a CommandException reports the inner
		/// message with the source line text. It writes to the portal log and appends to
		/// WebUpdater.err, swallowing any error along the way.
		/// </summary>
		private void logException(string fileName, Exception ex) {
			try {
				while (ex is System.Reflection.TargetInvocationException) ex = ex.InnerException;

				if (ex != null) {

					string extInfo = string.Empty;
					string errInfo = ex.Message;
					if (ex is CommandException) {
						errInfo = string.Format("{0} : {1}", ex.InnerException.Message, ((CommandException)ex).SrcLineText);
						ex = ex.InnerException;
					}
					PortalController.Logging.LogItem(LogItemTypes.Exception, "WSUpdateCommand", null, string.Format("Update: {0} \nText: {1}", fileName, errInfo), ex.StackTrace);
					try {
						File.AppendAllText(HostingEnvironment.MapPath(@"~\WebUpdater.err"), string.Format("\n-------------------------\n{0}:\n{1}\n--------{2}\n", DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff"), errInfo, ex.StackTrace));
					}
					catch {
					}
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Reports completion through UpdateFinished_ex. An empty reply, or a current document with
		/// no Update element, returns true; otherwise the reply becomes _doc and the method returns
		/// false.
		/// </summary>
		private bool sendUpdateFinished(Type proxyType, object proxyInstance, string loginIS, string passwordIS, string extAppID, string portalVersion, string type, string version, string fileName) {

			string UPD_INFO_FORMAT = @"<?xml version=""1.0""?><UpdateInfo ExtAppID=""{0}""><Update Type=""{1}"" Version=""{2}"" FileName=""{3}"" /></UpdateInfo>";

			System.Reflection.MethodInfo mi = proxyType.GetMethod("UpdateFinished_ex");
			string request = string.Format(UPD_INFO_FORMAT, extAppID, type, version, fileName);
			string response = null;
			object[] paramArray = new object[] { loginIS, passwordIS, extAppID, portalVersion, request, response };
			QIWS.CallQIWS(loginMi, logoutMi, mi, proxyInstance, paramArray);
			response = paramArray[5] as string;
			if (string.IsNullOrEmpty(response)) return true;
			XmlDocument respDoc = new XmlDocument();
			respDoc.LoadXml(response);
			// check for another update
			if (_doc.DocumentElement == null) return true;
			XmlElement updRespElem = _doc.DocumentElement["Update"];
			if (updRespElem == null) return true;
			_doc = respDoc;
			return false;
		}
	}
}
