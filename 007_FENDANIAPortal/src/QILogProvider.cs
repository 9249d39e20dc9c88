/*
 * Routes portal log items by type. Trace, Debug and Profile text goes to diagnostics output and,
 * when a UDP server or file is configured, to a background queue; other types are queued for a
 * single thread-pool worker that saves them to the database. Stored items are later sent to a
 * remote web service. SendOneLogItem, throttled to ten seconds, walks a cached batch one item at a
 * time, and SendLogItems builds XML, calls a configured proxy through reflection and records each
 * item's sync outcome. Each background queue uses an interlocked 0/1 flag so that at most one
 * worker drains it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Hosting;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.IO;
using System.Web.Services.Protocols;

using TELVINIA.Utils;
using System.Xml;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Reflection;
using TELVINIA.Utils.Extensions;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Security;
using System.Reflection;
using System.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	/// UdpClient subclass that exposes the protected Active flag, which Connect sets, so the queue
	/// worker can tell whether it must connect before sending.
	/// </summary>
	internal class MyUdpClient : UdpClient
	{
		public MyUdpClient()
			: base()
		{

		}

		public MyUdpClient(AddressFamily family)
			: base(family)
		{

		}

		public MyUdpClient(int port)
			: base(port)
		{

		}

		public MyUdpClient(int port, AddressFamily family)
			: base(port, family)
		{

		}

		public MyUdpClient(IPEndPoint localEP)
			: base(localEP)
		{

		}

		public MyUdpClient(string hostname, int port)
			: base(hostname, port)
		{

		}

		public bool IsConnected
		{
			get
			{
				return Active;
			}
		}
	}

	public class QILogProvider : SyncBase, IQILogProvider, TELVINIA.Utils.Logging.ILogProvider
	{
		/// <summary>
		/// Reads the logging settings once; either a UDP server or a log file turns on _useQueue
		/// and creates the queue that writeInternalLog fills.
		/// </summary>
		public QILogProvider()
		{
			_debugLogsToDb = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "DebugLogsToDB", "true"));
			_debugLogsFileName = PortalController.Configuration.GetConfigurationValue("DebugLogsFileName");
			_debugLogsServerAddress = PortalController.Configuration.GetConfigurationValue("DebugLogsUdpServer");
			if (!string.IsNullOrEmpty(_debugLogsServerAddress))
			{
				// The setting has the form 'host:port', so 'loghost:9200' gives host 'loghost' and
				// port 9200; without a colon the whole value is the host and the port stays at
				// 9119.
				var servLogUrl = _debugLogsServerAddress.Split(':');
				if (servLogUrl.Length > 1)
				{
					_debugLogsServerAddress = servLogUrl[0];
					_logServerPort = int.Parse(servLogUrl[1]);
				}
				_udpClient = new MyUdpClient();
				_useQueue = true;
			}
			if (!string.IsNullOrEmpty(_debugLogsFileName))
			{
				// Application-relative paths such as '~/x.log' are mapped here to a physical path,
				// which the worker later opens.
				_debugLogsFileName = HostingEnvironment.MapPath(_debugLogsFileName);
				_useQueue = true;
			}
			if (_useQueue)
			{
				_internalDataQueue = new Queue<string>();
			}
		}

		/// <summary>
		/// Meant to be called repeatedly; it does nothing until the portal is initialized and while
		/// synchronizations are disabled.
		/// </summary>
		public void SendOneLogItem()
		{
			if (!PortalController.IsInitialized || Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations"))) return;
			try
			{
				var callTime = DateTime.Now;
				if (__lastCall != DateTime.MinValue)
				{
					// A call made less than __delay (ten seconds) after the last accepted call
					// returns at once, so at most one item is sent per ten seconds.
					if (callTime - __lastCall < __delay)
					{
						return;
					}
				}
				__lastCall = callTime;
				IQILogItem logItem;
				if (__items == null)
				{
					// Selects rows with no status or a status below Success, or with a status
					// above Success whose SyncLastCallDate is more than two hours old, so failed
					// sends are retried; Debug and Trace rows are excluded, and at most 100 rows
					// ordered by Date form the batch.
					Condition condition = new SqlEntityCondition("ProcessStatus", (int)SyncStatus.Success, 
						TELVINIA.Utils.Data.ComparsionOperator.GreaterThan).And(new EntityLiteralSelectColumn("dateadd(hour, 2, SyncLastCallDate)"), 
						new LiteralValue("getdate()"), TELVINIA.Utils.Data.ComparsionOperator.LessThan);
					Condition conditionStatus = new SqlEntityCondition("ProcessStatus", (int)SyncStatus.Waiting, 
						TELVINIA.Utils.Data.ComparsionOperator.IsNull).Or("ProcessStatus", (int)SyncStatus.Success, 
						TELVINIA.Utils.Data.ComparsionOperator.LessThan).Or(condition);
					conditionStatus = conditionStatus.And("LogType", (int)TELVINIA.Utils.Logging.LogItemTypes.Debug, 
						TELVINIA.Utils.Data.ComparsionOperator.Unequal).And("LogType", (int)TELVINIA.Utils.Logging.LogItemTypes.Trace, TELVINIA.Utils.Data.ComparsionOperator.Unequal);
					__items = EntityHelper.GetEntities<TELVINIA.Utils.Logging.ILogItem>(conditionStatus, "Date", 100);
					__itemCounter = 0;
				}
				// An empty result clears the cache, so the next accepted call queries the database
				// again.
				if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(__items))
				{
					__items = null;
					__itemCounter = 0;
					return;
				}
				// Sends one item per call; SendLogItems saves that item's status changes, so the
				// cached batch is not re-read until it is used up.
				logItem = __items[__itemCounter] as IQILogItem;
				try
				{
					SendLogItems(new IQILogItem[] { logItem });
				}
				catch (Exception)
				{
				}
				// The index advances even when sending threw, so one failing item cannot block the
				// rest of the batch; a later query can pick it up again.
				__itemCounter++;
				if (__itemCounter >= __items.Length)
				{
					__items = null;
					__itemCounter = 0;
				}
			}
			catch (Exception ex)
			{
				PortalController.Logging.LogException(ex, "SendOneLogItem");
			}
		}

		/// <summary>
		/// Produces a single comma-separated line: timestamp to the second, process ID, managed
		/// thread ID, function name, correlation ID and message.
		/// </summary>
		private string buildTraceString(string functionName, string correlationID, string message, string stackTrace)
		{
			return string.Format("{0:yyyy-MM-dd HH:mm:ss}, PID: {1}, Thread: {2}, {3}, {4}, {5}", DateTime.Now, getProcessId(), Thread.CurrentThread.ManagedThreadId, functionName, correlationID, message);
		}

		/// <summary>
		/// Caches the process ID, with -1 meaning not yet read; if the lookup fails the value stays
		/// -1 and is tried again on the next call.
		/// </summary>
		private int getProcessId()
		{
			if (_pid == -1)
			{
				try
				{
					using (Process p = Process.GetCurrentProcess())
						_pid = p.Id;
				}
				catch
				{
				}
			}
			return _pid;
		}

		#region ILogProvider Members

		/// <summary>
		/// Items that already implement IQILogItem go to the typed overload; all others are wrapped
		/// with QILogItem.Create before being queued.
		/// </summary>
		public void LogItem(TELVINIA.Utils.Logging.ILogItem item)
		{
			if (item == null) return;
			if (item is IQILogItem)
			{
				LogItem((IQILogItem)item);
				return;
			}

			// Trace, Debug and Profile items never reach the database through this path; they go
			// only to writeInternalLog.
			if (item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Trace || item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Debug || item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Profile)
			{
				writeInternalLog(item.LogType, buildTraceString(item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace));
			}
			else
			{
				if (item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Debug)
				{
					writeInternalLog(TELVINIA.Utils.Logging.LogItemTypes.Debug, buildTraceString(item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace));
				}
				EnqueueForSave(QILogItem.Create(item));
			}
		}

		public void LogItem(IQILogItem item)
		{
			if (item == null) return;

			if (item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Trace || item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Debug || item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Profile)
			{
				writeInternalLog(item.LogType, buildTraceString(item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace));
			}
			else
			{
				if (item.LogType == TELVINIA.Utils.Logging.LogItemTypes.Debug)
				{
					writeInternalLog(TELVINIA.Utils.Logging.LogItemTypes.Debug, buildTraceString(item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace));
					if (!_debugLogsToDb) return;
				}

				EnqueueForSave(item);
			}
		}

		public void LogItem(TELVINIA.Utils.Logging.LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace, false);
		}

		public void LogItem(TELVINIA.Utils.Logging.LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool internalItem)
		{
			LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace, internalItem, null);
		}

		public void LogItem(TELVINIA.Utils.Logging.LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, IDictionary<string, object> customData)
		{
			LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace, false, customData);
		}

		/// <summary>
		/// Every shorter overload ends here, with internalItem defaulting to false and customData
		/// to null.
		/// </summary>
		public void LogItem(TELVINIA.Utils.Logging.LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool internalItem, IDictionary<string, object> customData)
		{
			if (type == TELVINIA.Utils.Logging.LogItemTypes.Trace || type == TELVINIA.Utils.Logging.LogItemTypes.Debug || type == TELVINIA.Utils.Logging.LogItemTypes.Profile)
			{
				writeInternalLog(type, buildTraceString(functionName, correlationID, message, stackTrace));
			}
			else
			{
				if (type == TELVINIA.Utils.Logging.LogItemTypes.Debug)
				{
					writeInternalLog(TELVINIA.Utils.Logging.LogItemTypes.Debug, buildTraceString(functionName, correlationID, message, stackTrace));
				}
				EnqueueForSave(QILogItem.Create(type, login, sessionID, functionName, correlationID, message, stackTrace, internalItem, customData));
			}
		}

		#endregion

		#region EnqueueForSave

		/// <summary>
		/// Items go into a ConcurrentQueue. The caller that switches _isProcessingDataQueue from 0
		/// to 1 starts the single pool worker, which saves items until TryDequeue finds the queue
		/// empty and then resets the flag.
		/// </summary>
		private void EnqueueForSave(IQILogItem item)
		{
			_itemsQueue.Enqueue(item);
			if (Interlocked.CompareExchange(ref _isProcessingDataQueue, 1, 0) == 0)
			{
				bool resultOK = ThreadPool.QueueUserWorkItem(state => {
					try
					{
						while (true)
						{
							if (!_itemsQueue.TryDequeue(out var queuedItem))
							{
								break;
							}
							QILogItem.Save(queuedItem);
						}
					}
					finally
					{
						Interlocked.Exchange(ref _isProcessingDataQueue, 0);
					}
				});
				// If the pool refuses the work item, the flag is reset so that the next enqueue
				// tries to start a worker again; the queued items stay in place.
				if (!resultOK)
				{
					Interlocked.Exchange(ref _isProcessingDataQueue, 0);
				}
			}
		}

		#endregion

		#region writeInternalLog

		/// <summary>
		/// Each type is first written to its own sink; when a UDP server or file is configured, the
		/// text is then queued for the worker, whatever its type.
		/// </summary>
		private void writeInternalLog(TELVINIA.Utils.Logging.LogItemTypes type, string text)
		{
			if (type == TELVINIA.Utils.Logging.LogItemTypes.Trace)
			{
				Trace.WriteLine(text, "QIPortal");
			}
			if (type == TELVINIA.Utils.Logging.LogItemTypes.Debug)
			{
				writeDebugLog(text);
			}
			if (type == TELVINIA.Utils.Logging.LogItemTypes.Profile)
			{
				writeProfileLog(text);
			}
			if (_useQueue)
			{
				// Queue<string> is not thread-safe, so every access to it, here and in the worker,
				// locks on the queue itself.
				lock (_internalDataQueue)
				{
					_internalDataQueue.Enqueue(text);
				}

				if (Interlocked.CompareExchange(ref _isProcessingInternalDataQueue, 1, 0) == 0)
				{
					bool resultOK = ThreadPool.QueueUserWorkItem(state => {
						try
						{
							processInternalDataQueue();
						}
						finally
						{
							Interlocked.Exchange(ref _isProcessingInternalDataQueue, 0);
						}
					});
					if (!resultOK)
					{
						Interlocked.Exchange(ref _isProcessingInternalDataQueue, 0);
					}
				}
			}
		}

		/// <summary>
		/// Opens the log file in append mode once for the whole drain, and the finally block
		/// disposes it even after an exception.
		/// </summary>
		private void processInternalDataQueue()
		{
			try
			{
				bool useHttp = !string.IsNullOrEmpty(_debugLogsServerAddress);
				bool debugLogSending = true;
				StreamWriter sw = null;
				bool useFile = !string.IsNullOrEmpty(_debugLogsFileName);
				if (useFile)
				{
					sw = new StreamWriter(_debugLogsFileName, true);
				}

				try
				{
					while (_internalDataQueue.Count > 0)
					{
						string text;
						lock (_internalDataQueue)
						{
							try
							{
								// The entry is only peeked here and is removed after it has been
								// written, which keeps the lock away from the network and file
								// I/O.
								text = _internalDataQueue.Peek();
							}
							catch (InvalidOperationException)
							{
								break;
							}
						}
						try
						{
							if (debugLogSending && useHttp)
							{
								try
								{
									// Reconnects only when the client is not active and at least
									// ten seconds have passed since the last attempt, so an
									// unreachable server is not retried for every entry.
									if (!_udpClient.IsConnected && (_lastUdpClientReconnect == DateTime.MinValue || (DateTime.Now - _lastUdpClientReconnect).TotalSeconds >= 10))
									{
										_lastUdpClientReconnect = DateTime.Now;
										_udpClient.Connect(_debugLogsServerAddress, _logServerPort);
									}
									byte[] data = Encoding.UTF8.GetBytes(text);
									_udpClient.Send(data, data.Length);
								}
								catch (Exception)
								{
									// One failed send turns off UDP for the rest of this drain;
									// file writing goes on, and the next drain tries UDP again.
									debugLogSending = false;
								}
							}
							if (useFile)
							{
								sw.Write(text);
								// A newline is added only when the text does not already end with
								// CR or LF, which keeps one entry per line.
								char ch = text[text.Length - 1];
								if (!(ch == '\r' || ch == '\n'))
								{
									sw.Write(Environment.NewLine);
								}
							}
						}
						catch (Exception)
						{
							// ignored
						}
						try
						{
							lock (_internalDataQueue)
							{
								// The entry is removed even when writing it failed, so an entry
								// that cannot be written is not retried forever.
								_internalDataQueue.Dequeue();
							}
						}
						catch (Exception)
						{
						}
					}
				}
				finally
				{
					sw?.Dispose();
				}
			}
			catch (Exception exc)
			{
				PortalController.Logging.LogException(exc, "QILogProvider.ProcessQueue");
			}
		}

		#endregion

		#region Write Methods

		/// <summary>
		/// Newlines are flattened for the trace output, but the file gets the raw text with no
		/// separator added; the configured path is mapped only when running under ASP.NET hosting,
		/// and write errors are ignored.
		/// </summary>
		private void writeProfileLog(string text)
		{
			Trace.WriteLine(text.Replace("\n", " "), "QIPortal, Profile");
			if (!string.IsNullOrEmpty(profileLogFile))
			{
				try
				{
					var profileLogFile2 = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(profileLogFile) : profileLogFile;
					File.AppendAllText(profileLogFile2, text);
				}
				catch (Exception)
				{
				}
			}
		}

		private void writeDebugLog(string text)
		{
			Debug.WriteLine(text.Replace("\n", " "), "QIPortal, Debug");
			// File logging of debug text depends only on whether ~/LogDebugToFile.txt exists, and
			// this is checked on every call.
			if (File.Exists(HostingEnvironment.MapPath("~/LogDebugToFile.txt")))
			{
				try
				{
					var debugLogFile = HostingEnvironment.MapPath("~/Debug.log");
					File.AppendAllText(debugLogFile, text + "\n");
				}
				catch (Exception)
				{
				}
			}
		}

		#region ILogProvider members

		/// <summary>
		/// These ILogProvider methods build and save the item through QILogItem.CreateAndSave
		/// directly, bypassing LogItem's type routing and the background save queue.
		/// </summary>
		public void LogUndefined(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Undefined, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		public void LogInformation(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Information, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		public void LogWarning(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Warning, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		public void LogError(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Error, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		public void LogException(Exception exception, string login, string sessionID, string functionName, string correlationID)
		{
			// A ThreadAbortException is never logged.
			if (exception is System.Threading.ThreadAbortException)
				return;

			string message = null;
			// A SOAP fault from the QISoap actor is logged with its detail elements as the message
			// instead of the exception message.
			if (checkQISoapException(exception, ref message))
				QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Exception, login, sessionID, functionName, correlationID, message, exception.StackTrace);
			else
				QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Exception, login, sessionID, functionName, correlationID, exception.Message, exception.StackTrace);
		}

		public void LogException(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.Exception, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		public void LogExternalError(string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
		{
			QILogItem.CreateAndSave(TELVINIA.Utils.Logging.LogItemTypes.ExternalError, login, sessionID, functionName, correlationID, message, stackTrace);
		}

		#endregion

		/// <summary>
		/// Returns true only for a SoapException that has Detail and the Actor 'QISoap'. msg then
		/// holds one 'Name: text' line for each element child of Detail, so detail elements Code=5
		/// and Info=x give 'Code: 5' and 'Info: x', each followed by a newline. Text and comment
		/// nodes are skipped.
		/// </summary>
		private bool checkQISoapException(Exception ex, ref string msg)
		{
			SoapException sopex = ex as SoapException;
			if (sopex == null || sopex.Detail == null || !sopex.Actor.Equals("QISoap"))
				return false;

			msg = "";

			XmlNodeList nl = sopex.Detail.ChildNodes;
			for (int i = 0; i < nl.Count; ++i)
			{
				if (!(nl[i] is XmlElement))
					continue;
				msg += string.Format("{0}: {1}\n", nl[i].Name, nl[i].InnerText);
			}
			return true;
		}

		#endregion

		#region Sync log objects

		private void threadedSync()
		{
			HttpCallContext.Current = _context;
			var timer = PortalController.Configuration.GetConfigurationValue("Synchronization", "SendLogTimer", "10");
			int batchTimer = 0;
			if (!int.TryParse(timer, out batchTimer))
				batchTimer = 10;

			batchTimer = batchTimer * 1000;

			var condition = GetStatusCondition(true, true);
			condition = condition.And("LogType", (int)TELVINIA.Utils.Logging.LogItemTypes.Debug,
				TELVINIA.Utils.Data.ComparsionOperator.Unequal).And("LogType", (int)TELVINIA.Utils.Logging.LogItemTypes.Trace, TELVINIA.Utils.Data.ComparsionOperator.Unequal);

			while (!_terminateThread)
			{
				if (PortalController.IsInitialized)
				{
					try
					{
						var logItems = EntityHelper.GetEntities<TELVINIA.Utils.Logging.ILogItem>(condition, "Date", int.MaxValue) as IQILogItem[];
						if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(logItems))
						{
							SendLogItems(logItems);
						}
					}
					catch (Exception)
					{
					}
				}
				Thread.Sleep(batchTimer);
			}
		}

		/// <summary>
		/// Without the UrlWSIS setting nothing is sent and the items' statuses stay unchanged.
		/// </summary>
		public void SendLogItems(IQILogItem[] logItems)
		{
			string logLogUrl = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
			if (string.IsNullOrEmpty(logLogUrl)) return;

			var doc = new XmlDocument();
			doc.LoadXml(@"<?xml version=""1.0"" encoding=""UTF-8""?><Logs />");
			object wsSegmenter = null;
			for (int i = 0; i < logItems.Length; ++i)
			{
				var ri = logItems[i];
				// InProgress and SyncLastCallDate are saved before the service call, so for
				// statuses above Success the two-hour retry window in SendOneLogItem starts at
				// this attempt; SyncStartDate keeps the time of the first attempt.
				ri["ProcessStatus"] = (int)SyncStatus.InProgress;
				if (ri.IsPropertyEmpty("SyncStartDate")) ri["SyncStartDate"] = DateTime.Now;
				ri["SyncLastCallDate"] = DateTime.Now;
				var el = doc.DocumentElement.AppendChild(doc.CreateElement("LogItem")) as XmlElement;
				doc.DocumentElement.SetAttribute("ExtAppID", PortalController.Settings.ExtAppID);
				el.SetAttribute("InternalID", ri.InternalID.ToString());
				// Quoting the separators keeps them literal whatever the current culture is.
				el.SetAttribute("Date", ri.Date.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff"));
				el.SetAttribute("LogType", ((int)ri.LogType).ToString());
				el.SetAttribute("FunctionName", ri.FunctionName);
				el.SetAttribute("CorrelationID", ri.CorrelationID);
				el.SetAttribute("Login", ri.Login);
				el.SetAttribute("SessionID", ri.SessionID);
				// Characters that are invalid in XML are removed from the message text; the stack
				// trace is set unchanged.
				el.AppendChild(doc.CreateElement("MessageText")).InnerText = ri.MessageText.RemoveInvalidXmlChars();
				el.AppendChild(doc.CreateElement("StackTrace")).InnerText = ri.StackTrace;
			}
			EntityHelper.SaveEntities(logItems);

			try
			{
				// The proxy type and base method name come from the QILogProvider configuration
				// section; reflection then sets the service URL and a timeout of 300000 ms (five
				// minutes) on the new instance.
				var prnv = PortalController.Configuration.GetConfigurationManager().GetConfiguration("QILogProvider") as System.Collections.Specialized.NameValueCollection;
				string proxyTypeName = prnv["FENDANIA.Proxy"];
				string methodName = prnv["FENDANIA.Method"];

				var tp = CommonTypeResolver.GetType(proxyTypeName);
				wsSegmenter = Activator.CreateInstance(tp);
				var prop = tp.GetProperty("Url");
				prop.SetValue(wsSegmenter, logLogUrl, null);
				prop = tp.GetProperty("Timeout");
				prop.SetValue(wsSegmenter, 300000, null);

				// Invokes the configured method name plus '_ex' with the login, the decrypted
				// password, ExtAppID, the portal version and the XML; the last array slot is read
				// back afterwards as the response.
				var mi = tp.GetMethod(methodName + "_ex");
				string ver = PortalController.Settings.PortalVersion;
				var aes = new AesQI();
				string response = "";
				object[] par = new object[] { PortalController.Configuration.GetConfigurationValue(null, "LoginIS"), aes.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS")), PortalController.Settings.ExtAppID, ver, doc.OuterXml, response };
				try
				{
					FastInvoker.InvokeMethod(mi, wsSegmenter, par);
				}
				catch (TargetInvocationException pex)
				{
					// Unwrapping the reflection wrapper lets a SoapException thrown by the service
					// reach the SoapException handler below.
					throw pex.InnerException;
				}

				response = par[5] as string;

				for (int i = 0; i < logItems.Length; ++i)
				{
					var ri = logItems[i];
					ri["ProcessStatus"] = (int)SyncStatus.Success;
					ri["SentDate"] = DateTime.Now;
					ri["SyncEndDate"] = DateTime.Now;
				}

				EntityHelper.SaveEntities(logItems);
			}
			catch (SoapException sexc)
			{
				for (int i = 0; i < logItems.Length; ++i)
				{
					var ri = logItems[i];
					// During a portal update the items go back to Waiting with a cleared error, so
					// they are sent later; otherwise they are marked SoapError.
					if (PortalController.IsUpdating)
					{
						ri["ProcessStatus"] = (int)SyncStatus.Waiting;
                        ri["ErrorMessage"] = "";
					}
					else
					{
						ri["ProcessStatus"] = (int)SyncStatus.SoapError;
						var errm = ri["ErrorMessage"] as string;
						if (!string.IsNullOrEmpty(errm))
						{
							// The fault message is appended only when the error text does not
							// already end with it and is at most 50000 characters long, so
							// repeated failures do not keep growing it.
							if (errm.Length > 50000 || errm.EndsWith(sexc.Message))
								continue;
						}

						ri["ErrorMessage"] = ri["ErrorMessage"] + sexc.Message;
					}
				}
				EntityHelper.SaveEntities(logItems);
			}
			catch (Exception exc)
			{
				string conMess = "----------------------------\nThread (Application) aborted.";
				string mess = string.Format("----------------------------\n{0}: {1}\n------\n{2}\n", exc.GetType().ToString(), exc.Message, exc.StackTrace);
				// Any other failure marks the items UnknownError. The appended text is the
				// exception type, message and stack trace, or a short abort notice for
				// ThreadAbortException, under the same append rules as above.
				string resmess = exc is System.Threading.ThreadAbortException ? conMess : mess;

				for (int i = 0; i < logItems.Length; ++i)
				{
					var ri = logItems[i];
					ri["ProcessStatus"] = (int)SyncStatus.UnknownError;

					var errm = ri["ErrorMessage"] as string;
					if (!string.IsNullOrEmpty(errm))
					{
						if (errm.Length > 50000 || errm.EndsWith(resmess))
							continue;
					}

					ri["ErrorMessage"] = ri["ErrorMessage"] + resmess;
				}
				EntityHelper.SaveEntities(logItems);
			}
			finally
			{
				(wsSegmenter as IDisposable)?.Dispose();
			}
		}

		#endregion

		#region Private fields

		private bool _debugLogsToDb;
		private string _debugLogsFileName = null;
		private string _debugLogsServerAddress = null;
		private int _logServerPort = 9119;
		private bool _useQueue;
		private Queue<string> _internalDataQueue = null;
		/// <summary>
		/// 0 means idle and 1 means a worker is draining _internalDataQueue; the value changes only
		/// through Interlocked.
		/// </summary>
		private int _isProcessingInternalDataQueue = 0;
		private MyUdpClient _udpClient = null;
		private DateTime _lastUdpClientReconnect = DateTime.MinValue;
		/// <summary>
		/// Pending database saves, drained by the worker that EnqueueForSave starts.
		/// </summary>
		private ConcurrentQueue<IQILogItem> _itemsQueue = new ConcurrentQueue<IQILogItem>();
		private int _isProcessingDataQueue = 0;
		private int _pid = -1;
		private static bool _terminateThread = false;
		private static HttpContext _context = null;
		private static readonly object _sync = new object();

		private string profileLogFile = PortalController.Configuration.GetConfigurationValue("System", "ProfileLogFile");

		#endregion
		/// <summary>
		/// Cached batch for SendOneLogItem together with the index of the next item to send; null
		/// makes the next call query the database.
		/// </summary>
		private TELVINIA.Utils.Logging.ILogItem[] __items = null;
		private int __itemCounter;
		/// <summary>
		/// Time of the last accepted SendOneLogItem call; MinValue means there has been none yet.
		/// </summary>
		private DateTime __lastCall = DateTime.MinValue;
		private TimeSpan __delay = TimeSpan.FromSeconds(10);
	}
}
