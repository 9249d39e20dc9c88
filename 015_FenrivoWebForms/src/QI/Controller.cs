/*
 * Keeps one controller per ASP.NET session that wraps a QISession. The controller is created
 * lazily in Session["Controller"], loads configuration from a file, logs in to the application
 * server, and forwards form requests (fetch, select functions, execute, set and process data) to
 * the session. When the server reports a session error, it logs in again and retries. Each async
 * wrapper captures HttpContext.Current before awaiting and puts it back afterwards, so code after
 * the await still sees the request context. It also keeps per-user favourite items, tracks recent
 * SSIDs within a ten-second window, writes exception and debug logs under RootDir, and encrypts
 * IDs with a symmetric key stored in the configuration.
 */
using Fenrivo.WebForms.Common.DTO;
using CorePCL;
using Newtonsoft.Json;
using QI;
using QI.AppServerService;
using QI.Common;
using QI.Common.Model;
using QI.DataModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using static Dingo.Authentication.Nia.Nia;

namespace Fenrivo.WebForms.QI
{
    public class Controller : IDisposable
    {
        /// <summary>
        /// Serialises creation of session controllers in GetCurrentController and also the crypto
        /// setup in CreateCryptoAlg, so both share this one lock.
        /// </summary>
        static readonly object _sync = new object();
        #region static
        /// <summary>
        /// Each controller created by GetCurrentController is added here, and Dispose removes it
        /// again.
        /// </summary>
        internal static ControllerRegister Register { get; } = new ControllerRegister();
        public static bool RunningInPortal { get; set; }
        public static string ExtAppId { get; set; }
        public static string ConfigFile { get; set; }
        public static string UrlWsIs { get; set; }
        /// <summary>
        /// Outside the portal, log files resolve against the application root "~/". Inside the
        /// portal they go to the directory part of ConfigFile plus a slash, or to the module folder
        /// when no ConfigFile is set.
        /// </summary>
        public static string RootDir
        {
            get
            {
                string root = "~/";
                if (Controller.RunningInPortal)
                {
                    root = !String.IsNullOrEmpty(Controller.ConfigFile)
                        ? (Path.GetDirectoryName(Controller.ConfigFile) ?? "") + "/"
                        : "~/Modules/QIWebForms/";
                }

                return root;
            }
        }
        public static Controller Current
        {
            get { return GetCurrentController(); }
        }
        /// <summary>
        /// Double-checked creation: the first read of the session slot is unlocked, then the slot
        /// is read again under _sync, so two concurrent requests of one session can't each create a
        /// controller. With createNewIfNotExists false, or when there is no session, it only
        /// returns what is stored, which may be null.
        /// </summary>
        public static Controller GetCurrentController(HttpContext ctx = null, bool createNewIfNotExists = true)
        {
            ctx = ctx ?? HttpContextAccessor.HttpContext;
            var controller = ctx?.Session["Controller"] as Controller;

            if (controller == null && ctx?.Session != null && createNewIfNotExists)
            {
                lock (_sync)
                {
                    controller = ctx.Session["Controller"] as Controller;
                    if (controller == null)
                    {
                        controller = new Controller();
                        controller.AspNetSessionId = ctx.Session.SessionID;
                        // Makes the fully constructed controller visible before it is stored where
                        // the unlocked read above can find it.
                        Thread.MemoryBarrier();
                        ctx.Session["Controller"] = controller;
                        Register.AddInstance(controller, true);
                    }
                }
            }
            return controller;
        }
        static readonly object _syncLogException = new object();
        static readonly object _syncLogDebug = new object();
        /// <summary>
        /// Runs once per AppDomain before first use. It limits outgoing HTTPS to TLS 1.2 and 1.3
        /// and registers the storage, system-info and debug-logger services that the QI library
        /// resolves through ServiceLocator and Log.
        /// </summary>
        static Controller()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            ServiceLocator.Instance.Register<IIsolatedStorage>(new FileSystemStorage());
            ServiceLocator.Instance.Register<ISystemInfoService>(new SystemInfo());
            CorePCL.Log.Instance.Init(new SystemDiagnosticsDebugLogger());
        }
        #endregion
        QISession _session;
        Config _config;
        FavouriteItems _favouriteItems;
        #region ssid support
        /// <summary>
        /// Ten seconds in ticks. An SSID older than this is pruned when a new one is set, and
        /// CheckSessionID rejects it unless it is the newest.
        /// </summary>
        long _ssidValidityTicks = new TimeSpan(0, 0, 10).Ticks;
        object _ssidLock = new object();
        /// <summary>
        /// Pairs of SSID and the UtcNow ticks when it was set, oldest first; the last entry is the
        /// current SSID.
        /// </summary>
        List<(string, long)> _ssids = new List<(string, long)>();
        #endregion
        /// <summary>
        /// Blocks on InitConfiguration with Wait, then loads the config. It also reads the request
        /// URL for the log, so it expects to run inside a request with an HttpContext.
        /// </summary>
        private Controller()
        {
            _session = new QISession();
            _session.ContinueWithCapturedContext = true;
            _session.InitConfiguration().Wait();
            Config = LoadConfig();
            // The form-cache switch and the server URL come from the loaded config, so Config must
            // be assigned before these two lines.
            _session.FormCache.IsEnabled = Config.UseFormCache;
            _session.SetUrl(Config.Server);

            WriteToLog("Controller initialized. Url: " + HttpContextAccessor.HttpContext.Request.Url.ToString(), false);
        }

