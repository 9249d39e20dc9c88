/*
 * Starts the portal's application-wide controller and runs per-request ticket handling. A static
 * constructor sets up outgoing connections and loads an optional certificate. The instance
 * constructor takes the HTTP application state and then, in order: builds the application service
 * container, runs initialization, patches web.config handler entries by portal version number,
 * runs one-shot XML scripts listed in the database, starts background operations and subscribes to
 * application status events. BeginRequest finds or creates an instance ticket per visitor and
 * registers that visitor's entity services once. Tickets are removed through cache expiry,
 * EndSession or a timer sweep, and all of these paths end in ClearTicket. The static
 * _useCacheForTicket switch chooses one of two ticket stores for every one of these methods, so it
 * must not change once tickets exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using System.Web.SessionState;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using TELVINIA;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Threading;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Events;
using TELVINIA.Web;
using FENDANIA.Portal.Security;

namespace FENDANIA.Portal
{
        public partial class PortalController: IDisposable
        {
            /// <summary>
            /// Application state handed to the constructor. In application-state mode, idCleanUp
            /// reads the "QI_ServiceContainers" Hashtable from it on every timer tick.
            /// </summary>
            private System.Web.HttpApplicationState _application = null;

            private static Dictionary<String, (int Score, long timeStamp)> _badIPList = new Dictionary<string, (int Score, long timeStamp)>();
            /// <summary>
            /// Sweep timer that is created only when tickets live in application state rather than
            /// in the cache. It calls idCleanUp immediately and then every 30 seconds.
            /// </summary>
            private System.Threading.Timer _timer;
            /// <summary>
            /// Static and internal, so a single instance is shared by every PortalController and by
            /// other types in the assembly.
            /// </summary>
            internal static Synchronizer _sync = new Synchronizer(false);
            private static IConfigManager _configManager = null;
            /// <summary>
            /// When true, BeginRequest keys tickets by the id from PortalUtils.GetQIID, and a new
            /// ticket's ToString becomes its key. When false, the ASP.NET session id is the key,
            /// and requests without a session get no ticket.
            /// </summary>
            private static bool _useQIID = false;
            /// <summary>
            /// Chooses the ticket store. True keeps tickets in HttpRuntime.Cache with sliding
            /// expiry. False keeps them in the "QI_ServiceContainers" Hashtable in application
            /// state, which idCleanUp sweeps. The constructor, GetActiveTickets, BeginRequest and
            /// ClearTicket all branch on this flag.
            /// </summary>
            private static bool _useCacheForTicket = true;
            /// <summary>
            /// Minutes of inactivity allowed before a ticket expires. It is the sliding expiration
            /// in cache mode and the idCleanUp threshold in application-state mode.
            /// </summary>
            private static int _sessionTimeout = 15;
            private static int _dataPageSize = 30;
            internal static string _eShopExtAppTypeID = "5038,20";
            /// <summary>
            /// Shared application cache. In cache mode it holds tickets under their session keys
            /// next to unrelated entries, so readers must type-check each value.
            /// </summary>
            private static Cache _cache = HttpRuntime.Cache;
            public static string ICUFormat = "{0},{1}";
            private static IDictionary<string, IEntity> _tempEntities = new Dictionary<string, IEntity>();
            private static object _syncObject = new object();
            /// <summary>
            /// Entity definitions that registerUserServices walks. The array must be assigned
            /// before the first request that registers user services, or that loop dereferences
            /// null.
            /// </summary>
            private static EntityDefinition[] _entityConfigs = null;
            private static string _connectionString = null;
            private static bool _isUpdating = false;
            private static string _initialUrl = null;
            private static string _applicationPath = null;
            private static IUser _anonymousUser = null;
            /// <summary>
            /// Computed during type initialization, before the static constructor body runs.
            /// Configuration and Globalization must therefore already work at that point. It asks
            /// for the text under key "Text.GoodsNoPrice", passing the configured "NoPriceMessage",
            /// or a built-in literal when that setting is null, as the second argument.
            /// </summary>
            public static string Text_GoodsNoPrice = PortalController.Globalization.GetText("Text.GoodsNoPrice", PortalController.Configuration.GetConfigurationValue((string)null, "NoPriceMessage") ?? "* Cena nebyla stanovena *");
            /// <summary>
            /// Set by the static constructor only when SSLCertificate.cer exists in the module
            /// directory; otherwise it stays null.
            /// </summary>
            private static X509Certificate _sslCertificate = null;
            private static CultureInfo _formattingCultureInfo = null;
            private static string _decimalFormat;
            private static string _priceFormat;
            private static bool _isInitialized = false;
            private static bool _isDisposing = false;
            private static string _currentImport;
            private static string _DPortalFileName = null;
            private static IAppEventsController _appEventsController = null;
            
            /// <summary>
            /// Becomes true only after every step of the public constructor has finished; an
            /// exception earlier in that constructor leaves it false.
            /// </summary>
            public static bool IsInitialized { get => _isInitialized; }
            public static bool IsDisposing { get => _isDisposing; }
            /// <summary>
            /// True only for threads whose Name starts with "QIPortal.SystemThread". Unnamed
            /// threads are checked for a null or empty name first, so they report false instead of
            /// throwing.
            /// </summary>
            public static bool IsSystemThread { get => (String.IsNullOrEmpty(Thread.CurrentThread.Name)?false:(Thread.CurrentThread.Name.StartsWith("QIPortal.SystemThread"))); }

            /// <summary>
            /// Runs once per AppDomain before the type is first used. It sets process-wide
            /// ServicePointManager options for outgoing HTTP connections: 100-continue, the allowed
            /// protocol set, and checkCert added to the certificate validation callback. It then
            /// loads the optional certificate file.
            /// </summary>
            static PortalController ()
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(checkCert);
                // Builds the path from the module directory of the QIPortal function module plus a
                // fixed file name, then maps it to a physical path. HostingEnvironment.MapPath
                // needs the code to run inside a hosted ASP.NET application.
                string certpath = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "SSLCertificate.cer");
                if (File.Exists(certpath))
                {
  	                _sslCertificate = X509Certificate.CreateFromCertFile(certpath);
                }
                
            }

            private PortalController()
            {
            }

            /// <summary>
            /// The order below matters. The container must exist before services are initialized.
            /// web.config and the start scripts are handled before background work starts.
            /// _isInitialized is set last.
            /// </summary>
            public PortalController(HttpApplicationState application) : this()
            {
                _application = application;
                _applicationPath = TELVINIA.Web.Utils.GetApplicationRoot();

                // In application-state mode, the ticket Hashtable must exist before BeginRequest
                // or the sweep timer touch it. Creating it here replaces any earlier table,
                // together with the tickets it held.
                if (!_useCacheForTicket)
                {
                    _application["QI_ServiceContainers"] = new Hashtable();
                }
                // Wraps the common container in a new application-level container and registers
                // this controller in it, so code holding only the container can get
                // PortalController back.
                ServiceContainer.ApplicationServiceContainer = new QIUserServiceContainer(ServiceContainer.CommonServiceContainer);
                GetServiceContainer().AddService(typeof(PortalController), this);

                PortalController.Initialization.initServices();

                // Runs before the start scripts. If it saves web.config, ASP.NET normally restarts
                // the application after the change.
                checkVersionPrerequisites();

                checkStartScripts(); //! After this, setting from the database will be loaded !

                if (!_useCacheForTicket)
                {
                    // Due time 0 makes the first sweep run right away; the period of 30000 ms
                    // repeats it every 30 seconds.
                    _timer = new System.Threading.Timer(idCleanUp, null, 0, 30000);
                }

                // Background operations start here with true. appStatusChanged later stops them
                // and restarts them with the flag carried by the event.
                StartAsyncOperations(true);

                // From here on, application status changes reach appStatusChanged, which can
                // dispose this controller or switch update mode.
                Events.AddGlobalHandler<IApplicationStatusChangedEvent>(appStatusChanged);

                _isInitialized = true;
                Logging.LogItem(LogItemTypes.Information, "QIPortal", null, $"Portal initialized, thread id: {Thread.CurrentThread.ManagedThreadId}, memory: {Diagnostics.GetMemoryInfoString()}");
            }

            /// <summary>
            /// Handles application status events. Shutdown disposes the controller and stops.
            /// Otherwise, only "PortalStatusChange" events are acted on, through their "newStatus"
            /// and "orgStatus" items. Statuses other than ProposedToUpdate, Updating and Running
            /// are ignored.
            /// </summary>
            private void appStatusChanged(IApplicationStatusChangedEvent appEvent)
            {
                if (appEvent.Status == ApplicationStatus.ShutDown)
                {
                    //we are being taken down
                    Dispose();
                    return;
                }

                // Calling Equals on the literal means a missing or non-string "event" item simply
                // does not match, with no exception.
                if ("PortalStatusChange".Equals(appEvent["event"]))
                {
                    string newStatus = appEvent["newStatus"] as string;
                    string orgStatus = appEvent["orgStatus"] as string;

                    // A proposed update marks the portal as updating and stops background
                    // operations with false.
                    if ("ProposedToUpdate".Equals(newStatus))
                    {
                        IsUpdating = true;
                        StopAsyncOperations(false);
                    }

                    else if ("Updating".Equals(newStatus))
                    {
                        // When the status was already Updating and is set to Updating again, only
                        // the config manager is reinitialized. On the first switch into Updating,
                        // the portal is marked updating and background operations are stopped with
                        // true.
                        if ("Updating".Equals(orgStatus))
                            //this would be the final change to Updating - portal is being updated
                            Initialization.InitializeConfigManager();
                        else
                        {
                            //we are in the Updating, but we still don't know if portal is to be updated

                            IsUpdating = true;
                            StopAsyncOperations(true);
                        }

                    }

                    else if ("Running".Equals(newStatus))
                    {
                        // When the portal returns to Running from Updating, the config manager is
                        // reloaded first. Then the updating flag is cleared and operations
                        // restart. The unboxing cast throws if "canStartSyncThreads" is missing or
                        // not a bool.
                        if ("Updating".Equals(orgStatus))
                            Initialization.InitializeConfigManager();
                        IsUpdating = false;
                        StartAsyncOperations((bool)appEvent["canStartSyncThreads"]);
                    }
                }
            }

            /// <summary>
            /// Loads web.config as XML and adds handler registrations that the running portal
            /// version needs. Each entry goes into both the classic system.web/httpHandlers and the
            /// integrated system.webServer/handlers sections. Every addition first looks for an add
            /// element with the same path, so repeated starts add nothing. The file is saved only
            /// when at least one element or attribute changed.
            /// </summary>
            private void checkVersionPrerequisites()
            {

                if (PortalController.Settings.PortalVersion != null && PortalController.Settings.PortalVersion.Length >= 2)
                {
                    int firstDotIndex = PortalController.Settings.PortalVersion.IndexOf(".");
                    // The numeric version drives cumulative thresholds. For example, version 112
                    // gets the 112, 111 and 109 blocks, 110 gets only the 109 block, and 108 gets
                    // none.
                    decimal realPortalNum = PortalController.Settings.PortalVersionNumber;


                    string webConfig = HostingEnvironment.MapPath("~/web.config");
                    XmlDocument xmlWebConfig = new XmlDocument();
                    xmlWebConfig.Load(webConfig);

                    bool changed = false;
                    string subpath = "";

                    // nastaveni (location) pro umistění v adresáři nebo v továrně
                    XmlElement locationNode = xmlWebConfig.SelectSingleNode("/configuration/location") as XmlElement;
                    // With a location wrapper, every XPath below is rooted at the first
                    // /configuration/location element; otherwise at /configuration.
                    if (locationNode == null)
                    {
                        subpath = "/configuration";
                    }
                    else
                    {
                        subpath = "/configuration/location";
                    }


                    // Version 112 and above: registers Rating.aspx for all verbs in both handler
                    // sections.
                    if (realPortalNum >= 112M)
                    {
                        XmlElement ratingHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='Rating.aspx']") as XmlElement;
                        if (ratingHttpHandler == null)
                        {
                            // In the classic section, the httpHandlers parent is used without a
                            // null check. In the integrated section below, the entry is added only
                            // when the handlers element exists.
                            ratingHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "*");
                            newAdd.SetAttribute("path", "Rating.aspx");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.RatingHandler, FENDANIA.Portal");
                            ratingHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }

                        // Entries in system.webServer/handlers also need a name attribute, which
                        // classic httpHandlers entries do not have.
                        ratingHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='Rating.aspx']") as XmlElement;
                        if (ratingHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "Rating");
                                newAdd.SetAttribute("path", "Rating.aspx");
                                newAdd.SetAttribute("verb", "*");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.RatingHandler, FENDANIA.Portal");
                                newAdd.SetAttribute("preCondition", "");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }
                    }

                    // Version 111 and above: adds GET handlers for *.scss, *.sass and *.less files
                    // and a POST-only handler for the loadnextpage path. One variable is reused
                    // for every lookup.
                    if (realPortalNum >= 111M)
                    {
                        XmlElement scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='*.scss']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "GET");
                            newAdd.SetAttribute("path", "*.scss");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.ScssHttpHandler, FENDANIA.Portal");
                            scssHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='*.scss']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "ScssHandler");
                                newAdd.SetAttribute("path", "*.scss");
                                newAdd.SetAttribute("verb", "GET");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.ScssHttpHandler, FENDANIA.Portal");
                                newAdd.SetAttribute("resourceType", "File");
                                // The integratedMode precondition restricts this mapping to the
                                // integrated pipeline; resourceType File applies it only when the
                                // requested file exists.
                                newAdd.SetAttribute("preCondition", "integratedMode");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='*.sass']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "GET");
                            newAdd.SetAttribute("path", "*.sass");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.SassHttpHandler, FENDANIA.Portal");
                            scssHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='*.sass']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "SassHandler");
                                newAdd.SetAttribute("path", "*.sass");
                                newAdd.SetAttribute("verb", "GET");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.SassHttpHandler, FENDANIA.Portal");
                                newAdd.SetAttribute("resourceType", "File");
                                newAdd.SetAttribute("preCondition", "integratedMode");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='*.less']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "GET");
                            newAdd.SetAttribute("path", "*.less");
                            newAdd.SetAttribute("type", "dotless.Core.LessCssHttpHandler,dotless.AspNet");
                            scssHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='*.less']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "DotLessCss");
                                newAdd.SetAttribute("path", "*.less");
                                newAdd.SetAttribute("verb", "GET");
                                newAdd.SetAttribute("type", "dotless.Core.LessCssHttpHandler,dotless.AspNet");
                                newAdd.SetAttribute("preCondition", "");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }

                        // The loadnextpage handler type lives in a separate shop assembly and
                        // accepts only POST.
                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='loadnextpage']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "POST");
                            newAdd.SetAttribute("path", "loadnextpage");
                            newAdd.SetAttribute("type", "FENDANIA.Shop.Handlers.LoadNextGoodsItemsHandler, FENDANIA.Shop");
                            scssHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }

                        scssHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='loadnextpage']") as XmlElement;
                        if (scssHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "loadnextpage");
                                newAdd.SetAttribute("path", "loadnextpage");
                                newAdd.SetAttribute("verb", "POST");
                                newAdd.SetAttribute("type", "FENDANIA.Shop.Handlers.LoadNextGoodsItemsHandler, FENDANIA.Shop");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }
                    }

                    // Version 109 and above: registers FileUpload, forces the request size and
                    // timeout limits, ensures a request filtering limit exists, and registers the
                    // two GeoNamesProxy GET paths.
                    if (realPortalNum >= 109M)
                    {
                        XmlElement uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='FileUpload']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "*");
                            newAdd.SetAttribute("path", "FileUpload");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.FileUpload, FENDANIA.Portal");
                            uploadHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }
                        XmlElement runtimeSettings = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpRuntime") as XmlElement;
                        // These values are overwritten whenever they differ, not only when they
                        // are missing. maxRequestLength is in kilobytes, so 102400 KB is 100 MB;
                        // executionTimeout is in seconds, so 3600 is one hour.
                        if (runtimeSettings.GetAttribute("maxRequestLength") != "102400")
                        {
                            runtimeSettings.SetAttribute("maxRequestLength", "102400");
                            changed = true;
                        }
                        if (runtimeSettings.GetAttribute("executionTimeout") != "3600")
                        {
                            runtimeSettings.SetAttribute("executionTimeout", "3600");
                            changed = true;
                        }
                        uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='FileUpload']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "ApiHandler");
                                newAdd.SetAttribute("path", "FileUpload");
                                newAdd.SetAttribute("verb", "*");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.FileUpload, FENDANIA.Portal");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }
                        // Builds any missing part of the security/requestFiltering/requestLimits
                        // chain under system.webServer. A new requestLimits gets
                        // maxAllowedContentLength of 100,000,000 bytes. An existing requestLimits
                        // is left as it is, whatever its value.
                        XmlElement requestSettings = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer") as XmlElement;
                        if (requestSettings != null)
                        {
                            XmlElement requestSecurity = requestSettings.SelectSingleNode("security") as XmlElement;
                            if (requestSecurity == null)
                            {
                                requestSecurity = xmlWebConfig.CreateElement("security");
                                requestSettings.AppendChild(requestSecurity);
                                changed = true;
                            }
                            XmlElement requestFiltering = requestSecurity.SelectSingleNode("requestFiltering") as XmlElement;
                            if (requestFiltering == null)
                            {
                                requestFiltering = xmlWebConfig.CreateElement("requestFiltering");
                                requestSecurity.AppendChild(requestFiltering);
                                changed = true;
                            }
                            XmlElement requestLimits = requestFiltering.SelectSingleNode("requestLimits") as XmlElement;
                            if (requestLimits == null)
                            {
                                requestLimits = xmlWebConfig.CreateElement("requestLimits");
                                requestLimits.SetAttribute("maxAllowedContentLength", "100000000");
                                requestFiltering.AppendChild(requestLimits);
                                changed = true;
                            }
                        }
                        uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='GeoNamesProxy/fetchCityData']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "GET");
                            newAdd.SetAttribute("path", "GeoNamesProxy/fetchCityData");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.GeoNamesProxy, FENDANIA.Portal");
                            uploadHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }
                        uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers/add[@path='GeoNamesProxy/fetchZipData']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.web/httpHandlers") as XmlElement;
                            XmlElement newAdd = xmlWebConfig.CreateElement("add");
                            newAdd.SetAttribute("verb", "GET");
                            newAdd.SetAttribute("path", "GeoNamesProxy/fetchZipData");
                            newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.GeoNamesProxy, FENDANIA.Portal");
                            uploadHttpHandler.AppendChild(newAdd);
                            changed = true;
                        }
                        uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='GeoNamesProxy/fetchCityData']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "fetchCityData");
                                newAdd.SetAttribute("path", "GeoNamesProxy/fetchCityData");
                                newAdd.SetAttribute("verb", "GET");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.GeoNamesProxy, FENDANIA.Portal");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }
                        uploadHttpHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers/add[@path='GeoNamesProxy/fetchZipData']") as XmlElement;
                        if (uploadHttpHandler == null)
                        {
                            XmlElement applicationHandler = xmlWebConfig.SelectSingleNode(subpath + "/system.webServer/handlers") as XmlElement;
                            if (applicationHandler != null)
                            {
                                XmlElement newAdd = xmlWebConfig.CreateElement("add");
                                newAdd.SetAttribute("name", "fetchZipData");
                                newAdd.SetAttribute("path", "GeoNamesProxy/fetchZipData");
                                newAdd.SetAttribute("verb", "GET");
                                newAdd.SetAttribute("type", "FENDANIA.Portal.Handlers.GeoNamesProxy, FENDANIA.Portal");
                                applicationHandler.AppendChild(newAdd);
                                changed = true;
                            }
                        }

                    }
                    // A failed save is logged and swallowed, so startup continues with the
                    // unpatched file on disk.
                    try
                    {
                        if (changed) xmlWebConfig.Save(webConfig);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex, "QIPortal.SaveToWebConfig");
                    }
                }
            }

            /// <summary>
            /// Deletes a directory tree recursively. A missing directory is a no-op, and any
            /// failure during deletion is ignored, which can leave part of the tree behind.
            /// </summary>
            private void deleteDirectory(string name)
            {
                if (Directory.Exists(name))
                {
                    try
                    {
                        Directory.Delete(name, true);
                    }
                    catch (Exception)
                    {
                    }
                }

            }

            /// <summary>
            /// Reads the single QIPortal.RunOnce value from the configuration table. Each non-empty
            /// line of that value is a virtual path to an XML script, and the scripts run in order
            /// through the script engine. The row is deleted only after all lines succeed, so a
            /// throwing script leaves the row in place and the whole list runs again on the next
            /// start.
            /// </summary>
            private void checkStartScripts()
            {
                string sql = string.Format("SELECT Value FROM {0} WHERE Name='QIPortal.RunOnce'", TELVINIA.Utils.Data.SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"));
                string script;
                using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
                {
                    script = sqlHelper.ExecSqlScalar(sql) as string;
                }
                if (!String.IsNullOrEmpty(script))
                {
                    using (StringReader sr = new StringReader(script))
                    {
                        string line;
                        // One document and one engine serve every line; Load replaces the document
                        // content for each script.
                        XmlDocument xDoc = new XmlDocument();
                        var engine = new TELVINIA.XmlScriptEngine.Engine();
                        engine.IsInHostingEnvironment = HostingEnvironment.IsHosted;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (String.IsNullOrEmpty(line)) continue;
                            // Variables are cleared per line, so each script sees only its own
                            // name and path plus the shared settings. TemplatesDir is passed
                            // without a trailing slash.
                            engine.Variables.Clear();
                            string templDir = PortalController.Configuration.GetConfigurationValue("TemplatesDir");
                            if (!String.IsNullOrEmpty(templDir)) templDir = VirtualPathUtility.RemoveTrailingSlash(templDir);
                            engine.Variables["TemplatesSubDir"] = templDir;
                            engine.Variables.Add("ScriptName", Path.GetFileName(line));
                            engine.Variables.Add("ScriptFullPath", line);
                            engine.Variables.Add("CurrentPortalVersion", PortalController.Settings.PortalVersion);
                            engine.Variables.Add("ConnectionString", PortalController.Settings.ConnectionString);
                            engine.Variables.Add("DBOwner", PortalController.Settings.DBSchema);
                            // Each line is mapped from a virtual path to a physical file before
                            // loading, so lines must be application-relative paths.
                            xDoc.Load(HostingEnvironment.MapPath(line));
                            engine.Process(xDoc);
                        }
                    }
                    // Removing the row is what makes these scripts run only once.
                    sql = String.Format("DELETE FROM {0} WHERE Name='QIPortal.RunOnce'", TELVINIA.Utils.Data.SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"));
                    using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        sqlHelper.ExecSqlNonQuery(sql);
                    }
                }

            }

            /// <summary>
            /// Returns the container set by the constructor. Before construction, it returns
            /// whatever ServiceContainer.ApplicationServiceContainer held.
            /// </summary>
            public static ServiceContainer GetServiceContainer()
            {
                return ServiceContainer.ApplicationServiceContainer;
            }

            /// <summary>
            /// Timer callback that runs on a thread-pool thread in application-state mode. Keys are
            /// collected during enumeration and removed afterwards, because removing from a
            /// Hashtable while enumerating it would throw. Entries whose value is not a ticket are
            /// removed as well. The lock covers only the removal phase.
            /// </summary>
            private void idCleanUp(object stateInfo)
            {
                Hashtable containers = _application["QI_ServiceContainers"] as Hashtable;
                DateTime now = DateTime.Now;
                StringCollection toRemove = new StringCollection();
                foreach (DictionaryEntry currEntry in containers)
                {
                    IInstanceTicket ticket = currEntry.Value as IInstanceTicket;
                    if (ticket == null)
                    {
                        toRemove.Add(currEntry.Key as string);
                        continue;
                    }

                    DateTime lastAccess = ticket.LastAccess;
                    // For example, with a 15-minute timeout, a ticket last accessed 16 minutes ago
                    // gives 16 > 15 and is removed; one at exactly 15 minutes stays.
                    if ((now - lastAccess).TotalMinutes > _sessionTimeout)
                        toRemove.Add(currEntry.Key as string);
                }
                if (toRemove.Count > 0)
                {
                    lock (containers.SyncRoot)
                    {
                        for (int i = 0; i < toRemove.Count; i++)
                        {
                            containers.Remove(toRemove[i]);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns a snapshot array of the tickets in the active store. In application-state
            /// mode a missing Hashtable gives an empty array.
            /// </summary>
            public static IInstanceTicket[] GetActiveTickets()
            {
                HttpContext httpContext = HttpCallContext.Current;
                Hashtable containers = null;
                if (!_useCacheForTicket)
                {
                    containers = httpContext.Application["QI_ServiceContainers"] as Hashtable;
                }
                List<IInstanceTicket> list = new List<IInstanceTicket>();
                IInstanceTicket ticket = null;
                if (_useCacheForTicket)
                {
                    // Enumerating the cache yields every cached entry; the type check keeps only
                    // tickets.
                    foreach (DictionaryEntry currEntry in _cache)
                    {
                        ticket = currEntry.Value as IInstanceTicket;
                        if (ticket == null) continue;
                        list.Add(ticket);
                    }
                }
                else
                {
                    if (containers != null)
                    {
                        foreach (DictionaryEntry currEntry in containers)
                        {
                            ticket = currEntry.Value as IInstanceTicket;
                            if (ticket == null) continue;
                            list.Add(ticket);
                        }
                    }
                }
                return list.ToArray();
            }

            /// <summary>
            /// Sets up the instance ticket for requests to .aspx, .ascx or .asmx files, for paths
            /// containing "api/", or whenever forceTicketInit is true; other requests return
            /// without a ticket. It finds the ticket by session key, replaces a missing or invalid
            /// one, refreshes a valid one, publishes it in request items and the session, and
            /// registers user services once per ticket.
            /// </summary>
            public static void BeginRequest(bool forceTicketInit = false)
            {
                // Requests recognised as bot crawls are delayed by 500 ms before any other work.
                if (TELVINIA.Web.Utils.IsCrawlByBot()) Thread.Sleep(500);

                HttpContext httpContext = HttpCallContext.Current;
                Hashtable containers = null;
                if (!_useCacheForTicket)
                {
                    containers = httpContext.Application["QI_ServiceContainers"] as Hashtable;
                }
                IInstanceTicket ticket = null;
                HttpRequest request = httpContext.Request;
                // Uses the last URL segment. Its extension is lowercased so that, for example,
                // "Page.ASPX" matches ".aspx".
                string file = request.Url.Segments[request.Url.Segments.Length - 1];
                string fileExt = Path.GetExtension(file).ToLowerInvariant();
                // kontrola, zda nejde o .aspx, .ascx nebo .asmx stránku
                if (forceTicketInit || ".aspx".Equals(fileExt) || ".ascx".Equals(fileExt) || ".asmx".Equals(fileExt) || request.Path.IndexOf("api/") > -1)
                {
                    // Only a URL ending in a slash has a last segment containing "/". For example,
                    // "/api/orders/" has last segment "orders/", and the raw URL is permanently
                    // redirected to "/api/orders". Replace changes every occurrence of the segment
                    // text in the raw URL.
                    if (file.Contains("/"))
                    {
                        PortalController.Navigation.RedirectPermanent(HttpCallContext.Current.Request.RawUrl.Replace(file, file.Replace("/", "")));
                    }
                    else
                    {

                        QIUserServiceContainer userContainer = GetServiceContainer() as QIUserServiceContainer;
                        string sid = null;

                        if (_useQIID)
                        {
                            sid = PortalUtils.GetQIID(httpContext);  //if QIID is set, this is quicker
                        }
                        else
                        {
                            // Without a session in session-id mode there is no key, so the request
                            // continues with no ticket and no event.
                            if (httpContext.Session == null) return;
                            sid = httpContext.Session.SessionID;
                        }

                        if (sid != null)
                        {
                            if (_useCacheForTicket)
                            {
                                ticket = _cache[sid] as IInstanceTicket;
                            }
                            else
                            {
                                ticket = containers[sid] as IInstanceTicket;
                            }
                        }

                        // A new ticket is created when none is stored under the key or the stored
                        // one reports itself invalid.
                        if (ticket == null || !ticket.IsValid)
                        {
                            if (_useQIID)
                            {
                                ticket = new WebUserInstanceTicket();
                                sid = ticket.ToString();
                            }
                            else
                            {
                                ticket = new WebUserInstanceTicket(sid);
                                // Writing a dummy value makes ASP.NET keep the session and its id
                                // stable across requests; an untouched session would get a new id
                                // each time.
                                httpContext.Session["System.Dummy"] = new object();
                            }

                            if (_useCacheForTicket)
                            {
                                // NotRemovable stops eviction under memory pressure, while the
                                // sliding expiration still removes idle tickets. The removal
                                // callback then runs ClearTicket.
                                _cache.Insert(sid, ticket, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(_sessionTimeout), CacheItemPriority.NotRemovable, new CacheItemRemovedCallback(TicketRemovedFromCache));
                            }
                            else
                            {
                                containers.Add(sid, ticket);
                            }
                            // Later code in the same request reads the key and ticket from these
                            // items.
                            httpContext.Items["System.SessionID"] = sid;
                            httpContext.Items["System.Ticket"] = ticket;
                            // Under the container lock, the ticket is added only if the container
                            // has none yet; an existing instance ticket is kept.
                            lock (userContainer.SyncLock)
                            {
                                IInstanceTicket currTicket = userContainer.GetService<IInstanceTicket>();
                                if (currTicket == null) userContainer.AddUserService(typeof(IInstanceTicket), ticket);
                            }
                        }

                        else
                        {
                            // A valid stored ticket is refreshed and then published exactly like a
                            // new one.
                            ticket.Refresh();
                            httpContext.Items["System.SessionID"] = sid;
                            httpContext.Items["System.Ticket"] = ticket;
                            lock (userContainer.SyncLock)
                            {
                                IInstanceTicket currTicket = userContainer.GetService<IInstanceTicket>();
                                if (currTicket == null) userContainer.AddUserService(typeof(IInstanceTicket), ticket);
                            }
                        }

                        if (httpContext.Session != null)
                        {
                            httpContext.Session["System.Ticket"] = ticket;
                        }

                        // The marker is set only after registerUserServices returns, so if
                        // registration throws, the next request retries it.
                        if (!ticket.Items.Contains("System.UserServicesInitialized"))
                        {
                            registerUserServices(userContainer);
                            ticket.Items["System.UserServicesInitialized"] = "1";
                        }
                        Events.Invoke<FENDANIA.Portal.Events.IBeginRequestEvent>(new FENDANIA.Portal.Events.BeginRequestEvent(null));
                    }
                }
            }

            /// <summary>
            /// Cache removal callback that fires for any removal reason, such as expiry or explicit
            /// Remove, and hands the removed value to ClearTicket.
            /// </summary>
            private static void TicketRemovedFromCache(string key, object value, CacheItemRemovedReason reason)
            {
                ClearTicket(value as IInstanceTicket);
            }

            /// <summary>
            /// Clears the current request's ticket. Outside an HTTP context, or when GetTicket
            /// returns null, it does nothing.
            /// </summary>
            internal static void EndSession()
            {
                HttpContext httpContext = HttpCallContext.Current;
                if (httpContext != null)
                {
                    IInstanceTicket ticket = GetTicket();
                    if (ticket != null)
                    {
                        ClearTicket(ticket);
                    }
                }
            }

            /// <summary>
            /// Removes a ticket from the system in this order: raise TicketRemoved, remove the
            /// ticket from the active store by its Id, then dispose it if it is disposable.
            /// Exceptions inside the try are logged with the ticket id and not rethrown.
            /// </summary>
            private static void ClearTicket(IInstanceTicket ticket)
            {
                if (QIPortalController.Instance.IsShuttingDown) return; //cache invalidation on application shutdown

                string sid = ticket.Id;
                try
                {
                    Events?.TicketRemoved(ticket);
                    if (!String.IsNullOrEmpty(sid))
                    {
                        if (_useCacheForTicket)
                        {
                            // In cache mode the ticket is removed from HttpRuntime.Cache by its
                            // Id.
                            HttpRuntime.Cache.Remove(sid);
                        }
                        else
                        {
                            // Application-state mode reaches the Hashtable through the current
                            // HTTP context. If the table is missing, the method returns before
                            // disposing the ticket.
                            Hashtable containers = HttpCallContext.Current.Application["QI_ServiceContainers"] as Hashtable;
                            if (containers == null) return;
                            containers.Remove(sid);
                        }
                    }
                    if (ticket is IDisposable)
                    {
                        ((IDisposable)ticket).Dispose();
                    }
                }
                catch (Exception exc)
                {
                    PortalController.Logging.LogException(exc, "ClearTicket", sid);
                }
            }

            /// <summary>
            /// Under the container lock, goes through every entity definition flagged
            /// RegisterAsUserService. Any existing service of that entity type is replaced with a
            /// new instance built from ClassType's parameterless constructor. If a constructor
            /// throws, the inner exception is logged with the prefix and type name and the
            /// exception is rethrown, so later definitions are not registered.
            /// </summary>
            private static void registerUserServices(QIUserServiceContainer userContainer)
            {
                lock (userContainer.SyncLock)
                {
                    for (int i = 0; i < _entityConfigs.Length; i++)
                    {
                        EntityDefinition currConfig = _entityConfigs[i];
                        if (currConfig.RegisterAsUserService)
                        {
                            userContainer.RemoveService(currConfig.EntityType);
                            try
                            {
                                object entity = Activator.CreateInstance(currConfig.ClassType, null);
                                userContainer.AddUserService(currConfig.EntityType, entity);
                            }
                            catch (System.Reflection.TargetInvocationException tiex)
                            {
                                Logging.LogException(tiex.InnerException, "registerUserServices", currConfig.Prefix + ": " + currConfig.EntityType.Name);
                                throw;
                            }
                        }
                    }
                }
            }

        }
}
