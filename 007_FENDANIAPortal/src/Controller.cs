/*
 * Provides the portal's full-text search helpers and a configuration-driven service list. The
 * Search members read the full-text attribute names from the qi_Attributes table, falling back to
 * per-entity defaults. They narrow those names by a comma-separated flag string, run the text
 * through the entity's search provider to build a query Condition, and keep the index updated with
 * retries. The nested Search class also redirects order-number-like input straight to a search
 * URL. ServiceAggregator<T> reads the Service elements of an entity definition's XML once, under a
 * lock, and exposes the resulting instances as an array.
 */
namespace FENDANIA.Portal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.ComponentModel.DataAnnotations;
    using System.Configuration;
    using System.Data;
    using System.IO.Compression;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Reflection.Emit;
    using System.Security.Permissions;
    using System.Threading;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using TELVINIA.Utils;
    using TELVINIA.Utils.Collections;
    using TELVINIA.Utils.Configuration;
    using TELVINIA.Utils.Data;
    using TELVINIA.Utils.Logging;
    using static TELVINIA.Utils.Math;
    using static TELVINIA.Utils.Tools;
    using TELVINIA.Utils.Web;
    using TELVINIA.Web;
    using System.Web.Security.AntiXss;

    public partial class PortalController : IDisposable
    {
        public partial class Search
        {
            /// <summary>
            /// Looks up the provider whose EntityType equals the entity's exact runtime type, so a
            /// provider registered for a base type does not match; SingleOrDefault returns null
            /// when none matches and throws when two providers claim the same type.
            /// </summary>
            public static IEntitySearchProvider GetProviderForEntity(IEntity entity)
            {
                // Checked before the lookup because entity.GetType() would otherwise fail inside
                // the lambda.
                if (entity == null) throw new ArgumentNullException("entity");
                return GetAllProviders().SingleOrDefault(x => x.EntityType == entity.GetType());
            }

            /// <summary>
            /// Get default attributes for fulltext searching for the entity.
            /// </summary>
            /// <param name="entityPrefix"></param>
            /// <returns></returns>
            public static IList<string> GetDefaultFullTextAttributes(string entityPrefix)
            {
                // The defaults are keyed by lower-case prefix, so "Goods" and "GOODS" both read
                // the "goods" entry; unlike GetFullTextAttributes this does no TryGetValue check.
                return _defaultFullTextAttrs[entityPrefix.ToLowerInvariant()];
            }

            /// <summary>
            /// Gets all attributes to be used for fulltext searching across contents.
            /// </summary>
            public static IList<string> GetAllFullTextAttributes()
            {
                // The lock serializes the database read across concurrent requests that share the
                // static state.
                lock (_syncLock)
                {
                    // When a cached list exists, a new copy is returned so callers can change
                    // their list without touching the cache.
                    if (_allFullTextAttrs != null) return new List<string>(_allFullTextAttrs);
                    // Only rows with EnableFullText = 1 are read, and only their PortalID column,
                    // which holds names such as "Goods.Name" that later code splits on the entity
                    // prefix.
                    string sqlCommand =
                        string.Format("SELECT PortalID FROM {0} WHERE EnableFullText = 1", SqlHelper.MakeTableName(Settings.GetDBSchema(), "qi_Attributes"));
                    ArrayList results;
                    using (var sqlHelper = new TELVINIA.Utils.Data.SqlHelper(Settings.ConnectionString))
                        results = sqlHelper.ExecSqlReaderToArrayList(sqlCommand);

                    // A null reader result gives a null return, not an empty list; callers treat
                    // null and empty alike as having no configured attributes.
                    var res = results != null ? new List<string>() : null;
                    // Each row arrives as an object[]; the first column is trimmed so padded
                    // values still match prefixes exactly.
                    if (results != null) for (int i = 0; i < results.Count; i++) res.Add(((results[i] as object[])[0] as string).Trim());
                    return res;
                }
            }

            /// <summary>
            /// Gets attributes to be used for fulltext searching for particular entity. If method is called with empty string as entity prefix,
            /// attributes for all entities is being returned.
            /// </summary>
            /// <param name="entityPrefix">Entity prefix to search attribute for. I.e. "Goods", "Ticket", etc.</param>
            /// <returns></returns>
            public static IList<string> GetFullTextAttributes(string entityPrefix, bool includePrefix = false)
            {
                IList<string> result;
                // Null and "" both mean all entities.
                bool isEmpty = string.IsNullOrEmpty(entityPrefix);
                IList<string> allAttrs = GetAllFullTextAttributes();
                // With nothing enabled in the database, the built-in defaults are used; for a
                // missing prefix TryGetValue leaves result null, which is what is returned after
                // logging.
                if (allAttrs == null || allAttrs.Count == 0)
                {
                    if (isEmpty)
                        result = _defaultFullTextAttrs.SelectMany(x => x.Value).ToList();
                    else if (!_defaultFullTextAttrs.TryGetValue((entityPrefix).ToLowerInvariant(), out result))
                        Logging.LogItem(LogItemTypes.Information, "GetFullTextAttributes", null, "Default entity prefix not found: " + entityPrefix, null);
                }
                else
                {
                    // With attributes from the database and no prefix, the full names are returned
                    // with their prefixes, whatever includePrefix says.
                    if (isEmpty) return allAttrs;
                    List<string> items = new List<string>();
                    for (int i = 0; i < allAttrs.Count; i++)
                    {
                        string attr = allAttrs[i];
                        // The dot is part of the match, so prefix "Goods" keeps "Goods.Name" but
                        // not "GoodsGroup.Name"; comparison ignores case.
                        if (!attr.StartsWith(entityPrefix + ".", StringComparison.CurrentCultureIgnoreCase)) continue;
                        // Example: for prefix "Ticket", "Ticket.Subject" is kept whole with
                        // includePrefix, or cut to "Subject" by skipping Length + 1 characters
                        // without it.
                        if (includePrefix) items.Add(attr);
                        else items.Add(attr.Substring(entityPrefix.Length + 1));
                    }
                    result = items.ToArray();
                }
                return result;
            }

            /// <summary>
            /// Uses the variant in which an attribute with no matching flag is left out.
            /// </summary>
            public static IList<string> GetFullTextAttrsByFlags(string flagsString)
            {
                return GetFullTextAttrsByFlags(null, flagsString);
            }
            /// <summary>
            /// Uses the variant in which an attribute with no matching flag is kept.
            /// </summary>
            public static IList<string> GetFullTextAttributesByFlags(string flagsString)
            {
                return GetFullTextAttributesByFlags(null, flagsString);
            }
            /// <summary>
            /// Flags are positional per group: the i-th "g." flag decides the i-th Goods attribute
            /// in allAttrs order, and its third character must be "1" to select it. Example: flags
            /// "g.1,g.0" with Goods.Name, Goods.Code, GoodsGroup.Name gives Goods.Name and
            /// GoodsGroup.Name, the third being kept because it has no flag.
            /// </summary>
            public static IList<string> GetFullTextAttributesByFlags(IList<string> allAttrs, string flagsString)
            {
                // Full names with prefixes are needed because the groups below are picked by
                // prefix.
                if (allAttrs == null) allAttrs = GetFullTextAttributes(null, true);
                // No flags means no filtering, so the whole list comes back; the null or empty
                // list is passed through as is.
                if (string.IsNullOrEmpty(flagsString) || allAttrs == null || allAttrs.Count == 0) return allAttrs;
                List<string> result = new List<string>();
                var flagParts = flagsString.Split(',');                                                
                // goods                
                var flags = flagParts.Where(x => x.StartsWith("g.")).ToArray();
                // Prefix tests here are case-sensitive, and attributes outside these goods,
                // ticket, post and function groups never reach the result.
                var attrs = allAttrs.Where(x => x.StartsWith("Goods.") || x.StartsWith("GoodsAttachment.") || x.StartsWith("GoodsGroup.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];
                    // default first flag is '1' (if there are no flags)
                    if (flags.Length < i + 1 || flags[i].Substring(2, 1) == "1")
                    {
                        result.Add(attr);
                    }                    
                }
                // tickets
                flags = flagParts.Where(x => x.StartsWith("t.")).ToArray();
                // Same positional rule for tickets, counted from zero again within this group.
                attrs = allAttrs.Where(x => x.StartsWith("Ticket.") || x.StartsWith("TicketDesc.") || x.StartsWith("TicketAttachment.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];
                    if (flags.Length < i + 1 || flags[i].Substring(2, 1) == "1")
                    {
                        result.Add(attr);
                    }                    
                }
                // posts
                flags = flagParts.Where(x => x.StartsWith("p.")).ToArray();
                // Same positional rule for posts.
                attrs = allAttrs.Where(x => x.StartsWith("Post.") || x.StartsWith("PostAttachment.") || x.StartsWith("PostGroup.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];
                    if (flags.Length < i + 1 || flags[i].Substring(2, 1) == "1")
                    {
                        result.Add(attr);
                    }
                }
                // functions
                string funFlags = flagParts.Where(x => x.StartsWith("f.")).SingleOrDefault();
                // Functions take one flag for the whole group; SingleOrDefault throws if the
                // string holds two "f." parts, and only the exact text "f.1" adds them.
                if (funFlags == "f.1")
                {
                    attrs = allAttrs.Where(x => x.StartsWith("Function.")).ToArray();
                    result.AddRange(attrs);
                }

                return result;
            }
            /// <summary>
            /// Same grouping as GetFullTextAttributesByFlags, but an attribute whose position has
            /// no flag is dropped. Example: "g.1,g.0" with three goods attributes gives only the
            /// first.
            /// </summary>
            public static IList<string> GetFullTextAttrsByFlags(IList<string> allAttrs, string flagsString)
            {
                if (allAttrs == null) allAttrs = GetFullTextAttributes(null, true);
                if (string.IsNullOrEmpty(flagsString) || allAttrs == null || allAttrs.Count == 0) return allAttrs;
                List<string> result = new List<string>();
                var flagParts = flagsString.Split(',');
                // goods
                var flags = flagParts.Where(x => x.StartsWith("g.")).ToArray();
                var attrs = allAttrs.Where(x => x.StartsWith("Goods.") || x.StartsWith("GoodsAttachment.") || x.StartsWith("GoodsGroup.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];                                        
                    // flags.Length > i makes a missing flag count as off.
                    if (flags.Length > i && flags[i].Substring(2, 1) == "1") 
                    {
                        result.Add(attr);
                    }
                }
                // tickets
                flags = flagParts.Where(x => x.StartsWith("t.")).ToArray();
                attrs = allAttrs.Where(x => x.StartsWith("Ticket.") || x.StartsWith("TicketDesc.") || x.StartsWith("TicketAttachment.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];
                    if (flags.Length > i && flags[i].Substring(2, 1) == "1") 
                    {
                        result.Add(attr);
                    }
                }
                // posts
                flags = flagParts.Where(x => x.StartsWith("p.")).ToArray();
                attrs = allAttrs.Where(x => x.StartsWith("Post.") || x.StartsWith("PostAttachment.") || x.StartsWith("PostGroup.")).ToArray();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string attr = attrs[i];                    
                    if (flags.Length > i && flags[i].Substring(2, 1) == "1") 
                    {
                        result.Add(attr);
                    }
                }
                // functions
                string funFlags = flagParts.Where(x => x.StartsWith("f.")).SingleOrDefault();
                if (funFlags == "f.1")
                {
                    attrs = allAttrs.Where(x => x.StartsWith("Function.")).ToArray();
                    result.AddRange(attrs);
                }
                return result;
            }

            /// <summary>
            /// Passes no extra query parameters.
            /// </summary>
            public static void checkSpecialRedirect(string value, string qiShopAction)
            {
                checkSpecialRedirect(value, qiShopAction, null);
            }
            /// <summary>
            /// Inteligent redirect from search field text on home page. 
            /// Result could be a concrete record (i.e. based on CO, PO number, INvoice number, etc.)
            /// </summary>
            /// <param name="value"></param>
            public static void checkSpecialRedirect(string value, string qiShopAction, string otherParams)
            {
                // Only a four-character value beginning "COM" in any case, whose fourth character
                // is a digit, triggers a redirect; anything else returns without action. Example:
                // "com7" redirects to ~/Default?QIShopAction=...&FullText=com7.
                if (string.IsNullOrEmpty(value)) return;                
                // CO (order)
                if (value.Length == 4 && value.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
                {
                    string valPart = value.Substring(3);
                    if (char.IsDigit(valPart[0]))
                    {
                        // UseShortUrls chooses between the extensionless route and Default.aspx;
                        // the action is form-encoded and the search text is escaped by
                        // EncodeSearchString.
                        string url = Settings.UseShortUrls ?
                            string.Format("~/Default?QIShopAction={0}&FullText={1}", System.Web.HttpUtility.UrlEncode(qiShopAction) , EncodeSearchString(value))
                            : string.Format("~/Default.aspx?QIShopAction={0}&FullText={1}", System.Web.HttpUtility.UrlEncode(qiShopAction), EncodeSearchString(value));
                        // otherParams is appended as given, so the caller must pass it already
                        // encoded and without a leading "&".
                        if (!string.IsNullOrEmpty(otherParams)) url = url + "&" + otherParams;                        
                        HttpCallContext.Current.Response.Redirect(url);
                    }
                }
            }

            /// <summary>
            /// Uri.EscapeDataString percent-encodes every reserved character, so a space becomes
            /// %20 rather than "+".
            /// </summary>
            public static string EncodeSearchString(string text)
            {
                return Uri.EscapeDataString(text);                
            }

            /// <summary>
            /// Sets the search condition.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="entityPrefix">The entity prefix.</param>
            /// <param name="condition">The condition.</param>
            /// <param name="textToSearch">The text to search.</param>
            /// <param name="attributesFlags">The attributes flags.</param>
            /// <returns></returns>
            public static Condition SetSearchCondition<T>(string entityPrefix, Condition condition, string textToSearch, string attributesFlags, bool joinConditions, out IList<QIObjectID> IDList) where T : IEntity
            {
                // Without includePrefix the names come back with the entity prefix stripped, the
                // form the provider overload receives.
                IList<string> attrs = GetFullTextAttributes(entityPrefix);
                return SetSearchCondition<T>(attrs, condition, textToSearch, attributesFlags, joinConditions, out IDList);
            }
            /// <summary>
            /// Sets the search condition.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="attrs">The attributes to search.</param>
            /// <param name="condition">The condition.</param>
            /// <param name="textToSearch">The text to search.</param>
            /// <param name="attributesFlags">The attributes flags.</param>
            /// <returns></returns>
            public static Condition SetSearchCondition<T>(IList<string> attrs, Condition condition, string textToSearch, 
                string attributesFlags, bool joinConditions, out IList<QIObjectID> IDList) where T : IEntity
            {
                // IDList stays null unless the provider returns keys, so callers must check for
                // null before reading it.
                IDList = null;
                // Empty search text, no registered provider for T, or no selected attributes all
                // return the incoming condition unchanged.
                if (!string.IsNullOrEmpty(textToSearch))
                {
                    IQIEntitySearchProvider<T> provider = PortalController.GetService<IQIEntitySearchProvider<T>>();
                    if (provider != null)
                    {
                        Condition searchCond = null;
                        IList<string> attributes = new List<string>();
                        
                        // remember flags in ticket and persist for the user
                        string flags = attributesFlags;
                        if (!string.IsNullOrEmpty(flags))
                        {
                            // The flags are kept on the ticket and also stored per user through
                            // IPortalPersistence when that service exists.
                            PortalController.GetTicket().Items["System.FullTextAttrs"] = flags;     // for later session acquiring in past and future
                            
                            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                            if (persistence != null)
                            {
                                persistence.Set("SearchFullTextAttrs", null, PortalController.User.CurrentUserId, flags);
                            }
                        }
                        
                        // get attributes described by flags                    
                        bool[] boolFlags = TELVINIA.Utils.Tools.StringFlagsToBool(flags, ",", attrs.Count, true);
                        for (int i = 0; i < attrs.Count; i++) 
                        {
                            if (boolFlags[i]) attributes.Add(attrs[i]);
                        }

                        if (attributes.Count != 0)
                        {
                            // workaround for FENDANIA Catalog so fulltext supports case-insensitive version
                            textToSearch = textToSearch.Replace(" and ", " AND ").Replace(" or ", " OR ").Replace(" not ", " NOT ");

                            try
                            {
                                int maxResults;
                                // The MaxResults setting falls back to 1000 when it is missing or
                                // not a number.
                                if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("FullText", "MaxResults", "1000"), out maxResults))
                                    maxResults = 1000;
                                // The provider returns the matching keys and, through searchCond,
                                // a Condition restricting the query to them.
                                var keys = provider.Search(textToSearch, attributes, maxResults, out searchCond);
                                if (keys != null)
                                {
                                    // Key values are wrapped in QIObjectID in the order the
                                    // provider returned them.
                                    IDList = new List<QIObjectID>();
                                    for (int i = 0; i < keys.Count; i++)
                                    {
                                        var key = keys[i];
                                        IDList.Add(new QIObjectID(key.KeyValue));
                                    }
                                }                                
                                // A null searchCond turns into a NonMatchingCondition, so the
                                // query then returns no rows even if a condition was passed in.
                                if (searchCond == null) condition = new NonMatchingCondition();
                                else
                                {
                                    // An existing condition is combined with AND, so the search
                                    // can only narrow it.
                                    if (condition == null) condition = searchCond;
                                    else condition = condition.And(searchCond);
                                }
                            }
                            catch (SearchQueryException)
                            {
                                // A query the provider rejects yields no results instead of an
                                // exception.
                                condition = new NonMatchingCondition();
                            }
                        }
                    }
                }
                return condition;
            }                        

            /// <summary>
            /// Indexes the specified entities. If no entities supplied (enties == null), reindexation of all entities in index is requested.
            /// </summary>
            /// <param name="provider"></param>
            /// <param name="entities"></param>
            public static void Index(IEntitySearchProvider provider, IList<IEntity> entities)
            {
                // A null entity list asks for a full ReIndex; a list indexes just those entities.
                // Each failure waits 60 ms and retries, up to three attempts in all.
                if (provider == null) return;
                int attempt = 0;
                while (true)
                {
                    try
                    {
                        if (entities == null) provider.ReIndex(); else provider.Index(entities);
                    }
                    catch (Exception ex)
                    {
                        attempt++;
                        // On the third failure a partial update falls back to a full ReIndex; if
                        // that also throws, only that error is logged and the earlier exceptions
                        // are dropped.
                        if (attempt == 3)
                        {
                            // giving up, will fail...
                            try
                            {
                                if (entities != null)
                                    provider.ReIndex();
                            }
                            catch (Exception ex2)
                            {
                                Logging.LogItem(LogItemTypes.Error, "QIPortal.Search.Index", null,
                                    "There are problems writing to FullText index (provider: " + provider.GetType().Name + ").\n" + ex2.Message, null);
                            }
                            break;    // don't really need this, but maybe we will never do continue in future... :)
                        }
                        else
                        {
                            // try dificulty to keep transaction alive even when other clients are writing to db
                            Thread.Sleep(60);
                            continue;
                        }
                    }
                    // Reached only after a successful call, ending the retry loop.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Converts a configuration file to a set of instances.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ServiceAggregator<T>
    {
        /// <summary>
        /// Guards the one-time Initialize call in CheckConfig.
        /// </summary>
        private object syncLock = new object();
        /// <summary>
        /// When null, Initialize looks up the definition from this instance's runtime type.
        /// </summary>
        private IEntityDefinition _entityDefinition = null;

        /// <summary>
        /// When null, services named by ServicedInstanceType come from the portal's shared
        /// container.
        /// </summary>
        private IServiceContainer _serviceContainer = null;

        /// <summary>
        /// Leaves both dependencies null so they are resolved from PortalController on first use.
        /// </summary>
        public ServiceAggregator()
        {

        }

        public ServiceAggregator(IServiceContainer serviceContainer, IEntityDefinition entityDefinition)
        {
            _serviceContainer = serviceContainer;
            _entityDefinition = entityDefinition;
        }

        /// <summary>
        /// Collected during Initialize; read only through the Instances array.
        /// </summary>
        private List<T> _instances = new List<T>();
        /// <summary>
        /// Set only after the barrier in Initialize, so a reader who sees true also sees the filled
        /// list.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Starts empty, so Instances returns a zero-length array instead of null when no services
        /// are configured.
        /// </summary>
        private T[] _instancesArr = new T[0];

        /// <summary>
        /// Each Service element either names a Class, created through its public parameterless
        /// constructor, or a ServicedInstanceType, fetched from the container. An element with
        /// neither is skipped, a missing serviced instance throws, and any instance not assignable
        /// to T throws.
        /// </summary>
        protected virtual void Initialize()
        {
            // Returning early on a missing definition or configuration leaves _isInitialized
            // false, so the lookup runs again on the next access.
            if (_entityDefinition == null) _entityDefinition = PortalController.Entity.GetEntityDefinition(this.GetType());
            if (_entityDefinition == null) return;
            XmlElement configNode = PortalController.Entity.GetEntitityDefinitionConfiguration(_entityDefinition) as XmlElement;
            if (configNode == null) return;

            XmlNodeList serviceConfigs = configNode.SelectNodes("./Service");
            for (int i = 0; i < serviceConfigs.Count; i++)
            {
                XmlElement serviceConfig = serviceConfigs[i] as XmlElement;

                Type instanceType = null;
                object instance = null;

                if (serviceConfig.GetAttribute("Class") != "")
                {
                    string className = serviceConfig.GetAttribute("Class");
                    instanceType = TypeResolver.CommonTypeResolver.GetType(className);                    
                    instance = Activator.CreateInstance(instanceType);
                }
                else if (serviceConfig.GetAttribute("ServicedInstanceType") != "")
                {
                    object servicedInstance = (_serviceContainer ?? PortalController.GetServiceContainer()).GetService(
                        TypeResolver.CommonTypeResolver.GetType(serviceConfig.GetAttribute("ServicedInstanceType"))
                        );
                    if (servicedInstance == null)
                        throw new Exception("ServiceAggregator init - Cannot find serviced instance of type " + serviceConfig.GetAttribute("ServicedInstanceType") +
                            ". Definition: " + serviceConfig.OuterXml);
                    instanceType = servicedInstance.GetType();
                    instance = servicedInstance;
                }

                if (instance != null)
                {
                    if (!(instance is T)) throw new Exception(String.Format("Type \"{0}\" is not inherited of type \"{1}\".", instanceType.FullName, typeof(T).FullName));

                    _instances.Add((T)instance);
                }
            }
            // The barrier keeps the writes to _instances ahead of the flag write, so another
            // thread that sees the flag set does not read a partly built list.
            Thread.MemoryBarrier();
            _isInitialized = true;
        }

        /// <summary>
        /// Reads the flag without locking on the common path and takes the lock only while it is
        /// still false.
        /// </summary>
        private void CheckConfig()
        {
            bool isInit = _isInitialized;
            Thread.MemoryBarrier();
            if (!isInit)
            {
                lock (syncLock)
                {
                    Initialize();
                }
            }
        }

        /// <summary>
        /// The array is built from the list once it has items and is reused after that.
        /// </summary>
        protected T[] Instances
        {
            get
            {
                CheckConfig();
                // The length checks keep an empty result from being cached, so the array is filled
                // once _instances has entries.
                if (_isInitialized && _instancesArr.Length == 0 && _instances.Count > 0) _instancesArr = _instances.ToArray();
                return _instancesArr;
            }
        }
    }
}