        /// <summary>
        /// Reads WebForms.config, or ConfigFile when set, mapped to a physical path. If the file is
        /// missing outside the portal, a default config pointing at a demo server is built and
        /// written to that path. Inside the portal a config is built in memory from UrlWsIs and
        /// nothing is saved. ReflectChanges is set only on configs created here, not on ones loaded
        /// from file.
        /// </summary>
        public static Config LoadConfig()
        {
            Config config;
            string configFile = HostingEnvironment.MapPath(string.IsNullOrEmpty(ConfigFile) ? "~/WebForms.config" : ConfigFile);
            if (File.Exists(configFile))
            {
                config = Config.LoadFromFile(configFile, true);

                //if we are running in protal, then WsUrl could be specified just in webconfig
                if (String.IsNullOrEmpty(config.Server) && RunningInPortal)
                    config.Server = UrlWsIs;
            }
            else
            {
                //if we are running in protal, then WsUrl could be specified just in webconfig
                if (RunningInPortal)
                {
                    config = new Config() { Server = UrlWsIs };
                }
                else
                {
                    config = new Config() { Server = "https://qi.appserver.example/demo/cgi-bin/icdisp.exe?act=soap" };
                    config.Save(configFile);
                }

                config.ReflectChanges = true;
            }

            return config;
        }

        /// <summary>
        /// Assigning a config also pushes the communication log path and any text redefinitions
        /// into the session. A log path without ':' is treated as virtual and mapped. For example,
        /// "~/logs/qi.log" is mapped, while "C:\logs\qi.log" is used as is. A null config is stored
        /// without touching the session.
        /// </summary>
        public Config Config
        {
            get => _config;
            set
            {
                _config = value;
                if (value != null)
                {
                    var qiCommunicationLog = value.QICommunicationLog;
                    if (!string.IsNullOrEmpty(qiCommunicationLog) && qiCommunicationLog.IndexOf(':') == -1)
                        qiCommunicationLog = HostingEnvironment.MapPath(qiCommunicationLog);
                    _session.CommunicationLogFileName = qiCommunicationLog;

                    if (value.TextRedefinitions != null && value.TextRedefinitions.Count > 0)
                        LocalizationManager.UpdateLocalizations(value.TextRedefinitions);
                }
            }
        }
        #region session attributes
        public string AspNetSessionId { get; private set; }
        #endregion
        #region controller attributes
        public DateTime LastAccess { get; set; }
        public string PortalLogin { get; set; }
        /// <summary>
        /// PortalLogin is the user name written into exception log entries by WriteToLog.
        /// </summary>
        public string PortalPwd { get; set; }

        public Common.DTO.Screen ClientScreen { get; set; }
        #endregion
        #region session attributes
        /// <summary>
        /// These user properties pass straight through to the session configuration. LoginInternal
        /// reads SessionUserName and SessionPassword back to log in again.
        /// </summary>
        public string SessionUserName
        {
            get { return _session.Configuration.SessionUserName; }
            internal set { _session.Configuration.SessionUserName = value; }
        }

        public string SessionPassword
        {
            get { return _session.Configuration.SessionPassword; }
            internal set { _session.Configuration.SessionPassword = value; }
        }

        public string SessionTicket
        {
            get { return _session.Configuration.SessionTicket; }
            internal set { _session.Configuration.SessionTicket = value; }
        }

        internal global::QI.Configuration SessionConfiguration
        {
            get { return _session.Configuration.SessionConfiguration; }
            set { _session.Configuration.SessionConfiguration = value; }
        }

        public string SessionQIUrl
        {
            get { return _session.QIUrl; }
        }

        public AttachmentManager AttachmentManager
        {
            get { return _session.AttachmentManager; }
        }
        #endregion
        public object NiaAuthentication { get; set; }
        public object NiaActAsToken { get; set; }

        public LocalizationManager LocalizationManager
        {
            get { return _session.LocalizationManager; }
        }

