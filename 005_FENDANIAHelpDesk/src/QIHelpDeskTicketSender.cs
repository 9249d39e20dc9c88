/*
 * Pushes help desk tickets that have pending XML data to an external web service and writes the
 * service's answer back onto each ticket. SendTickets selects candidate tickets and hands them one
 * at a time to sendTicket. sendTicket locks the ticket, marks it InProgress, builds a NewTicket
 * XML document from its properties, calls a proxy method found by reflection from configuration,
 * and maps the returned HelpDeskTicket element back onto the same properties. When the returned IC
 * or U differ from the stored ones, changeRelations rewrites the ticket row and its
 * IQIHelpDeskTicketDesc rows in one transaction. Failures are recorded on the ticket through
 * ProcessStatus, ErrorMessage and SyncRetryCount.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Xml;

using TELVINIA.Utils.Data;
using static TELVINIA.Utils.TypeResolver;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Security;

namespace FENDANIA.HelpDesk
{
    public class QIHelpDeskTicketSender : SyncBase
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps callers from creating others.
        /// </summary>
        public static QIHelpDeskTicketSender Instance { get; } = new QIHelpDeskTicketSender();
        private QIHelpDeskTicketSender() { }

        /// <summary>
        /// Static, so an abort request seen by one call is visible to the instance as a whole; it
        /// is refreshed before each ticket.
        /// </summary>
        private static bool _terminateThread = false;

        /// <summary>
        /// Stored in ProcessStatus when the web service raises a SoapException outside a portal
        /// update, set apart from SyncStatus.UnknownError used for other failures.
        /// </summary>
        private const int ProcessStatusServiceError = 5;

        /// <summary>
        /// Entry point for one synchronization pass. It does nothing unless the HelpDesk.Core
        /// function is allowed, synchronizations are not disabled in configuration, and the portal
        /// is neither proposed for update nor updating.
        /// </summary>
        public void SendTickets()
        {
            if ((!PortalController.Security.CheckAllowedFunction("HelpDesk.Core") ||
                TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations")))) return;

            if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations"))) return;

            if (QIPortalController.Instance.Status == PortalStatus.ProposedToUpdate ||
                QIPortalController.Instance.Status == PortalStatus.Updating) return;

            IQIHelpDeskTicket[] tickets = null;

            // Only tickets that still carry XMLTicketData are selected; a successful send sets
            // that property to null, so the ticket drops out of later passes.
            Condition condition = GetStatusCondition(true, true);
            Condition c = new SqlEntityCondition("XMLTicketData", null, ComparsionOperator.IsNotNull).And(condition);

            try
            {
                tickets = PortalController.Entity.GetEntities<IQIHelpDeskTicket>(c);

                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(tickets))
                {
                    for (int i = 0; i < tickets.Length; i++)
                    {
                        // Checked before each ticket so an abort request stops the loop between
                        // tickets instead of in the middle of a web service call.
                        _terminateThread = PortalController.ThreadAbortRequested(true);
                        if (_terminateThread) break;

                        IQIHelpDeskTicket ticket = tickets[i];

                        sendTicket(ticket);
                    }
                }
            }
            catch (Exception x)
            {
                // sendTicket catches its own errors after the lock is taken, so exceptions
                // reaching here come from the query above or from the unprocessed-message count in
                // sendTicket. A deadlock is not logged; the pass waits 200 ms and ends, leaving
                // the remaining tickets for the next pass.
                bool logEx = true;
                if (TELVINIA.Utils.Data.SqlHelper.IsDeadLockException(x))
                {
                    logEx = false;
                    System.Threading.Thread.Sleep(200);
                }
                if (logEx) PortalController.Logging.LogException(x, "QIHelpDeskTicketSender", null);
            }
        }

        /// <summary>
        /// Sends one ticket and applies the response. Order matters: lock, mark InProgress and
        /// save, build XML, call the service, clear XMLTicketData, copy the response back, then
        /// save or move relations. The finally block unlocks only if the lock was obtained.
        /// </summary>
        private void sendTicket(IQIHelpDeskTicket ticket)
        {
            string id = ticket.InternalID?.ToString();
            bool isLocked = false;

            // A closed ticket is held back while any of its IQIHelpDeskTicketDesc rows (matched by
            // TicketIC and TicketU) is not Success. For example, two pending messages give a count
            // of 2 and the ticket waits for a later pass without being locked.
            if (ticket.TicketStatus == (int)HelpDeskTicketStatus.Closed)
            {
                Condition cNotProcessed = PortalUtils.AddICUCondition("TicketIC", "TicketU", ticket.IC, ticket.U).
                    And("ProcessStatus", (int)SyncStatus.Success, ComparsionOperator.NotEQ);

                int callsUnprocessed = EntityHelper.GetEntitiesCount<IQIHelpDeskTicketDesc>(cNotProcessed);
                if (callsUnprocessed > 0)
                {
                    return;
                }
            }
            try
            {
                isLocked = EntityHelper.LockEntity(ticket);
                // If the lock is not obtained, the ticket is left untouched for a later pass.
                if (!isLocked)
                {
                    return;
                }

                // A ticket coming from Waiting starts with a cleared error message; other statuses
                // keep the accumulated text.
                if (ticket.ProcessStatus == (int)SyncStatus.Waiting) ticket.ErrorMessage = "";
                ticket["ProcessStatus"] = SyncStatus.InProgress;

                // SyncStartDate is set only on the first attempt, so it records when
                // synchronization of this ticket began rather than the latest retry.
                if(ticket.IsPropertyEmpty("SyncStartDate"))
                {
                    ticket["SyncStartDate"] = DateTime.Now;
                }

                // Counts attempts. It is reset to 0 on success and decremented again when a SOAP
                // error occurs during a portal update, so that attempt does not count.
                ticket.SyncRetryCount++;
                EntityHelper.UpdateEntity(ticket);
                PortalController.Diagnostics.WriteDebugLine("TicketSender begin");

                NameValueCollection servicesSettings = PortalController.Configuration.GetConfigurationManager().
                    GetConfiguration("QIHelpDeskTicket") as NameValueCollection;

                string url = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
                string proxyName = servicesSettings["FENDANIA.Proxy"];
                string proxyMethod = servicesSettings["FENDANIA.Method"];

                object proxy;

                // The proxy type and method base name come from the QIHelpDeskTicket configuration
                // section; the method actually invoked is that name with "_ex" appended, and its
                // Url and Timeout are set by reflection before the call.
                Type proxyType = CommonTypeResolver.GetType(proxyName);
                proxy = Activator.CreateInstance(proxyType);
                
                PropertyInfo prop = proxyType.GetProperty("Url");
                prop.SetValue(proxy, url, null);

                prop = proxyType.GetProperty("Timeout");
                prop.SetValue(proxy, 300000, null);

                MethodInfo method = proxyType.GetMethod(proxyMethod + "_ex");

                string response = "";

                string version = PortalController.Settings.PortalVersion;

                // Get IS login from config
                string login = PortalController.Configuration.GetConfigurationValue(null, "LoginIS");

                AesQI decryptor = new AesQI();
                // The stored PasswordIS value is decrypted with AesQI before being passed as the
                // second call argument.
                string password = decryptor.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));

                // Construct input XML
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + "<NewTicket />");

                xDoc.DocumentElement.SetAttribute("ExtAppID", PortalController.Settings.ExtAppID);

                XmlElement elRoot = xDoc.DocumentElement.AppendChild(xDoc.CreateElement("HelpDeskTicket")) as XmlElement;

                // For new tickets U is undefined, so we don't set IC and U
                if (ticket.U > 0)
                {
                    elRoot.SetAttribute("IC", ticket.IC.ToString(CultureInfo.InvariantCulture));
                    elRoot.SetAttribute("U", ticket.U.ToString(CultureInfo.InvariantCulture));
                }

                // Lower-case names of bookkeeping properties that are never sent as attributes in
                // the loop below and are skipped when reading the response, except TicketStatus
                // when the ticket is being closed.
                string[] sysProps = new string[] { "lastupdate", "xmlticketdata", "processstatus", "errormessage", "syncstartdate", "syncenddate",
                    "synclastcalldate", "syncretrycount", "ticketstatus"};

                string lastPortalUpdate = ticket["System.LastPortalUpdate"] as string;
                elRoot.SetAttribute("LastPortalUpdate", lastPortalUpdate);

                // Prefers a registered property mapper, then the ticket itself if it implements
                // the mapper interface, and otherwise falls back to the ticket's PropertyNames and
                // indexer.
                IEntityPropertyMapper epm = EntityHelper.GetEntityPropertyMapper<IQIHelpDeskTicket>();
                if( epm == null ) epm = ticket as IEntityPropertyMapper;

                string[] properties = epm != null ? epm.GetPropertiesList() : ticket.PropertyNames;
                foreach (string propName in properties)
                {
                    bool isExt = false;
                    string strippedName = propName;
                    // Properties prefixed with ext_ are sent under the name without the prefix,
                    // and only they are checked against UI text data types.
                    if (strippedName.StartsWith("ext_"))
                    {
                        strippedName = propName.Substring(4);
                        isExt = true;
                    }

                    if (Array.IndexOf<string>(sysProps, propName.ToLowerInvariant()) == -1)
                    {
                        // Matches the rule above: IC and U are left out while U is 0.
                        if ((("IC".Equals(propName, StringComparison.InvariantCultureIgnoreCase)) ||
                            "U".Equals(propName, StringComparison.InvariantCultureIgnoreCase)) && ticket.U == 0)
                        {
                            continue;
                        }

                        // Skip recepient props
                        if (propName.StartsWith("Recipient")) continue;

                        // An ext_ property whose UI text type is Date, DateTime, Time or
                        // StringBoolean is written as a child element instead of an attribute; for
                        // example, ext_DueDate of type Date becomes a DueDate element under
                        // HelpDeskTicket.
                        IQIUIText ut = isExt ? PortalController.Globalization.GetUIText("Ticket." + strippedName) as IQIUIText : null;

                        if (ut != null && (ut.DataType == QIDataType.Date || ut.DataType == QIDataType.DateTime || ut.DataType == QIDataType.Time
                            || ut.DataType == QIDataType.StringBoolean))
                        {
                            object val = epm != null ? epm.GetProperty(ticket, propName) : ticket[propName];
                            if (val != null && !(val is DBNull))
                            {
                                XmlElement e = xDoc.CreateElement(strippedName);
                                e.InnerText = EntityHelper.GetStringValue(val);
                                if (TELVINIA.Utils.Tools.IsNumeric(val))
                                {
                                    // Numeric text has commas replaced by dots, so a value
                                    // rendered as 1,5 under a comma-decimal culture is sent as
                                    // 1.5.
                                    e.InnerText = e.InnerText.Replace(",", ".");
                                }
                                elRoot.AppendChild(e);
                            }
                        }
                        else
                        {
                            setAttributeIfNotEmpty(elRoot, epm, ticket, propName);
                        }
                    }
                }

                // Recipient properties are skipped in the loop, so only RecipientIC and RecipientU
                // are added here.
                setAttributeIfNotEmpty(elRoot, epm, ticket, "RecipientIC");
                setAttributeIfNotEmpty(elRoot, epm, ticket, "RecipientU");

                // TicketStatus is in sysProps and is sent only when it was modified to Closed; the
                // same flag lets the response loop read TicketStatus back.
                bool isClosed = ticket.IsPropertyModified("TicketStatus") && ticket.TicketStatus == (int)HelpDeskTicketStatus.Closed;
                if (isClosed)
                {
                    setAttributeIfNotEmpty(elRoot, epm, ticket, "TicketStatus");
                }

                // Stamped before the call but saved only by a later update, so it persists only
                // when the call and the following code reach a save.
                ticket.SyncLastCallDate = DateTime.Now;

                // The argument order is login, password, ExtAppID, portal version, request XML and
                // a response slot. Reflection copies out or ref values back into this array, which
                // is why the response is read from index 5 after the call.
                object[] parameters = new object[] {
                    login,
                    password,
                    PortalController.Settings.ExtAppID,
                    version,
                    xDoc.OuterXml,
                    response
                };

                try
                {
                    method.Invoke(proxy, parameters);
                }
                catch (TargetInvocationException tiex)
                {
                    // Rethrowing the inner exception lets the SoapException handler below match;
                    // otherwise every service fault would arrive wrapped and fall into the generic
                    // handler.
                    throw tiex.InnerException;
                }

                response = parameters[5] as string;
                XmlDocument xRes = new XmlDocument();
                xRes.LoadXml(response);

                XmlElement el = xRes.DocumentElement["HelpDeskTicket"];
                // Without a HelpDeskTicket element the method logs the response and returns
                // without another save, so the ticket keeps the InProgress status and
                // XMLTicketData saved before the call.
                if (el == null)
                {
                    PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "QIHelpDeskTicketSender",
                        ticket.U > 0 ? string.Format("{0},{1}", ticket.IC, ticket.U) : id, "Invalid XML returned from FENDANIA (HelpDeskTicket element missing):\n" + response);
                    return;
                }

                // Captured before the response overwrites IC and U, so a change of either can be
                // detected afterwards.
                long oldIC = ticket.IC;
                int oldU = ticket.U;

                // Skip callbacks
                ticket.State |= EntityState.Loading;
                ticket["System.ImportMethodType"] = "5";

                // Clearing XMLTicketData takes the ticket out of the selection in SendTickets once
                // it is saved.
                ticket.XMLTicketData = null;

                // Update ticket data from response
                foreach (string propName in properties)
                {
                    string strippedName = propName;
                    if (strippedName.StartsWith("ext_")) strippedName = propName.Substring(4);

                    if (Array.IndexOf<string>(sysProps, strippedName.ToLowerInvariant()) == -1 || (isClosed && "TicketStatus".Equals(strippedName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        string savedVal = null;
                        object val = null;
                        bool exists = false;

                        IQIUIText ut = PortalController.Globalization.GetUIText("Ticket." + strippedName) as IQIUIText;
                        // Dates, times and string booleans are read from child elements first; any
                        // property not found that way is read from an attribute of the same name.
                        if (ut != null && (ut.DataType == QIDataType.Date || ut.DataType == QIDataType.DateTime || ut.DataType == QIDataType.Time
                            || ut.DataType == QIDataType.StringBoolean))
                        {
                            XmlElement propEl = el[strippedName];
                            if (propEl != null)
                            {
                                exists = true;
                                savedVal = el[strippedName]?.InnerText;
                            }
                        }

                        if (!exists && el.HasAttribute(strippedName))
                        {
                            exists = true;
                            savedVal = el.GetAttribute(strippedName);
                        }

                        if (exists)
                        {
                            // An empty returned value becomes the default of the property type: 0
                            // for numeric types, false, an empty DateTime or an empty Guid; other
                            // types get null.
                            if (string.IsNullOrEmpty(savedVal))
                            {
                                Type t = epm != null ? epm.GetPropertyType(strippedName) : null;
                                if(t == null)
                                {
                                    t = EntityHelper.GetEntityPropertyType(ticket, strippedName);
                                }
                                if (TELVINIA.Utils.Tools.IsNumericType(t)) val = 0;
                                else if (t == typeof(bool)) val = false;
                                else if (t == typeof(DateTime)) val = new DateTime();
                                else if (t == typeof(Guid)) val = new Guid();
                            }
                            else
                            {
                                val = savedVal;
                            }
                            if (epm != null) epm.SetProperty(ticket, strippedName, val);
                            else EntityHelper.SetEntityProperty(ticket, strippedName, val);
                        }
                        else
                        {
                            // A property the response does not mention is set to null on the
                            // ticket.
                            if (epm != null) epm.SetProperty(ticket, strippedName, null); 
                            else EntityHelper.SetEntityProperty(ticket, strippedName, null);
                        }
                    }
                }

                ticket.ErrorMessage = null;
                ticket.SyncRetryCount = 0;
                ticket.ProcessStatus = (int)SyncStatus.Success;
                ticket.SyncEndDate = DateTime.Now;

                // Transfer also child entities in case when the ticket's ICU has changed
                if (oldIC != ticket.IC || oldU != ticket.U)
                {
                    if (oldU == 0)
                    {
                        // Terminate the ICU duplicity protection, otherwise too many WarningLogs are generated by the sync process
                        Condition c = PortalUtils.AddICUCondition(ticket);
                        // If a ticket with the new IC and U is already stored, the one being sent
                        // is removed under its old IC and U and the method returns without saving
                        // the received data.
                        IQIHelpDeskTicket existing = EntityHelper.GetEntity<IQIHelpDeskTicket>(c);

                        if (existing != null)
                        {
                            PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.PortalWarning, "QIHelpDeskTicketSender", null,
                                string.Format("Ticket with ICU {0},{1} already exists. Old ICU {2},{3}\nSaved ticket:\n{4}\n----------------\nReceived ticket:\n{5}",
                                ticket.IC, ticket.U, oldIC, oldU, existing.ToString(), ticket.ToString()));

                            Condition delConditon = PortalUtils.AddICUCondition(oldIC, oldU);
                            EntityHelper.RemoveEntities<IQIHelpDeskTicket>(delConditon);
                            return;
                        }
                    }

                    // changeRelations saves the ticket against its old IC and U, so a plain
                    // UpdateEntity is used only when they are unchanged.
                    changeRelations(ticket, oldIC, oldU);
                }
                else
                {
                    EntityHelper.UpdateEntity(ticket);
                }
            }
            catch (System.Web.Services.Protocols.SoapException sx)
            {
                // During a portal update the failure is not logged: the ticket goes back to
                // Waiting with a cleared message and the earlier retry increment is undone.
                if (PortalController.IsUpdating)
                {
                    ticket.ProcessStatus = (int)SyncStatus.Waiting;
                    ticket.ErrorMessage = "";
                    ticket.SyncRetryCount--;
                }
                else
                {
                    PortalController.Logging.LogException(sx, "HelpDeskTicketSender",
                        ticket.U > 0 ? string.Format("{0},{1}", ticket.IC, ticket.U) : id);

                    // Otherwise the SOAP message is appended to ErrorMessage and, when both
                    // SMTPServer and AdminEmail are configured, a mail is sent with AdminEmail as
                    // sender and recipient.
                    ticket.ProcessStatus = ProcessStatusServiceError;
                    ticket.ErrorMessage += sx.Message;

                    string server = PortalController.Configuration.GetConfigurationValue(null, "SMTPServer");
                    string adminEmail = PortalController.Configuration.GetConfigurationValue(null, "AdminEmail");
                    if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(adminEmail))
                    {
                        PortalController.Mail.Controller.SendMail(adminEmail, adminEmail,
                            "QIHelpDesk Ticket synchronization failed", string.Format(
                            "Error sending {0}, {1}: {2}", ticket.IC, ticket.U, sx.Message));
                    }
                }

                EntityHelper.UpdateEntity(ticket);
            }
            catch (Exception ex)
            {
                // When ErrorMessage already contains this exception's message, logging and
                // appending are skipped so a repeating failure does not grow the text on each
                // pass; the status is still set to UnknownError.
                bool clear = !string.IsNullOrEmpty(ticket.ErrorMessage) && ticket.ErrorMessage.IndexOf(ex.Message) > -1;

                ticket.ProcessStatus = (int)SyncStatus.UnknownError;

                if (!clear)
                {
                    PortalController.Logging.LogException(ex, "HelpDeskTicketSender",
                        ticket.U > 0 ? string.Format("{0},{1}", ticket.IC, ticket.U) : id);

                    if (ex is System.Threading.ThreadAbortException)
                    {
                        ticket.ErrorMessage += "----------------------------\nThread (Application) aborted.";
                    }
                    else
                    {
                        ticket.ErrorMessage += string.Format("----------------------------\n{0}: {1}\n------\n{2}\n",
                            ex.GetType().ToString(), ex.Message, ex.StackTrace);
                    }
                }
                // The save is wrapped so a failure to store the error state is logged instead of
                // escaping from sendTicket.
                try
                {
                    EntityHelper.UpdateEntity(ticket);
                }
                catch (Exception x)
                {
                    PortalController.Logging.LogException(x, "Error saving Ticket ",
                        ticket.U > 0 ? string.Format("{0},{1}", ticket.IC, ticket.U) : id);
                }
            }
            finally
            {
                if (isLocked)
                {
                    EntityHelper.UnlockEntity(ticket);
                }
                PortalController.Diagnostics.WriteDebugLine("TicketSender end");
            }
        }

        /// <summary>
        /// Moves a ticket and its message rows from the old IC and U to the current ones. When both
        /// factories are SQL factories, the message factory is given the ticket factory's
        /// SqlProvider so the transaction begun on it also covers the ticket save.
        /// </summary>
        private void changeRelations(IQIHelpDeskTicket ticket, long oldIC, int oldU)
        {
            IEntityFactory factory = EntityHelper.GetEntityFactory<IQIHelpDeskTicket>();
            IEntityFactory factoryMsg = EntityHelper.GetEntityFactory<IQIHelpDeskTicketDesc>();

            EntitySQLFactoryBase base1 = factory as EntitySQLFactoryBase;
            EntitySQLFactoryBase base2 = factoryMsg as EntitySQLFactoryBase;
            if (base2 != null && base1 != null)
            {
                base2.SqlProvider = base1.SqlProvider;
            }
            try
            {
                factoryMsg.BeginTransaction();

                Condition condition = PortalUtils.AddICUCondition(oldIC, oldU);
                // The ticket is saved in update-only mode against its old IC and U, and only when
                // a row with those values exists.
                if (factory.GetEntitiesCount(condition) > 0)
                {
                    factory.UserParams["UpdateOnly"] = true;
                    factory.SaveEntity(ticket, condition);
                }

                string updateMsgSql = string.Format("UPDATE {0} SET TicketIC={1}, TicketU={2} WHERE TicketIC={3} AND TicketU={4}",
                    factoryMsg.FullTableName, ticket.IC, ticket.U, oldIC, oldU);

                // With a shared provider the UPDATE runs on that provider inside the transaction;
                // otherwise it runs through a new SqlHelper on the portal connection string.
                if (base2 != null)
                {
                    // SQL Provider shared
                    base2.SqlProvider.ExecSqlNonQuery(updateMsgSql);
                }
                else
                {
                    // SQL Provider not shared
                    using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        sqlHelper.ExecSqlNonQuery(updateMsgSql, true);
                    }
                }
                factoryMsg.CommitTransaction();
            }
            catch (Exception)
            {
                // Any failure rolls back and is rethrown, so sendTicket's generic handler records
                // UnknownError on the ticket.
                factoryMsg.RollbackTransaction();
                throw;
            }
            finally
            {
                // Only the message factory is disposed here.
                EntityHelper.DisposeEntityFactory(factoryMsg);
            }
        }

        private void setAttributeIfNotEmpty(XmlElement elem, IEntity entity, string[] attributeNames)
        {
            for (int i = 0; i < attributeNames.Length; i++)
            {
                string attr = attributeNames[i];
                object val = entity[attr];
                if (val == null || val is DBNull) return;
                setAttributeIfNotEmpty(elem, attr, val);
            }
        }

        /// <summary>
        /// Reads the value through the mapper when one is given, else through the entity indexer,
        /// and returns without writing anything for null or DBNull.
        /// </summary>
        private void setAttributeIfNotEmpty(XmlElement elem, IEntityPropertyMapper mapper, IEntity entity, string attributeName)
        {
            object val;
            if (mapper != null) val = mapper.GetProperty(entity, attributeName);
            else val = entity[attributeName];

            if (val == null || val is DBNull) return;
            setAttributeIfNotEmpty(elem, attributeName, val);
        }

        private void setAttributeIfNotEmpty(XmlElement elem, IEntity entity, string attributeName)
        {
            object val = entity[attributeName];
            if (val == null || val is DBNull) return;
            setAttributeIfNotEmpty(elem, attributeName, val);
        }

        /// <summary>
        /// Turns a value into text with EntityHelper.GetStringValue; numeric values get commas
        /// replaced by dots before the final overload writes them.
        /// </summary>
        private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, object value)
        {
            if (value == null || value is DBNull) return;
            string val = EntityHelper.GetStringValue(value);
            if (TELVINIA.Utils.Tools.IsNumeric(value))
            {
                val = val.Replace(",", ".");
            }
            setAttributeIfNotEmpty(elem, attributeName, val);
        }

        /// <summary>
        /// Formats the number with the invariant culture and passes it on to the string overload.
        /// </summary>
        private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, int value)
        {
            setAttributeIfNotEmpty(elem, attributeName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Empty or whitespace-only text adds no attribute, and an ext_ prefix is removed from the
        /// attribute name, so ext_Priority is written as Priority.
        /// </summary>
        private void setAttributeIfNotEmpty(XmlElement elem, string attributeName, string value)
        {
            if (string.IsNullOrEmpty(value) || value.Trim().Length == 0) return;
            if (attributeName.StartsWith("ext_")) attributeName = attributeName.Substring(4);
            elem.SetAttribute(attributeName, value);
        }
    }
}
