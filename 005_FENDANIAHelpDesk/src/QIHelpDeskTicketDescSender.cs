/*
 * Sends pending help desk ticket descriptions to a remote web service and writes the reply back
 * into the portal. SendTicketDescs checks permission, configuration and portal status. It then
 * loads descriptions that still hold XMLTicketDescData and skips those whose parent ticket has
 * unsent changes. sendTicketDesc marks a description in progress and builds an XML request. It
 * calls a proxy method found by reflection, then copies the reply's attributes onto the
 * description and, when present, onto the ticket. When the reply gives the description a new IC/U
 * pair, changeRelations moves attachment rows and files and replaces the stored record inside one
 * transaction.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Web.UI;
using System.Threading;

using FENDANIA.Portal.Data;
using FENDANIA.Portal;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using static TELVINIA.Utils.TypeResolver;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// QIHelpDesk TicketDescSender class.
    /// </summary>
    public class QIHelpDeskTicketDescSender : SyncBase
    {
		/// <summary>
		/// Created once when the type is initialized; the private constructor below keeps this the
		/// only instance.
		/// </summary>
		private static volatile QIHelpDeskTicketDescSender _instance = new QIHelpDeskTicketDescSender();
		/// <summary>
		/// Rewritten on every loop pass in SendTicketDescs from ThreadAbortRequested, so it only
		/// reflects the most recent check.
		/// </summary>
		private static bool _terminateThread = false;

		#region Constructor

		private QIHelpDeskTicketDescSender() {}
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets instance of referenced object.
		/// </summary>
		/// <value>Reference to the <see cref="QIHelpDeskTicketDescSender"/> instance.</value>
		public static QIHelpDeskTicketDescSender Instance
		{
			get
			{
				return _instance;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks and possibly sends helpdesk ticket descriptions to QI.
		/// </summary>
		public void SendTicketDescs()
		{
			// Without the HelpDesk.Core function the method returns silently, and nothing is
			// queried or logged.
			if (!PortalController.Security.CheckAllowedFunction("HelpDesk.Core"))
				return;

			// The configuration string is converted to bool, and a true value switches off all
			// sending for this call.
			if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations")))
				return;

			#region Check portal status

			// Nothing is sent while the portal is proposed for update or updating; those
			// descriptions are picked up on a later call.
			if (QIPortalController.Instance.Status == PortalStatus.ProposedToUpdate ||
				QIPortalController.Instance.Status == PortalStatus.Updating)
				return;

			#endregion Check portal status

			// Combined below with an IS NOT NULL test, so only descriptions that still carry XML
			// data and also pass the base-class status condition are loaded.
			Condition statusCond = GetStatusCondition(true, true);

			Condition searchCond = ((Condition)new SqlEntityCondition(
				"XMLTicketDescData", null, ComparsionOperator.IsNotNull)) 
				.And(statusCond);

			try
			{
				IQIHelpDeskTicketDesc[] ticketDescs = PortalController.Entity.GetEntities<IQIHelpDeskTicketDesc> (searchCond);
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(ticketDescs))
				{
					for (int i = 0; i < ticketDescs.Length; i++)
					{
						// Checked before each description, so after an abort request the current
						// batch ends and the remaining descriptions wait for the next run.
						_terminateThread = PortalController.ThreadAbortRequested(true);
						if (_terminateThread)
						{
							break;
						}
						
						IQIHelpDeskTicketDesc ticketDesc = ticketDescs[i];

						// The parent ticket is loaded by the description's TicketIC/TicketU; a
						// missing ticket, or one with U of 0, is skipped without any log entry.
						IQIHelpDeskTicket ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ticketDesc.TicketIC, ticketDesc.TicketU);
						if (ticket == null || ticket.U == 0)
							continue;

						// A ticket with pending XMLTicketData is treated as unsent unless its
						// TicketStatus is 6 or its ProcessStatus is 2; in that case the
						// description waits and the reason is written once through
						// writeToDebugLog.
						if (!String.IsNullOrEmpty (ticket.XMLTicketData) && 
							ticket.TicketStatus != 6 && ticket.ProcessStatus != 2)
						{
							// Ticket has unsent changes or was not sent, so we delay description sending.
							string errMsg = ticket.U == 0 ? "Ignoring description - ticket not sent yet." : "Ignoring description - ticket contains unsent modifications.";
							writeToDebugLog (ticketDesc, errMsg);
							continue;
						}

						// A clone of the ticket is passed, so reply data lands on that copy, which
						// sendTicketDesc saves itself.
						sendTicketDesc (ticket.Clone () as IQIHelpDeskTicket, ticketDesc);
					}
				}
			}
			catch (Exception ex)
			{
				// A deadlock is not logged; the thread sleeps 200 ms and the rest of this batch is
				// left for the next call.
				bool logError = true;

				// In case of DeadLockException just ignore and try on next run. TicketDesc sending cycle
				// is synchronized to TicketSender synchronization, so deadlock will not realy happen.
				if (SqlHelper.IsDeadLockException(ex))
				{
					logError = false;
					Thread.Sleep(200);  // Wait to fix deadlock timing issue.
				}

				if (logError)
					PortalController.Logging.LogException (ex, "QIHelpDeskTicketDescSender", null);
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Writes a debug log item keyed by the description's InternalID, but only when no log item
		/// with that correlation ID and exactly the same text exists, so repeated runs do not flood
		/// the log.
		/// </summary>
		private void writeToDebugLog (IQIHelpDeskTicketDesc ticketDesc, string err)
		{
			#region log diagnostics

			// to debug log only if not logged already. 
			Condition cond = ((Condition)new SqlEntityCondition (
				"CorrelationID", ticketDesc.InternalID, ComparsionOperator.Equal)).And (
				"MessageText", err, ComparsionOperator.Equal);
			int found = EntityHelper.GetEntitiesCount<ILogItem> (cond);
			if (found == 0)
				PortalController.Logging.LogItem (LogItemTypes.LogDebug, "QIHelpDeskTicketDescSender", ticketDesc.InternalID.ToString(), err, null);
			#endregion log diagnostics
		}

		private void sendTicketDesc (IQIHelpDeskTicket ticket, IQIHelpDeskTicketDesc ticketDesc)
		{
			PortalController.Diagnostics.WriteDebugLine ("TicketDescSender begin");

			// The text includes the retry count, so each attempt produces a distinct message and
			// passes the duplicate check.
			writeToDebugLog (ticketDesc, "Sending ticket description, current retry count: " + ticketDesc.SyncRetryCount);

			// The description is marked in progress, the start date is set only on the first
			// attempt, and the retry count is raised. All of this is saved before the network
			// call, so an attempt that crashes is still counted.
			ticketDesc["ProcessStatus"] = (int)SyncStatus.InProgress;
			if (ticketDesc.IsPropertyEmpty ("SyncStartDate"))
				ticketDesc["SyncStartDate"] = DateTime.Now;
			ticketDesc.SyncRetryCount++;
			EntityHelper.UpdateEntity (ticketDesc);

			try
			{
				// The QIHelpDeskTicketDesc configuration section supplies the proxy type name
				// (QI.Proxy) and the base method name (QI.Method).
				NameValueCollection ticketProxy = PortalController.Configuration.GetConfigurationManager().GetConfiguration ("QIHelpDeskTicketDesc") as NameValueCollection;
				string urlIS = PortalController.Configuration.GetConfigurationValue (null, "UrlWSIS");
				string proxyName = ticketProxy ["QI.Proxy"];
				string methodName = ticketProxy ["QI.Method"];
				Type proxyType = CommonTypeResolver.GetType (proxyName);

				// The proxy is built by reflection, and its Url and Timeout properties are found
				// by name; 300000 is five minutes if read as milliseconds.
				object proxyObj = Activator.CreateInstance (proxyType);
				System.Reflection.PropertyInfo prop = proxyType.GetProperty ("Url");
				prop.SetValue(proxyObj, urlIS, null);

				prop = proxyType.GetProperty ("Timeout");
				prop.SetValue (proxyObj, 300000, null);

				// The invoked method is the configured name with "_ex" appended, for example "X"
				// becomes "X_ex".
				System.Reflection.MethodInfo method = proxyType.GetMethod(methodName+"_ex");

				string result = "";

				string productVersion = PortalController.Settings.PortalVersion;
				string login = PortalController.Configuration.GetConfigurationValue(null, "LoginIS");
				FENDANIA.Portal.Security.AesQI aes = new FENDANIA.Portal.Security.AesQI();
				// The password is stored encrypted in configuration and is decrypted with AesQI on
				// every call.
				string pass = aes.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));

				//------------------------- xml generation
				XmlDocument xmlItems = new XmlDocument();
				// The request has a NewTicketDesc root carrying ExtAppID, and a single
				// HelpDeskTicketDesc child that receives the entity's properties as attributes.
				xmlItems.LoadXml ("<?xml version=\"1.0\" encoding=\"UTF-8\"?><NewTicketDesc />");
				xmlItems.DocumentElement.SetAttribute ("ExtAppID", PortalController.Settings.ExtAppID);

				XmlElement ticketDescData = xmlItems.DocumentElement.AppendChild (xmlItems.CreateElement ("HelpDeskTicketDesc")) as XmlElement;
				// Names are lowercase because property names are compared after ToLowerInvariant.
				// Description is excluded from the attributes and sent as a child element instead.
				string[] docExcludeProperties = { 
						"ic",
						"u",
						"lastupdate",
						"xmlticketdescdata",
						"description",
						"descriptionhtml",
						"processstatus",
						"errormessage", 
						"syncstartdate",
						"syncenddate",
						"synclastcalldate",
						"syncretrycount"
				};
				
				// Store current LastPortalUpdate to send.
				string portalUpdate = ticketDesc["System.LastPortalUpdate"] as string;
				ticketDescData.SetAttribute ("LastPortalUpdate", portalUpdate);

				// Every property not in the exclude list goes through the object overload, so
				// null, DBNull, empty and whitespace values produce no attribute.
				foreach (string p in ticketDesc.PropertyNames)
				{
					if (Array.IndexOf (docExcludeProperties, p.ToLowerInvariant ()) == -1)
					{
						setAttributeIfNotEmpty (ticketDescData, ticketDesc, p);
					}
				}

				XmlElement xmlElem = xmlItems.CreateElement("Description");
				xmlElem.AppendChild(xmlItems.CreateTextNode(ticketDesc.Description));
				ticketDescData.AppendChild(xmlElem);

				//----------------------------------------------------

				ticketDesc.SyncLastCallDate = DateTime.Now;

				#region Call OPC

				// The sixth slot holds the result; reflection writes ref/out arguments back into
				// this array, which is why the reply is read from parameters[5] after the call.
				object[] parameters = new object[] { 
					login, pass, PortalController.Settings.ExtAppID,
					productVersion, xmlItems.OuterXml,
					result };

				try
				{
					method.Invoke(proxyObj, parameters);
				}
				catch (System.Reflection.TargetInvocationException tie)
				{
					// The inner exception is rethrown so the SoapException handler below sees the
					// service fault instead of the reflection wrapper.
					throw tie.InnerException;
				}

				result = parameters[5] as string;

				#endregion Call OPC

				#region Process response

				XmlDocument replayXML = new XmlDocument();
				// An empty or malformed reply makes LoadXml throw, and the general handler below
				// sets UnknownError.
				replayXML.LoadXml (result);
				XmlElement docRoot = replayXML.DocumentElement["HelpDeskTicketDesc"];
				// Without a HelpDeskTicketDesc element the method logs a warning and returns,
				// leaving the in-progress status saved earlier unchanged.
				if (docRoot == null)
				{
					PortalController.Logging.LogItem (LogItemTypes.LogWarning, "TicketDescSender", ticketDesc.InternalID?.ToString(),
						"Root element named \"HelpDeskTicketDesc\" not found in sync replay: \r\n " + result, null);
					return;
				}

				// The old keys are kept to detect whether the reply renumbered the description.
				long oldIC = ticketDesc.IC;
				int oldU = ticketDesc.U;

				// The entity is flagged as a system operation and import-by-update before being
				// overwritten, and its string form and LastUpdate are captured for restoring and
				// logging.
				ticketDesc.State |= EntityState.SystemOperation;
				ticketDesc["System.ImportMethodType"] = ImportMethodTypes.ImportByUpdate;
				string origEntityStr = ticketDesc.ToString ();
				object origLastUpdate = ticketDesc.LastUpdate;

				// Excluded properties are skipped except ic and u, which are taken from the reply.
				// Any other property missing from the reply is set to null. Example: a reply with
				// IC="123" U="4" for a description stored as 10/1 later routes the save through
				// changeRelations.
				foreach (string pName in ticketDesc.PropertyNames)
				{
					string lowerPropName = pName.ToLowerInvariant ();
					if ((Array.IndexOf (docExcludeProperties, lowerPropName) != -1) && !("ic".Equals (lowerPropName) ||
						"u".Equals (lowerPropName)))
					{
						continue;
					}

					if (docRoot.HasAttribute (pName))
					{
						ticketDesc[pName] = docRoot.GetAttribute (pName);
					}
					else
					{
						ticketDesc[pName] = null;
					}
				}

				// If LastUpdate ends up empty, the captured value is put back and an error is
				// logged with the old state, the new state and the raw reply.
				if (ticketDesc.IsPropertyEmpty("LastUpdate"))
				{
					ticketDesc["LastUpdate"] = origLastUpdate;
					PortalController.Logging.LogItem (LogItemTypes.LogError, "HelpDeskTicketDescSender", ticketDesc.InternalID.ToString(), 
						String.Format ("LastUpdate is empty! Original state:\n{0}------------------\nNew state:\n{1}------------------\nReceived data from QI:\n{2}\n", origEntityStr, ticketDesc.ToString(), replayXML.DocumentElement.OuterXml), null);
				}

				// Description and DescriptionHTML come from child elements and are changed only
				// when those elements exist.
				xmlElem = docRoot["Description"];
				if (xmlElem != null) ticketDesc.Description = xmlElem.InnerText;

				xmlElem = docRoot["DescriptionHTML"];
				if (xmlElem != null) ticketDesc.DescriptionHTML = xmlElem.InnerText;

				// Clearing XMLTicketDescData removes the description from the IS NOT NULL query in
				// SendTicketDescs; the retry count restarts at 0.
				ticketDesc.XMLTicketDescData = null;
				ticketDesc.ErrorMessage = null;
				ticketDesc.SyncRetryCount = 0;
				ticketDesc.ProcessStatus = (int)SyncStatus.Success;
				ticketDesc.SyncEndDate = DateTime.Now;

				// Copy Ticket data in to Saved ticket data.
				docExcludeProperties = new string[] { 
					"ic",
					"u",
					"lastupdate",
					"xmlticketdata",
					"processstatus",
					"errormessage", 
					"syncstartdate",
					"syncenddate",
					"synclastcalldate",
					"syncretrycount"
				};

				// The optional HelpDeskTicket element updates the ticket clone, using a second
				// exclude list that skips xmlticketdata rather than the description fields.
				XmlElement docTicketData = replayXML.DocumentElement["HelpDeskTicket"];
				if (docTicketData != null)
				{
					string ticketOldState = ticket.ToString ();
					ticket.State |= EntityState.SystemOperation;
					ticket["System.ImportMethodType"] = ImportMethodTypes.ImportByUpdate;

					// The property source is the registered mapper if there is one, else the
					// ticket if it implements the mapper interface, else the ticket's
					// PropertyNames with EntityHelper setters.
					IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IQIHelpDeskTicket> ();
					if (mapper == null)
						mapper = ticket as IEntityPropertyMapper;

					string[] propNames = (mapper != null) ? mapper.GetPropertiesList () : ticket.PropertyNames;

					foreach (string pName in propNames)
					{
						bool isExtProperty = false;
						string propName = pName;

						// An "ext_" prefix is stripped for lookups, so "ext_Priority" is read as
						// "Priority" in the reply and as "Ticket.Priority" in UI texts. The
						// exclude check still uses the prefixed name.
						if (propName.StartsWith ("ext_"))
						{
							propName = pName.Substring (4);
							isExtProperty = true;
						}

						if (Array.IndexOf (docExcludeProperties, pName.ToLowerInvariant()) == -1)
						{
							string propValueStr = null;
							object propValue = null;
							bool useProp = false;

							if (isExtProperty)
							{
								// Get data type - qi object or element
								IQIUIText propObj = PortalController.Globalization.GetUIText("Ticket." + propName) as IQIUIText;
								// For extended properties whose UI text declares an object,
								// object-data, element or multi-select type, the value is the
								// inner text of a same-named child element. Otherwise it falls
								// back to an attribute.
								if (propObj != null && (propObj.DataType == QIDataType.Object || propObj.DataType == QIDataType.ObjectData || 
									propObj.DataType == QIDataType.Element || propObj.DataType == QIDataType.MultiSelect))
								{
									// Ticket properties element
									XmlElement propValueElem = docTicketData[propName];
									if (propValueElem != null)
									{
										// Copy property
										useProp = true;
										propValueStr = docTicketData[propName]?.InnerText;
									}
								}
							}
							
							if (useProp == false)
							{
								if (docTicketData.HasAttribute(propName))
								{
									// Property is defined
									useProp = true;
									propValueStr = docTicketData.GetAttribute(propName);
								}
							}

							if (useProp)
							{
								// An empty value becomes the property type's default: 0 for
								// numeric types, false, DateTime.MinValue or Guid.Empty. Other
								// types, such as string, stay null.
								if (String.IsNullOrEmpty (propValueStr))
								{
									Type t = (mapper != null) ? mapper.GetPropertyType (propName) : null;
									if (t == null)
									{
										t = EntityHelper.GetEntityPropertyType (ticket, propName);
									}

									Type entityPropertyType = t;
									if (Tools.IsNumericType (entityPropertyType))
										propValue = 0;
									else if (entityPropertyType == typeof (bool))
										propValue = false;
									else if (entityPropertyType == typeof (DateTime))
										propValue = DateTime.MinValue;
									else if (entityPropertyType == typeof (Guid))
										propValue = Guid.Empty;
								}
								else
								{
									propValue = propValueStr;
								}

								if (mapper != null)
									mapper.SetProperty (ticket,propName, propValue);
								else
									EntityHelper.SetEntityProperty (ticket, propName, propValue);
							}
							else
							{
								#region Property is not defined - null

								// A property absent from the reply is set to null on the ticket.
								if (mapper != null)
									mapper.SetProperty (ticket,propName, null);
								else
									EntityHelper.SetEntityProperty (ticket, propName, null);
								#endregion
							}
						}
					}
				
					#region Save ticket

					try
					{
						// The ticket is reloaded by IC/U so a ticket deleted meanwhile is not
						// recreated. A save failure is logged in two items but does not stop the
						// description from being saved.
						IQIHelpDeskTicket ticketTemp = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ticket.IC, ticket.U);
						if (ticketTemp != null)
						{
							// if entity was not deleted, save current entity.
							EntityHelper.UpdateEntity (ticket);
						}
					}
					catch (Exception attEx)
					{
						PortalController.Logging.LogItem (LogItemTypes.LogError, "HelpDeskTicketDescSender", ticket.InternalID.ToString(),
							String.Format ("Cannot save ticket data, exception message in following log item.\n Original state:\n{0}------------------\nNew state:\n{1}------------------\nReceived data from QI:\n{2}\n", ticketOldState, ticket.ToString(), replayXML.DocumentElement.OuterXml), null);
						PortalController.Logging.LogException (attEx, "HelpDeskTicketDescSender", ticket.InternalID.ToString());
					}

					#endregion
				}

				#region Change ticket description relations and attachments base names

				// Update relation table if IC, U is changed.
				if (oldIC != ticketDesc.IC || oldU != ticketDesc.U)
				{
					// When IC or U changed, changeRelations saves the description under its new
					// keys; otherwise a plain update is enough.
					changeRelations (ticketDesc, oldIC, oldU);
				}
				else
				{
					EntityHelper.UpdateEntity (ticketDesc);
				}

				#endregion

				#endregion Process response
			}
			catch (SoapException se)
			{
				// During a portal update the fault is not counted: status returns to Waiting, the
				// error is cleared, and the retry increment is undone.
				if (PortalController .IsUpdating)
				{
					ticketDesc.ProcessStatus = (int)SyncStatus.Waiting;
					ticketDesc.ErrorMessage = "";
					ticketDesc.SyncRetryCount--;
				}
				else
				{
					PortalController.Logging.LogException (se, "HelpDeskTicketDescSender", ticketDesc.InternalID.ToString());
					// Otherwise status 5 is stored and the SOAP message is appended. Mail goes
					// from and to AdminEmail only when both SMTPServer and AdminEmail are set.
					ticketDesc.ProcessStatus = 5;
					ticketDesc.ErrorMessage += se.Message;

					#region Send e-mail

					string smtp = PortalController.Configuration.GetConfigurationValue (null, "SMTPServer");
					string adminMail = PortalController.Configuration.GetConfigurationValue (null, "AdminEmail");

					if (!String.IsNullOrEmpty (smtp) && !String.IsNullOrEmpty (adminMail))
					{
						PortalController.Mail.Controller.SendMail (
							adminMail, 
							adminMail, 
							"QIHelpDesk Ticket Description synchronization failed",
							String.Format ("Error sending {0}, {1}: {2}", ticketDesc.IC, ticketDesc.U, se.Message));
					}

					#endregion
				}
				// Saved in both branches so the new status survives.
				EntityHelper.UpdateEntity (ticketDesc);
			}
			catch (Exception e)
			{
				bool skip = false;

				// When the same exception message is already in ErrorMessage, logging and
				// appending are skipped to avoid repeating one failure, but the status is still
				// set to UnknownError.
				skip = (!String.IsNullOrEmpty (ticketDesc.ErrorMessage) && ticketDesc.ErrorMessage.IndexOf (e.Message) > -1);

				ticketDesc.ProcessStatus = (int)SyncStatus.UnknownError;
				if (!skip)
				{
					PortalController.Logging.LogException (e, "HelpDeskTicketDescSender", ticketDesc.InternalID.ToString());

					if (e is ThreadAbortException)
					{
						ticketDesc.ErrorMessage += "----------------------------\nThread (Application) aborted.";
					}
					else
					{
						ticketDesc.ErrorMessage += String.Format ("----------------------------\n{0}: {1}\n------\n{2}\n", e.GetType ().ToString(), e.Message, e.StackTrace);
					}
				}
				try
				{
					// The save is wrapped so a failing database write is logged instead of
					// escaping from the handler.
					EntityHelper.UpdateEntity (ticketDesc);
				}
				catch (Exception ex)
				{
					PortalController.Logging.LogException(ex, "Error saving Ticket Description", ticketDesc.InternalID.ToString());
				}
			}
			finally
			{
				// Runs on every path, including the early return for a missing reply root.
				PortalController.Diagnostics.WriteDebugLine ("TicketDescSender end");
			}
		}

		
		/// <summary>
		/// Inside a transaction on the description factory, moves attachment rows from the old to
		/// the new keys, renames attachment files, and replaces the stored description. A record
		/// already present under the new keys means an earlier run got partway, so attachment rows
		/// are not rewritten again.
		/// </summary>
		private void changeRelations (IQIHelpDeskTicketDesc ticketDesc, long oldIC, int oldU)
		{
			IEntityFactory factory = EntityHelper.GetEntityFactory<IQIHelpDeskTicketDesc>();
			IEntityFactory attFactory = EntityHelper.GetEntityFactory<IQIHelpDeskAttachment>();
			try
			{
				factory.BeginTransaction ();

				bool updated = false;

				Condition delCondition = PortalUtils.AddICUCondition (oldIC, oldU);
				Condition upCondition = PortalUtils.AddICUCondition (ticketDesc.IC, ticketDesc.U);

				// Check, if updated ticket description is save already with new IC, U (In case that sync fails)
				if (factory.GetEntitiesCount (upCondition) > 0)
				{
					updated = true;
				}
				else
				{
					EntitySQLFactoryBase sqlFactory = factory as EntitySQLFactoryBase;
					if (sqlFactory != null)
					{
						ISqlBasedProvider sqlProvider = sqlFactory.SqlProvider;

						// Attachment rows are re-pointed with one UPDATE built from the numeric
						// keys; this only runs when the factory is SQL based.
						string query = string.Format ("UPDATE {0} SET TicketDescIC={1}, TicketDescU={2} WHERE TicketDescIC={3} AND TicketDescU={4}", 
							attFactory.FullTableName,
							ticketDesc.IC, ticketDesc.U,
							oldIC, oldU);

						sqlProvider.ExecSqlNonQuery (query, true);
					}
				}

				// Rename all ticket description attachment files

				// Old files
				IList<string> files = HelpDeskController.Attachments.GetAttachmentFileList (oldIC, oldU, true);

				if (files != null && files.Count > 0)
				{
					for (int i = 0; i < files.Count; i++)
					{
						string fileName = files[i];
						// Each occurrence of "oldIC_oldU_" in the path is replaced, for example
						// old 10/1 and new 123/4 turn "10_1_a.pdf" into "123_4_a.pdf". File moves
						// are not part of the database transaction.
						string newFileName = fileName.Replace (string.Format ("{0}_{1}_", oldIC, oldU), string.Format ("{0}_{1}_", ticketDesc.IC, ticketDesc.U));

						try
						{
							System.IO.File.Move (fileName, newFileName);
						}
						catch (Exception)
						{
							// A failed rename only logs a warning, and the remaining files are
							// still processed.
							PortalController.Logging.LogItem (LogItemTypes.LogWarning, "HelpDeskTicketDescSender", null,
								String.Format ("Cannot rename attachment file \"{0}\" to \"{1}\". ", fileName, newFileName), null);
						}
					}
				}

				// Save Entity and remove previous saved
				if (updated)
				{
					// If the new keys already exist, that record is overwritten and the old rows
					// are deleted. Otherwise UpdateOnly makes SaveEntity update the row matched by
					// the old keys.
					factory.SaveEntity (ticketDesc);
					factory.RemoveEntities (delCondition);
				}
				else
				{
					factory.UserParams["UpdateOnly"] = true;
					factory.SaveEntity (ticketDesc, delCondition);
				}

				factory.CommitTransaction ();

				// After commit, old rows that remain are removed only if rows under the new keys
				// exist.
				int entitiesCount = factory.GetEntitiesCount (delCondition);
				if (entitiesCount > 0)
				{
					int newEntitiesCount = factory.GetEntitiesCount (upCondition);
					if (newEntitiesCount > 0)
					{
						factory.RemoveEntities (delCondition);
					}
				}
			}
			catch (Exception)
			{
				// Any failure rolls back and rethrows to sendTicketDesc's general handler; the
				// factory is disposed in every case.
				factory.RollbackTransaction ();
				throw ;
			}
			finally
			{
				EntityHelper.DisposeEntityFactory(factory);
			}
		}
		#endregion

		#region Private Helpers

		/// <summary>
		/// Stops at the first null or DBNull name, so later names in the array are not written.
		/// </summary>
		private void setAttributeIfNotEmpty (XmlElement elem, IEntity entity, string[] attributeNames)
		{
			for (int i = 0; i < attributeNames.Length; i++)
			{
				string attr = attributeNames[i];
				object val = entity[attr];
				if (val == null || val is DBNull)
					return;

				setAttributeIfNotEmpty (elem, attr, val.ToString());
			}
		}

		private void setAttributeIfNotEmpty (XmlElement elem, IEntity entity, string attributeName)
		{
			object val = entity[attributeName];
			if (val == null || val is DBNull)
				return;
			setAttributeIfNotEmpty (elem, attributeName, val);
		}

		/// <summary>
		/// DateTime is written as "yyyy-MM-dd HH:mm:ss.fff" and bool as "1" or "0". Other values
		/// use ToString in the current culture.
		/// </summary>
		private void setAttributeIfNotEmpty (XmlElement elem, string attributeName, object value)
		{
			if (value == null || value is DBNull)
				return;

			string valueStr;
			if (value is DateTime)
			{
				DateTime dt = (DateTime)value;
				valueStr = dt.ToString ("yyyy'-'MM'-'dd HH':'mm':'ss.fff");
			}
			else if (value is bool)
			{
				valueStr = ((bool)value) ? "1" : "0";
			}
			else
			{
				valueStr = value.ToString ();
			}

			setAttributeIfNotEmpty (elem, attributeName, valueStr);
		}

		private void setAttributeIfNotEmpty (XmlElement elem, string attributeName, int value)
		{
			// Integers are formatted with the invariant culture; boxed ints passed as object use
			// the object overload instead.
			setAttributeIfNotEmpty (elem, attributeName, value.ToString(NumberFormatInfo.InvariantInfo));
		}

		/// <summary>
		/// Sets attribute if not empty.
		/// </summary>
		/// <param name="elem">Element.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="value">Value.</param>
		private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, string value)
		{
			// Whitespace-only values are treated as empty, so the attribute is left out rather
			// than written blank.
			if (String.IsNullOrEmpty (value) || value.Trim().Length == 0)
				return;

			elem.SetAttribute (attributeName, value);
		}

		#endregion
	}
}
