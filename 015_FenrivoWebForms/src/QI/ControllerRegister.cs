/*
 * Keeps the live Controller instances in a set registered with the ASP.NET hosting environment.
 * When the host calls Stop, each controller with a session ticket and configuration is written to
 * a Sessions/<session id>.sav file. AddInstance later reads and deletes that file and restores the
 * fields if the saved access time is within the session timeout. Once the set empties,
 * RemoveInvalidSessions deletes stale files. Access to the set is serialized by locking on it.
 */
using Dingo.Authentication.Nia;
using Dingo.Authentication.Nia.Serialization;
using QI;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;


namespace Fenrivo.WebForms.QI
{
    /// <summary>
    /// This class is required to persist data between shutdowns due to recycle or other reasons.
    /// 
    /// Data is saved in an XML file for each user session
    /// </summary>
    class ControllerRegister : IRegisteredObject
    {
        /// <summary>
        /// Static, and set only in Stop; nothing here resets it, so after Stop begins every later
        /// AddInstance call returns at once.
        /// </summary>
        public static bool IsShuttingDown { get; private set; }

        readonly HashSet<Controller> _controllers = new();

        /// <summary>
        /// Registering makes the host call Stop before shutdown, and Stop unregisters again.
        /// </summary>
        public ControllerRegister()
        {
            HostingEnvironment.RegisterObject(this);
        }

