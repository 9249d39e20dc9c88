using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Mail;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        /// <summary>
        /// Start of the portal: the controller (once per application), the configuration, the services of the
        /// application and of the entities, and the ticket of each request.
        /// </summary>
        public static class Initialization
        {
            private static readonly object _initLock = new object();
            private static XmlDocument _configDocument = null;

            /// <summary>
            /// Name of the portal's configuration file in the QIPortal module directory ("user_" + name holds the local changes).
            /// </summary>
            public const string ConfigFileName = "QIPortal.config";

            /// <summary>
            /// Makes sure the portal runs and the request has its ticket; called by every entry point, any number of times.
            /// </summary>
            public static void Initialize()
            {
                if (!_isInitialized)
                {
                    lock (_initLock)
                    {
                        if (!_isInitialized && !_isDisposing)
                        {
                            new PortalController(HttpContext.Current?.Application);
                            Events.Invoke<IPortalInitializedEvent>(new PortalInitializedEvent(QIPortalController.Instance, _configDocument));
                        }
                    }
                }
                HttpContext context = HttpCallContext.Current;
                if (context != null && context.Items["System.Ticket"] == null && context.Handler != null) BeginRequest();
            }

            /// <summary>
            /// (Re)reads the configuration: the XML files and the table qi_Configuration.
            /// </summary>
            public static void InitializeConfigManager()
            {
                string moduleDir = Settings.GetModuleDirectory(FunctionModule.QIPortal);
                XmlDocument config = loadXml(moduleDir + ConfigFileName) ?? emptyConfiguration();
                QIConfigurationManager manager = new QIConfigurationManager(Settings.ConnectionString, _eShopExtAppTypeID, config);
                XmlDocument userConfig = loadXml(moduleDir + "user_" + ConfigFileName);
                if (userConfig != null) manager.SetUserConfiguration(userConfig);

                _configDocument = config;
                _configManager = manager;
                ServiceContainer.ApplicationServiceContainer.RemoveService(typeof(TELVINIA.Utils.Configuration.IConfigManager));
                ServiceContainer.ApplicationServiceContainer.AddService(typeof(TELVINIA.Utils.Configuration.IConfigManager), manager);
                _appEventsController?.Invoke<IConfigManagerInitializedEvent>(new ConfigManagerInitializedEvent(QIPortalController.Instance, manager));
            }

            private static XmlDocument emptyConfiguration()
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<Configuration/>");
                return doc;
            }

            private static XmlDocument loadXml(string virtualPath)
            {
                string path = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(virtualPath)
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
                if (path == null || !File.Exists(path)) return null;
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.Load(path);
                return doc;
            }

            /// <summary>
            /// Services of the application: events, cache, persistence, log, mail, registrations, filters and the entities
            /// of the configuration with their factories and mappers.
            /// </summary>
            internal static void initServices()
            {
                ServiceContainer sc = GetServiceContainer();

                if (sc.GetService<IAppEventsController>() == null)
                {
                    AppEventsController events = new AppEventsController();
                    sc.AddService(typeof(IAppEventsController), events);
                    _appEventsController = events;
                }

                InitializeConfigManager();
                Security.CheckPortalIVK();

                addService<ITypeResolver>(sc, () => new TypeResolver());
                addService<ICacheStore>(sc, () => new HashtableCacheStore());
                addService<IPortalPersistence>(sc, () => new PortalPersistence());
                addService<IMailController>(sc, () => new MailController());
                addService<IQIRegistrationsController>(sc, () => new QIRegistrationsController());
                addService<IFilterController>(sc, () => new FilterController());
                addService<ActiveEntitiesManager>(sc, () => new ActiveEntitiesManager());

                registerEntities(sc);

                addService<ILogProvider>(sc, () => new QILogProvider());

                TemplateHelper.AddGlobalTokenHandler(CommonTemplateTokenHandlers.ProcessToken);
            }

            private static readonly List<object> _autoCreated = new List<object>();

            /// <summary>
            /// An entity marked AutoCreate is made at start and lives with the application: by its constructor taking the
            /// services and the definition (ThreadedQueue, reading its queue items from the definition's ConfigId) or the
            /// definition (GoodsItemMail, AttachmentDownloader), else its public parameterless one; a class with neither (a
            /// singleton) has its static constructor run, which makes its instance.
            /// </summary>
            private static object autoCreate(ServiceContainer sc, EntityDefinition def)
            {
                Type type = def.ClassType;
                if (type.GetConstructor(new[] { typeof(System.ComponentModel.Design.IServiceContainer), typeof(IEntityDefinition) }) != null)
                    return Activator.CreateInstance(type, sc, def);
                if (type.GetConstructor(new[] { typeof(EntityDefinition) }) != null || type.GetConstructor(new[] { typeof(IEntityDefinition) }) != null)
                    return Activator.CreateInstance(type, def);
                if (type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                return type;
            }

            private static void addService<T>(ServiceContainer sc, Func<object> create)
            {
                if (sc.GetService(typeof(T)) == null) sc.AddService(typeof(T), create());
            }

            /// <summary>
            /// Entity definitions of the configuration (/Configuration/Entities/Entity, later ones with Override replacing the
            /// earlier one of the same prefix); their factories and mappers are registered for their types.
            /// </summary>
            private static void registerEntities(ServiceContainer sc)
            {
                ITypeResolver resolver = sc.GetService<ITypeResolver>();
                Func<string, Type> resolve = name => Type.GetType(name, false) ?? resolver?.GetType(name, false);

                List<EntityDefinition> definitions = new List<EntityDefinition>();
                XmlNodeList nodes = _configDocument?.SelectNodes("/Configuration/Entities/Entity");
                for (int i = 0; nodes != null && i < nodes.Count; i++)
                {
                    EntityDefinition def = new EntityDefinition((XmlElement)nodes[i], resolve);
                    int existing = definitions.FindIndex(d => string.Equals(d.Prefix, def.Prefix, StringComparison.OrdinalIgnoreCase));
                    if (existing > -1 && def.IsOverride) definitions[existing] = def;
                    else if (existing == -1) definitions.Add(def);
                }
                _entityConfigs = definitions.ToArray();

                IEntityFactoriesManager factories = sc.GetService<IEntityFactoriesManager>();
                if (factories == null)
                {
                    factories = new EntityFactoriesManager();
                    sc.AddService(typeof(IEntityFactoriesManager), factories);
                }
                IEntityPropertyMappingManager mappers = sc.GetService<IEntityPropertyMappingManager>();
                if (mappers == null)
                {
                    mappers = new EntityPropertyMappingManager();
                    sc.AddService(typeof(IEntityPropertyMappingManager), mappers);
                }

                foreach (EntityDefinition def in _entityConfigs)
                {
                    if (def.FactoryType != null)
                    {
                        factories.AddFactory(def.EntityType, def.FactoryType);
                        if (def.ClassType != def.EntityType) factories.AddFactory(def.ClassType, def.FactoryType);
                    }
                    if (def.MapperType != null)
                    {
                        IEntityPropertyMapper mapper = def.Mapper;
                        mappers.AddMapper(def.EntityType, mapper);
                        if (def.ClassType != def.EntityType) mappers.AddMapper(def.ClassType, mapper);
                    }
                    if (def.RegisterAsService && !def.RegisterAsUserService) sc.AddService(def.EntityType, def.GetNewInstance());
                }
                // Made once every factory is registered: AttachmentDownloader asks for the attachment factories at once.
                foreach (EntityDefinition def in _entityConfigs)
                    if (def.AutoCreate && !(def.RegisterAsService && !def.RegisterAsUserService)) _autoCreated.Add(autoCreate(sc, def));
                sc.RemoveService(typeof(EntityDefinition[]));
                sc.AddService(typeof(EntityDefinition[]), _entityConfigs);
            }

            /// <summary>
            /// Makes sure the current user has its services (user, basket, ...) and tells the modules about the user.
            /// </summary>
            public static void InitializeUserInfo()
            {
                IInstanceTicket ticket = GetTicket();
                QIUserServiceContainer container = GetServiceContainer() as QIUserServiceContainer;
                if (ticket != null && container != null && !ticket.Items.Contains("System.UserServicesInitialized"))
                {
                    registerUserServices(container);
                    ticket.Items["System.UserServicesInitialized"] = "1";
                }
                Events.Invoke<IInitializeUserInfo>(new InitializeUserInfo(QIPortalController.Instance, User.CurrentUser));
            }
        }

        /// <summary>
        /// Sending of e-mails (the IMailController service).
        /// </summary>
        public static class Mail
        {
            public static IMailController Controller
            {
                get { return GetService<IMailController>(); }
            }
        }

        /// <summary>
        /// Registrations of users and their synchronization with the QI system (the IQIRegistrationsController service).
        /// </summary>
        public static class Registrations
        {
            public static IQIRegistrationsController Controller
            {
                get { return GetService<IQIRegistrationsController>(); }
            }
        }
    }
}