        /// <summary>
        /// Set to UserPassword by a successful Login and to Nia by LoginNia once its inner Login
        /// succeeds. A failed login leaves the previous value.
        /// </summary>
        public LoginType LoginType { get; private set; }

        /// <summary>
        /// Reloads configuration first when running in the portal and no server URL is known yet.
        /// Any open session is logged out before the new login, and on success the new user's
        /// favourites are loaded. Returns the success flag and the session's exception, which is
        /// also logged. A failed status does not throw.
        /// </summary>
        public async Task<(bool, Exception)> Login(string username, string password)
        {
            if (RunningInPortal && String.IsNullOrEmpty(Config.Server))
            {
                // this situation could happen, when user opens form/printform via external url
                // (no sooner setup of webForms config solution/brand parameter/configuration is done)
                Config = LoadConfig();
                _session.SetUrl(Config.Server);
            }

            // The static ExtAppId, set by the host, takes precedence over the value in the config.
            string extAppId = ExtAppId ?? Config.ExtAppId;
            WriteToLog("Calling Login for user: " + username + ", ExtAppId: " + extAppId);

            var ctx = HttpContextAccessor.HttpContext;
            try
            {
                if (_session.IsLogged)
                {
                    await Logout();
                }
                var result = await _session.LoginAsync(username, password, extAppId, false).ConfigureAwait(true);
                // Restores the request context straight after the await, because favourites
                // loading and logging below may rely on it.
                SetCurrentContext(ctx);
                bool success = result.Status == QISession.ResultStatusEnum.OK;
                if (success)
                {
                    LoginType = LoginType.UserPassword;
                    _favouriteItems = FavouriteItems.LoadFromFile(SessionUserName);
                }
                if (result.Exception != null)
                    WriteToLog(result.Exception);
                return (success, result.Exception);
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Logs in again with the stored credentials, logging out first with clearUserCredentials
        /// false. It throws AuthenticationException with an empty message in two cases: when no
        /// user name is stored (inner exception null), or when Login fails (inner exception from
        /// Login).
        /// </summary>
        public async Task LoginInternal()
        {
            if (_session.IsLogged)
            {
                await Logout(false).ConfigureAwait(true);
            }

            (bool status, Exception ex) result = default;
            if (!string.IsNullOrEmpty(SessionUserName))
            {
                result = await Login(SessionUserName, SessionPassword).ConfigureAwait(true);
                if (result.status)
                {
                    return;
                }
            }
            throw new System.Security.Authentication.AuthenticationException(string.Empty, result.ex);
        }

        /// <summary>
        /// Two-step NIA login. The server first exchanges web-service credentials and the token XML
        /// for an account login and password. A normal Login then runs with those, which also
        /// replaces any open session. If the first step fails, its exception is returned without
        /// being logged.
        /// </summary>
        public async Task<(bool, Exception)> LoginNia(string wsLogin, string wsPwd, string loginId, string tokenXml)
        {
            string extAppId = ExtAppId ?? Config.ExtAppId;

            var ctx = System.Web.HttpContext.Current;
            try
            {
                var result = await _session.LoginNiaAsync(wsLogin, wsPwd, extAppId, loginId, tokenXml);
                if (result.IsOK())
                {
                    // The password is masked in the NIA log; only the login name is written.
                    Dingo.Authentication.Nia.Nia.Log("_session.LoginNiaAsync OK, calling Login with UserName: " + result.Login + ", pwd: ***.");
                    var r = await Login(result.Login, result.Password);
                    if (r.Item1)
                    {
                        LoginType = LoginType.Nia;
                        Dingo.Authentication.Nia.Nia.Log($"Login OK.");
                    }
                    else
                    {
                        Dingo.Authentication.Nia.Nia.Log($"Login failed : " + r.Item2?.Message);
                    }
                    return r;
                }
                else
                {
                    return (false, result.Exception);
                }
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        #region messages
        /// <summary>
        /// Succeeds only when the status is OK and NewAccount is 1, and then returns the server
        /// message as Data. Otherwise it throws the session's exception, or a plain Exception
        /// carrying the server message when there is none. That includes an OK status with
        /// NewAccount other than 1.
        /// </summary>
        public async Task<Common.DTO.DataDTO> LoginRegistrationRequest(string wsLogin, string wsPwd, string sex, string firstName, string surname, string login, string password, string mobile, string email, string partnerName, string contractNumber)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                var result = await _session.LoginRegistrationRequest(wsLogin, wsPwd, sex, firstName, surname, login, password, mobile, email, partnerName, contractNumber).ConfigureAwait(true);
                var ret = new Common.DTO.DataDTO();
                if (result.Status == QISession.ResultStatusEnum.OK && result.NewAccount == 1)
                    ret.Data = result.Message;
                else if (result.Exception != null)
                    throw result.Exception;
                else
                    throw new Exception(result.Message);
                return ret;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }
        #endregion

        /// <summary>
        /// By default the stored credentials are cleared too. LoginInternal passes false so it can
        /// reuse them.
        /// </summary>
        public async Task Logout(bool clearUserCredentials = true)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                await _session.LogoutAsync(clearUserCredentials).ConfigureAwait(true);
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        #region form opertations
        public bool IsLogged()
        {
            return _session.IsLogged;
        }

        /// <summary>
        /// Ensures a login, then loads the form whose ID is the main menu ID from the session
        /// configuration, through GetForm and its cache handling.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> GetMainMenu()
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                if (!IsLogged())
                {
                    await LoginInternal().ConfigureAwait(true);
                }
                return await GetForm(_session.Configuration.SessionConfiguration.MainMenuID);
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Requests the data first and the definition only on a cache miss. The data alone is
        /// fetched and stored in the form cache, then the cached definition matching the data's
        /// TimeStamp is looked up. Only when the cache has none is the definition requested from
        /// the server and cached under that timestamp. The data is then merged into the definition.
        /// A session error leads to LoginInternal and a fresh call. Other errors rethrow the
        /// session exception, or return null when there is none.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> GetForm(string pfpfid, string masterId = null, string filter = null)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                if (!IsLogged())
                {
                    await LoginInternal().ConfigureAwait(true);
                    // LoginInternal awaits internally, so the request context is put back before
                    // the session call.
                    SetCurrentContext(ctx);
                }
                Form result = null;
                var formDataResult = await _session.GetFormAsync(pfpfid: pfpfid, masterId: masterId, definition: false, data: true, filter: filter).ConfigureAwait(true);
                SetCurrentContext(ctx);
                if (formDataResult.IsOK())
                {
                    await _session.FormCache.UpdateFormData(pfpfid, masterId, formDataResult.Form).ConfigureAwait(true);
                    SetCurrentContext(ctx);

                    result = await _session.FormCache.GetForm(pfpfid, formDataResult.Form.TimeStamp).ConfigureAwait(true);
                    SetCurrentContext(ctx);
                    if (result == null)
                    {
                        var formResult = await _session.GetFormAsync(pfpfid: pfpfid, masterId: masterId, definition: true, data: false, filter: filter).ConfigureAwait(true);
                        SetCurrentContext(ctx);
                        if (formResult.IsOK())
                        {
                            await _session.FormCache.UpdateForm(pfpfid, formDataResult.Form.TimeStamp, formResult.Form).ConfigureAwait(true);
                            SetCurrentContext(ctx);

                            result = formResult.Form;
                        }
                        else
                        {
                            // A failed definition request leaves result null, so the merge below
                            // is skipped and null is returned unless CheckException throws.
                            CheckException(formResult);
                        }
                    }

                    if (result != null)
                        result.DataModule.MergeDataModules(formDataResult.Form.DataModule, false);
                }
                else if (formDataResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);

                    // The retry runs the whole sequence again, including the data request and the
                    // cache lookup.
                    result = await GetForm(pfpfid, masterId, filter);
                    SetCurrentContext(ctx);
                }
                else CheckException(formDataResult);

                return result;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Each wrapper asks for exactly one part: the definition without data, or the data without
        /// the definition. Both bypass the form cache.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> GetFormDefinition(string pfpfid, string masterid = null, string filter = null) => await GetFormPart(pfpfid, masterid, true, filter);

        public async System.Threading.Tasks.Task<Form> GetFormData(string pfpfid, string masterid = null, string filter = null) => await GetFormPart(pfpfid, masterid, false, filter);

        /// <summary>
        /// Uses the same login, session-error retry and error handling as GetForm, but requests a
        /// single part and never reads or writes the form cache.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> GetFormPart(string pfpfid, string masterid = null, bool definition = true, string filter = null)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                Form result = null;
                if (!IsLogged())
                {
                    await LoginInternal();
                }
                var formResult = await _session.GetFormAsync(pfpfid: pfpfid, masterId: masterid, definition: definition, data: !definition, filter: filter).ConfigureAwait(true);
                SetCurrentContext(ctx);

                if (formResult.IsOK())
                {
                    result = formResult.Form;
                }
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);

                    result = await GetFormPart(pfpfid, masterid, definition, filter).ConfigureAwait(true);
                    SetCurrentContext(ctx);
                }
                else CheckException(formResult);