        /// <summary>
        /// The flag is checked again inside the lock so that no controller can be added while Stop
        /// is saving the set. Reading persisted data consumes the file, because GetControllerData
        /// deletes it even when the session then turns out to be expired.
        /// </summary>
        public void AddInstance(Controller instance, bool readPersistedData = true)
        {
            if (IsShuttingDown)
                return;

            lock (_controllers)
            {
                if (IsShuttingDown)
                    return;

                _controllers.Add(instance);
                if (readPersistedData && !string.IsNullOrEmpty(instance.AspNetSessionId))
                {
                    var data = GetControllerData(instance.AspNetSessionId, decryptor: Controller.GetDecryptor(instance.Config, forceNew: false));
                    var httpContext = HttpContextAccessor.HttpContext!;
                    if (data != null)
                    {
                        Controller.WriteToLog($@"Session loaded from {instance.AspNetSessionId}.sav, user: ""{data.SessionUserName}""", false);

                        // Example: with a 20-minute timeout, data last accessed 25 minutes ago
                        // gives 25 > 20, so nothing is restored. The controller stays registered
                        // and the file is already gone.
                        if ((DateTime.UtcNow - data.LastAccess).TotalMinutes > httpContext.Session.Timeout)
                        {
                            //invalid session
                            return;
                        }
                        instance.SessionTicket = data.SessionTicket;
                        instance.SessionUserName = data.SessionUserName;
                        instance.SessionPassword = data.SessionPassword;
                        instance.SessionConfiguration = data.SessionConfiguration;
                        // LastAccess restarts from now instead of keeping the saved value, so the
                        // restored session gets a full timeout again.
                        instance.LastAccess = DateTime.UtcNow;
                        if (!string.IsNullOrEmpty(data.NiaSaml2Token) || !string.IsNullOrEmpty(data.ActAsToken))
                        {
                            SetNiaData(instance, data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the SAML token, session index and personal id were saved. The rebuilt result
        /// therefore has no id or access token, and its issue and expiry times are both now.
        /// </summary>
        void SetNiaData(Controller instance, ControllerPersistenceData data)
        {
            if (!string.IsNullOrEmpty(data.NiaSaml2Token))
            {
                var niaResult = new NiaAuthResult(
                    idToken: null,
                    accessToken: null,
                    sessionIndex: data.NiaSessionIndex,
                    personalId: data.NiaPersonalId,
                    expiresAt: DateTime.UtcNow,
                    issuedAt: DateTime.UtcNow,
                    attributes: null,
                    securityToken: data.NiaSaml2Token
                   );
                instance.NiaAuthentication = niaResult;
            }
            if (!string.IsNullOrEmpty(data.ActAsToken))
            {
                instance.NiaActAsToken = data.ActAsToken.ToSecurityToken();
            }
        }

        /// <summary>
        /// When the last controller leaves, stale session files are swept while the lock is still
        /// held.
        /// </summary>
        public void RemoveInstance(Controller instance)
        {
            lock (_controllers)
            {
                _controllers.Remove(instance);

                if (_controllers.Count == 0)
                    RemoveInvalidSessions();
            }
        }

        /// <summary>
        /// Uses the current session's timeout and falls back to the sessionState section of
        /// web.config when there is no session. Each file gets its own try, so an unreadable file
        /// is logged and skipped. A failure outside the loop ends the sweep without logging.
        /// </summary>
        internal void RemoveInvalidSessions()
        {
            try
            {
                int timeoutMinutes = HttpContextAccessor.HttpContext.Session?.Timeout ?? -1;
                if (timeoutMinutes == -1)
                {
                    timeoutMinutes = (int)((SessionStateSection)WebConfigurationManager.GetSection("system.web/sessionState")).Timeout.TotalMinutes;
                }

                var dirInfo = new DirectoryInfo(HostingEnvironment.MapPath(Controller.RootDir + "Sessions/")!);

                if (dirInfo.Exists)
                {
                    foreach (var sav in dirInfo.EnumerateFiles("*.sav"))
                    {
                        try
                        {
                            // Tries GetDecryptor with no configuration first, and uses one built
                            // from Controller.LoadConfig only when that returns null.
                            var decryptor = Controller.GetDecryptor(null, false) ?? Controller.GetDecryptor(Controller.LoadConfig(), false);

                            var data = ControllerPersistenceData.LoadFromFile(sav.FullName, decryptor);

                            if ((DateTime.UtcNow - data.LastAccess).TotalMinutes > timeoutMinutes)
                            {
                                sav.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            Controller.WriteToLog(ex);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public ControllerPersistenceData? GetControllerData(Controller instance)
        {
            return GetControllerData(instance.AspNetSessionId, Controller.GetDecryptor(null, false));
        }

        /// <summary>
        /// The file is deleted right after a successful load, so a saved session can be restored at
        /// most once. If loading throws, the file is not deleted and the exception reaches the
        /// caller.
        /// </summary>
        public ControllerPersistenceData? GetControllerData(string aspNetSessionId, ICryptoTransform? decryptor)
        {
            string fileName = HostingEnvironment.MapPath(Controller.RootDir + "Sessions/")! + aspNetSessionId + ".sav";

            if (!File.Exists(fileName))
                return null;

            var result = ControllerPersistenceData.LoadFromFile(fileName, decryptor ?? Controller.GetDecryptor(null, false));
            File.Delete(fileName);
            return result;
        }

        /// <summary>
        /// IsShuttingDown is set inside the lock so the set cannot change while it is saved. The
        /// finally block unregisters this object even when saving throws or there is nothing to
        /// save.
        /// </summary>
        void IRegisteredObject.Stop(bool immediate)
        {
            try
            {
                lock (_controllers)
                {
                    IsShuttingDown = true;

                    if (_controllers.Count == 0)
                        return;

                    string sessionsDir = HostingEnvironment.MapPath(Controller.RootDir + "Sessions/")!;
                    if (!Directory.Exists(sessionsDir))
                    {
                        Directory.CreateDirectory(sessionsDir);
                    }

                    foreach (var instance in _controllers)
                    {
                        if (!string.IsNullOrEmpty(instance.SessionTicket) && instance.SessionConfiguration != null)
                        {
                            var data = new ControllerPersistenceData()
                            {
                                LastAccess = instance.LastAccess,
                                SessionTicket = instance.SessionTicket,
                                SessionUserName = instance.SessionUserName,
                                SessionPassword = instance.SessionPassword,
                                SessionConfiguration = instance.SessionConfiguration
                            };
                            if (instance.NiaAuthentication != null || instance.NiaActAsToken != null)
                            {
                                WriteNiaData(instance, data);
                            }

                            // Matches the name GetControllerData looks up, so the next controller
                            // with this ASP.NET session id finds the file.
                            string fileName = sessionsDir + instance.AspNetSessionId + ".sav";

                            var encryptor = Controller.GetEncryptor(null, false) ?? Controller.GetEncryptor(Controller.LoadConfig(), false);

                            data.SaveToFile(fileName, encryptor);
                            Controller.WriteToLog($@"Session for user ""{instance.SessionUserName}"" saved to file {instance.AspNetSessionId}.sav", false);
                        }
                    }
                }
            }
            finally
            {
                HostingEnvironment.UnregisterObject(this);
            }
        }

        /// <summary>
        /// Uses the raw Saml2Token when present and otherwise the SecurityToken serialized to XML.
        /// SetNiaData later passes that string back as the securityToken argument.
        /// </summary>
        private void WriteNiaData(Controller controller, ControllerPersistenceData data)
        {
            if (controller.NiaAuthentication is NiaAuthResult niaResult)
            {
                var token = niaResult.Saml2Token;
                if (string.IsNullOrEmpty(token))
                {
                    token = niaResult.SecurityToken.ToXmlString();
                }

                data.NiaSaml2Token = token;

                data.NiaSessionIndex = niaResult.SessionIndex;
                data.NiaPersonalId = niaResult.PersonalId;
            }

            if (controller.NiaActAsToken is SecurityToken actAsToken)
            {
                data.ActAsToken = actAsToken.ToXmlString();
            }
        }
    }
}
