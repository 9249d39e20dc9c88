/*
 * Sends queued user registration XML to an external web service one user at a time and writes the
 * reply back into the user, organization and person entities. SendRegistrationData is meant to be
 * called repeatedly: at most once every 10 seconds, and only when nothing is being sent, paused or
 * updated, it builds a reflection proxy from the "QIRegistration" configuration, loads a batch of
 * users that still have XMLRegistrationData, and sends the next one. _items and _itemCounter keep
 * the batch cursor between calls, and a config-manager event sets _reInit to force a new proxy.
 * Before an "ExternalLogins" sync, resendInvalid pauses the loop, retries users in ProcessStatus 3
 * to 5 and logs a report for each that still fails.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Security;

namespace FENDANIA.Shop
{
    /// <summary>Posílá registrační informace.</summary>
    public class QIRegistrationSender: SyncBase
    {
        /// <summary>
        /// Created eagerly, so the constructor's sync-start handler is registered as soon as the
        /// type is first used.
        /// </summary>
        private static volatile QIRegistrationSender _instance = new QIRegistrationSender();

        /// <summary>
        /// Counts the items taken from the current batch; the next item to send is
        /// _items[_itemCounter].
        /// </summary>
        private int _itemCounter = 0;
        private Condition _condition;
        private object _syncLock = new object();
        /// <summary>
        /// A null batch means the next call reloads it from the database.
        /// </summary>
        private IUser[] _items = null;
        private DateTime _lastCall = DateTime.MinValue;
        /// <summary>
        /// Minimum gap between two working calls of SendRegistrationData.
        /// </summary>
        private TimeSpan _delay = TimeSpan.FromSeconds(10);
        /// <summary>
        /// _proxyInstance and _mi are set together in initialize; a null proxy means sending is not
        /// possible yet.
        /// </summary>
        private volatile object _proxyInstance = null;
        private MethodInfo _mi = null;
        /// <summary>
        /// Set by the configuration event and consumed by the next SendRegistrationData call, which
        /// drops the proxy so it is rebuilt.
        /// </summary>
        private bool _reInit = false;
        /// <summary>
        /// _isSending and _isPaused are plain flags checked and set without the lock.
        /// </summary>
        private bool _isSending = false;
        private bool _isPaused = false;
        private IEntityPropertyMapper _userMapper = null;

        //--------------------------------------
        private QIRegistrationSender()
        {
            // resendInvalid runs only through this handler.
            PortalController.Events.AddHandler<ISyncBeforeStartEvent>(beforeLoginSync);
        } // QIRegistrationSender

        public static QIRegistrationSender Instance
        {
            get { return _instance; }
        } // Instance

        //--------------------------------------
        private void initialize()
        {
            // Double-checked: a cheap null test, then the lock, then the test again, so only one
            // thread builds the proxy.
            if (_proxyInstance == null) {
                // Returns with the proxy still null, so SendRegistrationData gives up and tries
                // again on a later call.
                if (!PortalController.IsInitialized) return;

                lock (_syncLock) {
                    if (_proxyInstance == null) {
                        // Sits inside the rebuild block, so it is registered again each time the
                        // proxy is rebuilt.
                        PortalController.Events.AddGlobalHandler<IConfigManagerInitializedEvent>(configManagerInitialized);

                        var settings = PortalController.Configuration.GetConfigurationManager().GetConfiguration("QIRegistration") as NameValueCollection;
                        var url = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
                        // Without UrlWSIS no proxy is created, and every SendRegistrationData call
                        // stops at its null check.
                        if (string.IsNullOrEmpty(url)) return;

                        var proxy = settings["FENDANIA.Proxy"];
                        var method = settings["FENDANIA.Method"];

                        // The proxy type and method name come from configuration; Timeout is
                        // 300000 ms, which is five minutes, and the method looked up is the
                        // configured name plus "_ex".
                        var t = CommonTypeResolver.GetType(proxy);
                        _proxyInstance = Activator.CreateInstance(t);
                        var pi = t.GetProperty("Url");
                        pi.SetValue( _proxyInstance, url, null);
                        pi = t.GetProperty("Timeout");
                        pi.SetValue(_proxyInstance, 300000, null);
                        _mi = t.GetMethod(method + "_ex");
                    }
                }
            }
        } // initialize

        //--------------------------------------
        private void configManagerInitialized(IConfigManagerInitializedEvent eventArgs)
        {
            _reInit = true;
        } //configManagerInitialized

        /// <summary>Zpracuje dávku lidí k odeslání.</summary>
        public void SendRegistrationData()
        {
            // Any of these returns leaves _lastCall unchanged, so the next call isn't delayed.
            if (_isSending || _isPaused) return;
            if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("DisableSynchronizations"))) return;
            if (QIPortalController.Instance.Status == PortalStatus.ProposedToUpdate || QIPortalController.Instance.Status == PortalStatus.Updating) return;

            DateTime now = DateTime.Now;
            if (_lastCall != DateTime.MinValue) {
                // For example, a last call at 12:00:00 and a call now at 12:00:07 gives 7 s, which
                // is under 10 s, so the call returns.
                if(now - _lastCall < _delay) return;
            }

            // Stamped before initialize, so a failed initialization also waits out the delay.
            _lastCall = now;
            if (_reInit) {
                _proxyInstance = null;
                _reInit = false;
            }

            initialize();
            if (_proxyInstance == null) return;
            // No sending while an ExternalLogins import runs.
            if ("ExternalLogins".Equals(PortalController.CurrentImport)) return;

            if (_items == null) {
                // Selects users whose XMLRegistrationData is not null and that pass
                // GetStatusCondition, ordered by LastUpdate with no practical count limit.
                _condition = new SqlEntityCondition("XMLRegistrationData", null, ComparsionOperator.IsNot);
                _condition = _condition.And(GetStatusCondition(true, true));

                _items = EntityHelper.GetEntities<IUser>(_condition, "LastUpdate", Int32.MaxValue);
                _itemCounter = 0;
            }

            // An empty or null result clears the cursor, so the next call queries again.
            if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(_items)) {
                _items = null;
                _itemCounter = 0;
                return;
            }

            try {
                // The counter moves before sending and exceptions are swallowed, so a failing user
                // doesn't block the rest of the batch.
                _itemCounter ++;
                sendItem(_items[_itemCounter - 1] as IQIUser);
            } catch (Exception) {}

            // With a one-item batch, the counter becomes 1, which is at least 0, so the batch is
            // dropped right after that send and the next call reloads.
            if(_itemCounter >= _items.Length-1) {
                _items = null;
                _itemCounter = 0;
            }
        } // SendRegistrationData

        //--------------------------------------
        private void sendItem(IQIUser user)
        {
            // Re-entry guard; resendInvalid also waits on this flag before it queries.
            if (_isSending) return;

            _isSending = true;
            // Gives code running outside a request an HttpContext taken from HttpCallContext.
            if(HttpContext.Current == null) HttpContext.Current = HttpCallContext.Current;
            var xml = user.XMLRegistrationData;
            try {
                string syncVersion = PortalController.Settings.PortalVersion;
                string responseXml = "";
                // SyncStartDate is kept from the first attempt, while ProcessStatus 1 and the call
                // date are saved before the remote call, so the in-progress state is stored even
                // if the call hangs.
                if (user.IsPropertyEmpty("SyncStartDate")) {
                    user["SyncStartDate"] = DateTime.Now;
                }
                user["ProcessStatus"] = 1;
                user["SyncLastCallDate"] = DateTime.Now;
                EntityHelper.SaveEntity(user, "InternalID");

                var aes = new AesQI();
                // Arguments in order: login, decrypted password, application ID, portal version,
                // request XML, and an empty response slot that the method fills through the
                // argument array.
                var pars = new object[] {
                    PortalController.Configuration.GetConfigurationValue(null, "LoginIS"), aes.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS")),
                    PortalController.Settings.ExtAppID, syncVersion, xml, responseXml
                };

                try {
                    QIWS.CallQIWS(_mi, _proxyInstance, pars);
                }
                catch(TargetInvocationException ex) {
                    // Unwraps the reflection wrapper so the SoapException handler below sees the
                    // real fault type.
                    throw ex.InnerException;
                }

                // The reply is read back from pars[5]; a null or malformed reply makes LoadXml
                // throw and ends in the general handler with status 3.
                responseXml = pars[5] as string;
                var received = new XmlDocument();
                received.LoadXml(responseXml);

                // The clone keeps the state before the reply, for the synchronized event and for
                // the IC/U comparison.
                var old = (IQIUser)user.Clone();
                var iq = user.InternalID;
                IUser qiUser = user;
                IOrganization qiUserOrganization = null;
                IOrganization qiUserPersonOrganization = null;
                IPerson qiUserPerson = null;
                PortalController.Registrations.Controller.UpdateRegistrationFromXml(received, ref qiUser, ref qiUserOrganization, ref qiUserPersonOrganization, ref qiUserPerson);
                // The controller may replace the user object; InternalID is copied over so the
                // save by InternalID still updates the same row.
                if (user != qiUser) {
                    user = qiUser as IQIUser;
                    user["InternalID"] = iq;
                }

                if (qiUserOrganization?.IsModified == true) EntityHelper.SaveEntity(qiUserOrganization);
                if (qiUserPersonOrganization?.IsModified == true) EntityHelper.SaveEntity(qiUserPersonOrganization);
                if (qiUserPerson?.IsModified == true) EntityHelper.SaveEntity(qiUserPerson);

                // XMLRegistrationData is kept, leaving the user queued, only when the old Active
                // was 2 and the reply produced neither an organization nor a person; otherwise it
                // is cleared.
                if (old.Active == 2 && qiUserOrganization == null && qiUserPerson == null) {
                }
                else {
                    user["XMLRegistrationData"] = null;
                }

                user["ErrorMessage"] = null;
                // Status 2 marks success, and the error text from earlier attempts is cleared.
                user["ProcessStatus"] = 2;
                user["SyncEndDate"] = DateTime.Now;
                EntityHelper.SaveEntity(user, "InternalID");
                PortalController.Events.Invoke<IRegistrationSynchronizedEvent>(new RegistrationSynchronizedEvent(old, user));

                // A changed IC or U moves access rights to the new pair; a failure there is only
                // logged, and the success stays saved.
                if (user.IC != old.IC || !(user.U == old.U)) {
                    try {
                        PortalController.Security.MoveAccessRightsToUser(old.IC, old.U, user.IC, user.U);
                    }
                    catch(Exception ex) {
                        PortalController.Logging.LogException(ex, GetType().Name, "MoveAccessRightsToUser");
                    }
                }
            }
            catch (SoapException ex) {
                // A SOAP fault while the portal is updating resets the user to status 0 to be sent
                // again; otherwise status 5 keeps the fault and appends its message.
                if (PortalController.IsUpdating) {
                    user["ProcessStatus"] = 0;
                    user["ErrorMessage"] = null;
                }
                else {
                    user["ProcessStatus"] = 5;
                    user["ErrorMessage"] = user["ErrorMessage"]?.ToString() + ex.Message;
                }
                try {
                    EntityHelper.UpdateEntity(user, "InternalID");
                }
                catch (Exception) {
                    PortalController.Logging.LogException(ex, GetType().Name, $"{user.IC},{user.U}");
                    throw;
                }
            }
            catch (Exception ex) {
                while (ex is EntitySaveException) ex = ex.InnerException;

                const string stackStart = "----------------------------\nThread (Application) aborted.";
                string stack = $"----------------------------\n{ex.GetType()}: {ex.Message}\n------\n{ex.StackTrace}\n";
                // Status 3 appends the exception type, message and stack to earlier errors; a
                // thread abort appends only a fixed short marker.
                user["ProcessStatus"] = 3;
                if (ex is ThreadAbortException) user["ErrorMessage"] = user["ErrorMessage"]?.ToString() + stackStart;
                else user["ErrorMessage"] = user["ErrorMessage"]?.ToString()+ stack;

                try {
                    // Updates only if the row still exists, so a user deleted in the meantime is
                    // not written back.
                    if (EntityHelper.GetEntitiesCount<IUser>(new SqlEntityCondition("InternalID", user.InternalID, ComparsionOperator.Equals)) != 0) {
                        EntityHelper.UpdateEntity(user, "InternalID");
                    }
                }
                catch(Exception ex2) {
                    PortalController.Logging.LogException(ex2, GetType().Name, $"{user.IC},{user.U}");
                    throw;
                }
            }
            finally {
                // Always clears the flag, so a failure can't block later sends.
                _isSending = false;
            }
        } // sendItem

        //--------------------------------------
        /// <summary>Po zablokování se vezmou stavy, které byly s chybou a zkusí se odeslat na FENDANIA.
        /// Ty, které budou dál v chybě se naloguji.</summary>
        private void resendInvalid()
        {
            // Pausing makes SendRegistrationData return at once until the finally block clears the
            // flag.
            _isPaused = true;
            if (_userMapper == null) {
                _userMapper = EntityHelper.GetEntityPropertyMapper<IQIUser>();
            }
            try {
                // Polls every 32 ms until an in-flight send finishes.
                while(_isSending) {
                    Thread.Sleep(32);
                }

                // Drops the regular batch so the loop reloads it after the retry.
                _items = null;
                _itemCounter = 0;
                // Selects statuses 3, 4 and 5 among users that still have registration XML.
                Condition condition = new SqlEntityCondition("ProcessStatus", 3, ComparsionOperator.GreaterThanOrEqual);
                condition = condition.And("ProcessStatus", 5, ComparsionOperator.LessOrEqual);

                condition = new SqlEntityCondition("XMLRegistrationData", null, ComparsionOperator.IsNot).And(condition);
                IUser[] items = EntityHelper.GetEntities<IUser>(condition, "LastUpdate", Int32.MaxValue);
                if (items == null || items.Length == 0) return;

                for (int i = 0; i < items.Length; i++) {
                    bool hasException = false;
                    var user = items[i] as IQIUser;
                    try {
                        sendItem(user);
                    }
                    catch (Exception e) {
                        PortalController.Logging.LogException(e);
                        hasException = true;
                    }
                    // Jsou odeslané znova z FENDANIA stale ve stavu s chybou
                    if (hasException || user.ProcessStatus > 2 && user.ProcessStatus < 6) {
                        var rData = user.RegistrationData;
                        var uUser = rData.User;
                        var sb = new StringBuilder("Opakovaná chyba při odesílání informací o uživatelském účtu.\n");
                        sb.Append("Uživatel:\n----------\n");
                        // U equal to 0 is reported as a new account, otherwise the IC/U pair is
                        // printed.
                        if (uUser.U == 0) sb.Append("Nový účet!");
                        else {
                            sb.AppendFormat("Nastavení existujícího účtu ({0},{1}).\n", getValue(uUser, "IC"), getValue(uUser, "U"));
                        }
                        sb.AppendLine();
                        addItem(sb, uUser, "Login");
                        if (rData.Person != null) {
                            sb.AppendLine();
                            sb.AppendFormat("\n\n{0}:\n----------\n", PortalController.Globalization.GetText("Text.Person", "Osoba"));
                            addItem(sb, uUser, "FirstName");
                            addItem(sb, uUser, "LastName");
                        }
                        if (rData.Organization != null) {
                            sb.AppendLine();
                            sb.AppendFormat("{0}:\n----------\n", PortalController.Globalization.GetText("Text.Organization", "Organizace"));
                            addItem(sb, uUser, "OrganizationName");
                            addItem(sb, uUser, "OrganizationCode");
                            addItem(sb, uUser, "VATNumber");
                            addItem(sb, uUser, "RegNumber");
                        }
                        sb.AppendLine();
                        addItem(sb, uUser, "Street");
                        addItem(sb, uUser, "City");
                        addItem(sb, uUser, "ZIPCode");
                        addItem(sb, uUser, "District");
                        sb.AppendLine();
                        addItem(sb, uUser, "Email");
                        addItem(sb, uUser, "Phone");
                        addItem(sb, uUser, "MobilePhone");
                        sb.AppendLine();
                        addItem(sb, uUser, "RecipientName");
                        addItem(sb, uUser, "RecipientStreet");
                        addItem(sb, uUser, "RecipientCity");
                        addItem(sb, uUser, "RecipientZIPCode");
                        addItem(sb, uUser, "RecipientCountry");
                        sb.AppendLine();
                        sb.AppendFormat("Chyba:\n----------\n");
                        sb.AppendFormat("ProcessStatus: {0}\n", uUser.ProcessStatus);
                        sb.AppendFormat("ErrorMessage: {0}\n", uUser["ErrorMessage"]);
                        // Writes one error log entry per user that still fails.
                        PortalController.Logging.LogItem(LogItemTypes.Error, "Registration", null, sb.ToString());
                    }
                }
            }
            finally {
                _isPaused = false;
            }
        } // resendInvalid

        //--------------------------------------
        private void addItem(StringBuilder sb, IEntity entity, string label, string propertyName)
        {
            string value = getValue(entity, propertyName);
            if(value != null) sb.AppendFormat("{0}: {1}\n", localize(label), value);
        } // addItem

        //--------------------------------------
        private void addItem(StringBuilder sb, IEntity entity, string propertyName)
        {
            string value = getValue(entity, propertyName);
            if(value != null) sb.AppendFormat("{0}: {1}\n", localize(propertyName), value);
        } // addItem

        //--------------------------------------
        private string getValue(IEntity entity, string propertyName)
        {
            // _userMapper is assigned at the start of resendInvalid, the only path that reaches
            // this method.
            object o = _userMapper.GetProperty(entity, propertyName);
            if (o == null) return null;
            return o.ToString();
        } // getValue

        //--------------------------------------
        private string localize(string id)
        {
            // Looks up "User." plus the id and falls back to the id itself, so "Email" reads
            // "User.Email" or shows "Email".
            return PortalController.Globalization.GetText("User." + id, id);
        } // localize

        //--------------------------------------
        private void beforeLoginSync(ISyncBeforeStartEvent evnt)
        {
            // Only the "ExternalLogins" sync triggers a resend of failed registrations.
            if(evnt != null && "ExternalLogins".Equals(evnt.SyncName)) {
                resendInvalid();
            }
        } // beforeLoginSync
    } // QIRegistrationSender
} // FENDANIA.Shop