                return result;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Unlike GetForm it does not check IsLogged first. It relies on the session-error branch
        /// to log in and call itself again with the same arguments.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> GetSelectFunctionAsync(string DSPFID, string fieldName, Form form, Record originalRecord, string dataFilter)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                Form result = null;
                var formResult = await _session.GetSelectFunctionAsync(DSPFID, fieldName, form, originalRecord, dataFilter);
                SetCurrentContext(ctx);
                if (formResult.IsOK())
                    result = formResult.Form;
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);
                    result = await GetSelectFunctionAsync(DSPFID, fieldName, form, originalRecord, dataFilter);
                    SetCurrentContext(ctx);
                }
                else CheckException(formResult);

                return result;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Returns the resulting form, retries once per session error after logging in again, and
        /// returns null when the failure carries no exception.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> ExecuteSelectFunctionAsync(string DSPFID, string fieldName, Form formData, Form selectionForm, string currentDSPFID, Record currentSelectionRecord, Record originalRecord)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                var formResult = await _session.ExecuteSelectFunctionAsync(DSPFID, fieldName, formData, selectionForm, currentDSPFID, currentSelectionRecord, originalRecord);
                SetCurrentContext(ctx);
                if (formResult.IsOK())
                    return formResult.Form;
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);
                    var result = await ExecuteSelectFunctionAsync(DSPFID, fieldName, formData, selectionForm, currentDSPFID, currentSelectionRecord, originalRecord);
                    SetCurrentContext(ctx);
                    return result;
                }
                else CheckException(formResult);

                return null;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Same pattern as ExecuteSelectFunctionAsync: return the form on success, log in and
        /// repeat on a session error, otherwise rethrow or return null.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> ExecuteFunctionAsync(string PFPFID, Form formData, string DSPFID, Record record)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                var formResult = await _session.ExecuteFunctionAsync(PFPFID, formData, DSPFID, record);
                SetCurrentContext(ctx);
                if (formResult.IsOK())
                    return formResult.Form;
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);
                    return await ExecuteFunctionAsync(PFPFID, formData, DSPFID, record);
                }
                else CheckException(formResult);

                return null;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Sends edited form data. On a session error it logs in and resends the same Form object;
        /// other failures rethrow or give null.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> SetData(Form formData)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                var formResult = await _session.SetDataAsync(formData);
                SetCurrentContext(ctx);
                if (formResult.IsOK())
                {
                    return formResult.Form;
                }
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);
                    return await SetData(formData);
                }
                else CheckException(formResult);

                return null;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }

        /// <summary>
        /// Mirrors SetData but calls ProcessDataAsync, with the same retry and
        /// null-on-silent-failure behaviour.
        /// </summary>
        public async System.Threading.Tasks.Task<Form> ProcessData(Form formData)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                var formResult = await _session.ProcessDataAsync(formData);
                SetCurrentContext(ctx);
                if (formResult.IsOK())
                {
                    return formResult.Form;
                }
                else if (formResult.Status == QISession.ResultStatusEnum.Error_SessionError)
                {
                    await LoginInternal();
                    SetCurrentContext(ctx);
                    return await ProcessData(formData);
                }
                else CheckException(formResult);

                return null;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }
        #endregion

        /// <summary>
        /// Loads the favourites of SessionUserName on first use; Login also refreshes them on
        /// success. The returned list is the stored one, not a copy, so callers that change it
        /// change this state without saving it.
        /// </summary>
        public Task<List<FavouriteItem>> GetFavouriteItems()
        {
            _favouriteItems ??= FavouriteItems.LoadFromFile(SessionUserName);
            return Task.FromResult(_favouriteItems.Items);
        }

        public void SetFavouriteItems(List<FavouriteItem> items)
        {
            _favouriteItems ??= FavouriteItems.LoadFromFile(SessionUserName);
            // Copies the incoming list so later changes by the caller don't alter the stored
            // favourites, then writes them out.
            _favouriteItems.Items = new List<FavouriteItem>(items);
            _favouriteItems.Save();
        }

        public Task<List<FavouriteItem>> AddFavouriteItem(string formID, string formCaption, string masterID, string masterCaption)
        {
            return AddFavouriteItem(new FavouriteItem() { FormID = formID, FormCaption = formCaption, MasterID = masterID, MasterCaption = masterCaption });
        }

        /// <summary>
        /// An item is a duplicate when both FormID and MasterID match; captions are not compared.
        /// Duplicates are ignored, and the file is saved only when something was added.
        /// </summary>
        public Task<List<FavouriteItem>> AddFavouriteItem(FavouriteItem item)
        {
            FavouriteItems favourite = _favouriteItems ??= FavouriteItems.LoadFromFile(SessionUserName);
            if (!favourite.Items.Exists(i => i.FormID == item.FormID && i.MasterID == item.MasterID))
            {
                favourite.Items.Add(item);
                favourite.Save();
            }
            return Task.FromResult(favourite.Items);
        }

        public Task<List<FavouriteItem>> RemoveFavouriteItem(string formID, string masterID)
        {
            return RemoveFavouriteItem(new FavouriteItem() { FormID = formID, MasterID = masterID });
        }

        /// <summary>
        /// Removes every entry whose FormID and MasterID both match, and saves even when nothing
        /// matched.
        /// </summary>
        public Task<List<FavouriteItem>> RemoveFavouriteItem(FavouriteItem item)
        {
            FavouriteItems favourite = _favouriteItems ??= FavouriteItems.LoadFromFile(SessionUserName);
            favourite.Items.RemoveAll(i => i.FormID == item.FormID && i.MasterID == item.MasterID);
            favourite.Save();
            return Task.FromResult(favourite.Items);
        }

        /// <summary>
        /// Rethrows the session's exception through ExceptionDispatchInfo so its original stack
        /// trace is kept. With no exception it does nothing, and callers then return null.
        /// </summary>
        private void CheckException(QISession.FormResult formResult)
        {
            if (formResult.Exception != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(formResult.Exception).Throw();
            }
        }

        /// <summary>
        /// The getter returns the newest SSID, or null if none was ever set.
        /// </summary>
        public string CurrentSSID
        {
            get
            {
                lock (_ssidLock)
                {
                    if (_ssids.Count == 0)
                        return null;
                    return _ssids[_ssids.Count - 1].Item1;
                }
            }
            // Each assignment keeps only entries still inside the validity window, appends the new
            // one with the current time, and swaps in the new list. For example, with entries set
            // 15 s and 3 s ago, setting X keeps the 3 s entry and adds X.
            set
            {
                lock (_ssidLock)
                {
                    var un = DateTime.UtcNow.Ticks;
                    var old = un - _ssidValidityTicks;
                    var n = _ssids.Where(a => a.Item2 >= old).ToList();
                    n.Add((value, un));
                    _ssids = n;
                }
            }
        }

        /// <summary>
        /// The newest SSID is accepted regardless of age. Older ones are accepted within ten
        /// seconds of being set and are removed once found expired. An empty list or an unknown ID
        /// gives false.
        /// </summary>
        public bool CheckSessionID(string sessionID)
        {
            lock (_ssidLock)
            {
                if (_ssids.Count == 0)
                    return false;

                // CurrentSSID takes _ssidLock again, which is allowed because a C# lock can be
                // re-entered by the thread that holds it.
                if (sessionID == CurrentSSID)
                    return true;

                var i = _ssids.FirstOrDefault(a => a.Item1 == sessionID);
                // FirstOrDefault on a value tuple yields (null, 0) when nothing matches, which is
                // treated as not found.
                if (i.Item1 == null && i.Item2 == 0)
                    return false;

                var un = DateTime.UtcNow.Ticks;
                if (i.Item2 < un - _ssidValidityTicks)
                {
                    _ssids.Remove(i);
                    return false;
                }
            }
            return true;
        }
        #region Write Log
        /// <summary>
        /// Walks the InnerException chain and writes, for each level, the type, the request URL and
        /// the PortalLogin of the current controller, looked up without creating one. SOAP faults
        /// contribute their main, detail and fault strings instead of Message. If reading the URL
        /// fails, for example outside a request, the URL stays empty.
        /// </summary>
        public static void WriteToLog(Exception ex)
        {
            var sbLog = new StringBuilder();
            string url = "";
            try
            {
                url = HttpContextAccessor.HttpContext.Request.Url.ToString();
            }
            catch (Exception)
            {
                // ignored
            }

            while (ex != null)
            {
                sbLog.AppendLine("Exception " + ex.GetType().Name + ". Url: " + url + Environment.NewLine + ". User: " + Controller.GetCurrentController(null, false)?.PortalLogin);
                if (ex is SoapException soapEx)
                {
                    sbLog.AppendLine("MainMSG: " + soapEx.MainMsg);
                    sbLog.AppendLine("DetailMSG: " + soapEx.DetailMsg);
                    sbLog.AppendLine("FaultString: " + soapEx.FaultString);
                }
                else
                {
                    sbLog.AppendLine(ex.Message);
                }
                sbLog.AppendLine(ex.StackTrace);
                ex = ex.InnerException;
                if (ex != null)
                    sbLog.AppendLine("inner exception -------------------------------------------");
            }

            WriteToLog(sbLog.ToString(), true);
        }

        /// <summary>
        /// Exceptions go to Exception.log under RootDir. Debug messages go to Debug.log only when
        /// that file already exists, so creating the file switches debug logging on. Separate locks
        /// serialise appends to each file within the process, and any failure while logging is
        /// swallowed.
        /// </summary>
        public static void WriteToLog(string contents, bool isException = false)
        {
            object sync = _syncLogDebug;
            try
            {
                string path;
                if (isException)
                {
                    path = HostingEnvironment.MapPath(Controller.RootDir + "Exception.log");
                    sync = _syncLogException;
                }
                else
                {
                    // log DEBUG messages only if log-file "exists" -> could be created on demand in support staff
                    path = HostingEnvironment.MapPath(Controller.RootDir + "Debug.log");
                    if (!File.Exists(path)) return;
                }
                lock (sync)
                {
                    // Each entry is a separator line with the local time followed by the contents.
                    File.AppendAllLines(path, new[] {
                        "------------ " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") ,
                    contents});
                }
            }
            catch (Exception)
            {
                //nothing to do
            }
        }
        #endregion
        /// <summary>
        /// Runs the callback and then restores HttpContext.Current to the value seen on entry, even
        /// if the callback throws. The async overloads do the same across the await, where the
        /// continuation may run with a different HttpContext.Current.
        /// </summary>
        public static T ExecWithContext<T>(Func<T> act)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                return act();
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }
        public static async Task ExecWithContextAsync(Func<Task> act)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                await act();
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }
        public static async Task<T> ExecWithContextAsync<T>(Func<Task<T>> act)
        {
            var ctx = System.Web.HttpContext.Current;
            try
            {
                T ret = await act();
                return ret;
            }
            finally
            {
                SetCurrentContext(ctx);
            }
        }
        #region Crypto
        /// <summary>
        /// Builds a Rijndael provider from the Base64 key and IV in the config. When no key is
        /// stored, a random key and IV are generated, written into the config and saved, so later
        /// runs use the same key. It also replaces the cached static encryptor and decryptor under
        /// _sync.
        /// </summary>
        static SymmetricAlgorithm CreateCryptoAlg(Config config)
        {
            SymmetricAlgorithm provider;
            lock (_sync)
            {
                provider = new RijndaelManaged();
                if (string.IsNullOrEmpty(config.EncryptionKey))
                {
                    provider.GenerateKey();
                    provider.GenerateIV();
                    config.EncryptionKey = Convert.ToBase64String(provider.Key);
                    config.EncryptionIV = Convert.ToBase64String(provider.IV);
                    config.Save();
                }
                else
                {
                    provider.Key = Convert.FromBase64String(config.EncryptionKey);
                    provider.IV = Convert.FromBase64String(config.EncryptionIV);
                }
                _encryptor = provider.CreateEncryptor();
                _decryptor = provider.CreateDecryptor();
            }
            return provider;
        }
        /// <summary>
        /// Shared by all controllers in the AppDomain; they hold the transforms from the most
        /// recent CreateCryptoAlg call.
        /// </summary>
        static ICryptoTransform _encryptor;
        static ICryptoTransform _decryptor;

        /// <summary>
        /// Returns the cached encryptor, or builds one when none is cached and a config is given.
        /// forceNew hands back a transform separate from the cached one, though CreateCryptoAlg
        /// still refreshes the cache. With a null config and nothing cached it returns null.
        /// </summary>
        internal static ICryptoTransform GetEncryptor(Config config, bool forceNew = false)
        {
            if (forceNew && config != null)
            {
                return CreateCryptoAlg(config).CreateEncryptor();
            }
            var e = _encryptor;
            if (e == null && config != null)
            {
                e = CreateCryptoAlg(config).CreateEncryptor();
                if (e.CanReuseTransform)
                {
                    Interlocked.CompareExchange(ref _encryptor, e, null);
                }
            }
            return e;
        }

        /// <summary>
        /// Mirrors GetEncryptor for the decrypting transform, with the same forceNew and
        /// null-config behaviour.
        /// </summary>
        internal static ICryptoTransform GetDecryptor(Config config, bool forceNew = false)
        {
            if (forceNew && config != null)
            {
                return CreateCryptoAlg(config).CreateDecryptor();
            }
            var d = _decryptor;
            if (d == null && config != null)
            {
                d = CreateCryptoAlg(config).CreateDecryptor();
                if (d.CanReuseTransform)
                {
                    Interlocked.CompareExchange(ref _decryptor, d, null);
                }
            }
            return d;
        }

        /// <summary>
        /// A composite ID is encrypted part by part and rejoined with a comma; only the first two
        /// parts are used. For example, "12,34" becomes Encrypt("12") + "," + Encrypt("34"). Empty
        /// input is returned as is.
        /// </summary>
        public string EncryptID(string data)
        {
            if (string.IsNullOrEmpty(data))
                return data;

            var p = data.Split(',');

            if (p.Length == 1)
                return Encrypt(data);
            else
                return Encrypt(this.Config, p[0]) + "," + Encrypt(this.Config, p[1]);
        }

        public string Encrypt(string data)
        {
            return Encrypt(this.Config, data);
        }

        /// <summary>
        /// Returns the data unchanged when the current controller's config turns EncryptIDs off;
        /// with no controller or config, encryption stays on. Reading Controller.Current can create
        /// the session controller. The text is UTF-8 encoded, encrypted and Base64 encoded. On a
        /// null-reference or cryptographic error the cached encryptor is dropped and the loop tries
        /// again with a newly built one.
        /// </summary>
        public static string Encrypt(Config config, string data)
        {
            if (!(Controller.Current?.Config?.EncryptIDs ?? true))
                return data;

            if (string.IsNullOrEmpty(data))
                return data;

            string ret;
            while (true)
            {
                var e = GetEncryptor(config);
                try
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, e, CryptoStreamMode.Write))
                        {
                            using (var sw = new System.IO.StreamWriter(cs, Encoding.UTF8))
                            {
                                sw.Write(data);
                            }
                            // Disposing the StreamWriter closes the CryptoStream, which writes the
                            // final padded block, so the buffer is read only after that.
                            // MemoryStream.ToArray still works on a closed stream.
                            ret = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    _encryptor = null;
                    continue;
                }
                catch (CryptographicException)
                {
                    _encryptor = null;
                    continue;
                }
                break;
            }

            return ret;
        }

        /// <summary>
        /// Empty values and values that already pass IsID are returned untouched. For composite
        /// values each of the first two parts is decrypted, and null is returned if either part
        /// fails.
        /// </summary>
        public string DecryptID(string data)
        {
            if (string.IsNullOrEmpty(data) || data.IsID())
                return data;

            var p = data.Split(',');

            if (p.Length == 1)
                return Decrypt(data);
            else
            {
                var id1 = Decrypt(this.Config, p[0]);
                if (id1 == null)
                    return null;
                var id2 = Decrypt(this.Config, p[1]);
                if (id2 == null)
                    return null;
                return id1 + "," + id2;
            }
        }

        /// <summary>
        /// Any comma routes the value to DecryptID for part-wise decryption.
        /// </summary>
        public string Decrypt(string data)
        {
            if (string.IsNullOrEmpty(data) || data.IsID())
                return data;

            if (data.IndexOf(',') > -1)
                return DecryptID(data);

            return Decrypt(this.Config, data);

        }
        /// <summary>
        /// Input that is not valid Base64 is returned unchanged, like plain IDs. Decryption is
        /// tried with the cached decryptor and, after a failure, once more with a rebuilt one; a
        /// second failure leaves ret null. For example, ciphertext from another key that fails the
        /// padding check twice gives null.
        /// </summary>
        public static string Decrypt(Config config, string data)
        {
            if (!(Controller.Current?.Config?.EncryptIDs ?? true))
                return data;

            if (string.IsNullOrEmpty(data) || data.IsID())
                return data;

            string ret = null;

            byte[] dataBytes;

            try
            {
                dataBytes = Convert.FromBase64String(data);
            }
            catch (FormatException)
            {
                return data;
            }

            bool tried = false;

            while (true)
            {
                var d = GetDecryptor(config);
                try
                {
                    using (var ms = new System.IO.MemoryStream(dataBytes))
                    {
                        using (var cs = new CryptoStream(ms, d, CryptoStreamMode.Read))
                        {
                            using (var sr = new System.IO.StreamReader(cs, Encoding.UTF8))
                            {
                                ret = sr.ReadToEnd();
                            }
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    if (tried)
                        break;
                    _decryptor = null;
                    tried = true;
                    continue;
                }
                catch (CryptographicException)
                {
                    if (tried)
                        break;
                    _decryptor = null;
                    tried = true;
                    continue;
                }
                break;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Assigns only when the value differs, so the many calls after each await cost little.
        /// Passing null clears the current context.
        /// </summary>
        static void SetCurrentContext(System.Web.HttpContext ctx)
        {
            if (System.Web.HttpContext.Current != ctx)
                System.Web.HttpContext.Current = ctx;
        }
        #region dispose and destructor zone
        /// <summary>
        /// Stays 0 until disposal starts. CompareExchange lets only the first Dispose or finalizer
        /// call proceed.
        /// </summary>
        int _isDisposed;
        private void Dispose(bool disposing)
        {
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) != 0)
                return;

            try
            {
                // Waits at most 100 ms for the logout, which may keep running afterwards. The
                // config is disposed and the instance unregistered however the logout ends, even
                // if it throws.
                Logout().Wait(100);
            }
            finally
            {
                _config?.Dispose();
                Controller.Register.RemoveInstance(this);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs the same cleanup, logout included, on the finalizer thread when Dispose was never
        /// called.
        /// </summary>
        ~Controller()
        {
            Dispose(false);
        }
        #endregion
    }
}
