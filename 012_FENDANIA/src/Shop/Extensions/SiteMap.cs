/*
 * Builds an XML sitemap file that lists URLs for product groups, goods, publish posts, publish
 * post groups and functions open to anonymous users. Settings come from a configuration XML
 * section that initialize reads at construction and again on each config-initialized event. Sync
 * request and sync status events for the configured synchronization names arm a one-shot timer;
 * after StartDelay the timer calls doGenerate, which runs createXmlData on the timer thread.
 * CreateXmlData runs the same build on a new thread and waits for it. The output goes to a "_tmp"
 * file first and is then copied over the target. _sync guards the timer and the _isGenerating
 * flag, so only one build gets past the start check at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Publish;
using TELVINIA.Web;
using TELVINIA.Utils.Web;
using System.Web.Hosting;
using FENDANIA.Portal.Controls;
using System.Web.UI;
using System.Globalization;
using ProcessStatus = FENDANIA.Portal.ProcessStatus;

namespace FENDANIA.Shop.Extensions
{
    /// <summary>
    /// Implements IDisposable so the event handlers registered by the constructor and initialize
    /// can be removed.
    /// </summary>
    public class SiteMap : IDisposable
    {
        /// <summary>
        /// Set to true just before each check that decides whether initialize runs.
        /// </summary>
        private bool _isAllowed = false;

        /// <summary>
        /// Lock object for _timer and _isGenerating; every dispose-and-recreate of the timer and
        /// every change to the flag goes through it.
        /// </summary>
        private object _sync = new object();

        private const string CONFIGTYPE = "FENDANIA.Shop.Extensions.SiteMap";
        private const string LASTMOD_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// App-relative path resolved with HostingEnvironment.MapPath. The temporary file is this
        /// path with "_tmp" appended, for example "~/SiteMap.xml_tmp".
        /// </summary>
        private string _outputPath = "~/SiteMap.xml";
        /// <summary>
        /// Milliseconds. The StartDelay attribute is given in seconds and multiplied by 1000, so
        /// "45" becomes 45000.
        /// </summary>
        private int _startDelay = 30 * 1000;
        private bool _includeGroups = true;
        private string _appRoot = null;
        private string _imagesSearchCode = null;

        /// <summary>
        /// Call context captured at the latest matching sync request. createXmlData uses it,
        /// falling back to _initContext, only when no application root is known.
        /// </summary>
        private System.Web.HttpContext _context = null;
        private System.Web.HttpContext _initContext = null;
        /// <summary>
        /// Names of the synchronizations whose request and finish events trigger a rebuild.
        /// </summary>
        private List<string> _synchronizations = new List<string>();
        /// <summary>
        /// Each tuple is (element name, value, format). A value that starts with "Goods." is read
        /// from the product; any other value is written as a literal.
        /// </summary>
        private List<(string, string, string)> _attributes = null;
        /// <summary>
        /// Queue order number of the last matching sync request; -1 means no request is pending.
        /// </summary>
        private int _lastQueueOrderNumber = -1;
        private int _currentOrderNumber = -1;
        /// <summary>
        /// One-shot timer: it is created with period 0, so it fires once after _startDelay.
        /// </summary>
        private System.Threading.Timer _timer = null;
        private bool _isGenerating = false;
        private bool _isInitialized = false;
        /// <summary>
        /// Holds CategoryTree.StartLevel converted to a zero-based value.
        /// </summary>
        private int _startLevel = 0;
        private bool _includeImages = false;
        /// <summary>
        /// Snapshot of the eShop values for the names listed under ConfigItems. A later snapshot
        /// that differs from this one schedules a rebuild.
        /// </summary>
        private Dictionary<string, string> _configItems = new Dictionary<string, string>();


        public SiteMap()
        {
            // Captured before initialize so a context is available even if no sync request is ever
            // seen.
            _initContext = HttpCallContext.Current; 
            _appRoot = TELVINIA.Web.Utils.GetApplicationRoot();
            _isAllowed = true;
            if (_isAllowed) initialize();

            // A non-numeric value gives 0. Positive values are made zero-based: "3" becomes 2, and
            // "0" stays 0.
            if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.StartLevel", "0"), out _startLevel)) _startLevel = 0;                
            else if (_startLevel > 0) _startLevel--;

            // Lets configuration reloads reread the settings through onConfigInitialized.
            PortalController.Events.AddHandler<IConfigManagerInitializedEvent>(onConfigInitialized);
        }

        /// <summary>
        /// Rereads the start level and settings after the configuration manager reinitializes.
        /// </summary>
        private void onConfigInitialized(IConfigManagerInitializedEvent appEvent)
        {
            if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.StartLevel", "0"), out _startLevel)) _startLevel = 0;
            else if (_startLevel > 0) _startLevel--;

            _isAllowed = true;
            // _isAllowed has just been set, so initialize runs and the method returns. The handler
            // removal below runs only when _isAllowed is false.
            if (_isAllowed) { initialize(); return; }
            PortalController.Events.RemoveHandler<ISyncRequestEvent>(onSyncRequest);
            PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(onSyncFinished);
            _isInitialized = false;
        }

        /// <summary>
        /// Reads the settings section. A second call replaces the synchronization list and the
        /// config snapshot, and may schedule a rebuild.
        /// </summary>
        private void initialize()
        {
            var qic = PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager;

            System.Xml.XmlElement sec = null;
            if (qic != null)
            {
                // A user-level section takes precedence; the general section is used only when no
                // user section exists.
                sec = qic.GetUserConfiguration(CONFIGTYPE) as System.Xml.XmlElement;
                if (sec == null) {                     
                    sec = qic.GetConfiguration(CONFIGTYPE) as System.Xml.XmlElement;
                }                         
            }
            
            if (sec != null)
            {
                string outputPath = sec.GetAttribute("OutputPath");
                if (!string.IsNullOrEmpty(outputPath)) _outputPath = outputPath;

                string delay = sec.GetAttribute("StartDelay");
                // int.Parse throws on a non-numeric value, and the exception leaves initialize and
                // reaches the constructor or the event caller.
                if (!string.IsNullOrEmpty(delay)) _startDelay = int.Parse(delay) * 1000;

                string includeGrps = sec.GetAttribute("IncludeGroups");
                if (!string.IsNullOrEmpty(includeGrps)) _includeGroups = Tools.StringToBool(includeGrps);

                string includeImgs = sec.GetAttribute("IncludeImages");
                if (!string.IsNullOrEmpty(includeImgs))
                {
                    _includeImages = Tools.StringToBool(includeImgs);
                    if (_includeImages)
                    {
                        // If the attribute is absent the search code defaults to "MainPicture". If
                        // it is present but empty, the empty value is kept.
                        if (sec.HasAttribute("ImagesSearchCode")) _imagesSearchCode = sec.GetAttribute("ImagesSearchCode");
                        else _imagesSearchCode = "MainPicture";
                    }
                }
                                                                        
                // Cleared so a reread replaces the list instead of adding to it.
                _synchronizations.Clear();                            
                // The Synchronizations and Attributes child elements are used without a null
                // check, so the section must contain both.
                var nl = sec["Synchronizations"].GetElementsByTagName("Synchronization");
                for (int i = 0; i < nl.Count; i++)
                {
                    var xe = nl[i] as System.Xml.XmlElement;
                    _synchronizations.Add(xe.GetAttribute("Name"));
                }

                nl = sec["Attributes"].GetElementsByTagName("Attribute");
                if (nl != null && nl.Count > 0)
                {
                    // The list is replaced only when Attribute elements exist; otherwise the
                    // previous list, or null, stays in place.
                    _attributes = new List<ValueTuple<string, string, string>>();
                    for (int i = 0; i < nl.Count; i++)
                    {
                        var xe = nl[i] as System.Xml.XmlElement;
                        _attributes.Add(new ValueTuple<string, string, string>(xe.GetAttribute("Name"), xe.GetAttribute("Value"), xe.GetAttribute("Format")));
                    }
                }

                Dictionary<string, string> newItems = new Dictionary<string, string>();
                System.Xml.XmlElement items = sec["ConfigItems"];
                if (items != null)
                {
                    nl = items.GetElementsByTagName("Item");
                    if (nl != null && nl.Count > 0)
                    {                        
                        for (int i = 0; i < nl.Count; i++)
                        {
                            var xe = nl[i] as System.Xml.XmlElement;
                            string name = xe.GetAttribute("Name");
                            // Dictionary.Add throws if two Item elements share a Name.
                            newItems.Add(name, PortalController.Configuration.GetConfigurationValue("eShop", name));
                        }
                    }
                }


                bool isChanged = false;
                // On the first load, or while the snapshot is empty, the new values are only
                // stored and no rebuild is scheduled.
                if (_configItems.Count == 0) _configItems = newItems;
                else
                {
                    // Counts differ means changed. With equal counts, any missing key or different
                    // value also counts as a change; for example {A=1,B=2} against {A=1,B=3} is a
                    // change.
                    if (newItems.Count != _configItems.Count) isChanged = true;
                    else
                    {
                        foreach (var kv in newItems)
                        {
                            if (!_configItems.ContainsKey(kv.Key) || _configItems[kv.Key] != kv.Value) { isChanged = true; break; }                            
                        }
                    }

                    if (isChanged)
                    {
                        _configItems = newItems;
                        lock (_sync)
                        {
                            if (_timer != null)
                            {
                                _timer.Dispose();
                                _timer = null;
                            }

                            // Schedules a rebuild after the start delay. Resetting
                            // _lastQueueOrderNumber means an earlier sync request no longer
                            // matches by order number.
                            _timer = new System.Threading.Timer(doGenerate, null, _startDelay, 0);
                            _lastQueueOrderNumber = -1;
                            
                        }
                    }
                }
            }

            // Handlers are added only on the first initialize, so repeated config reloads do not
            // register them twice.
            if (!_isInitialized)
            {
                PortalController.Events.AddHandler<ISyncRequestEvent>(onSyncRequest);
                PortalController.Events.AddHandler<ISyncStatusChangedEvent>(onSyncFinished);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// For a configured synchronization, records the request's queue number and cancels any
        /// scheduled build, so generation waits until that sync finishes.
        /// </summary>
        private void onSyncRequest(ISyncRequestEvent srEvent)
        {            
            if (checkConfig() == 0) return;
            try
            {               
                if (srEvent == null) return;
                if (_synchronizations.IndexOf(srEvent.Name) == -1) return;

                // The matching finish event is recognised by this number in onSyncFinished.
                _lastQueueOrderNumber = srEvent.QueueOrderNumber;

                lock (_sync)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }

                // Stored for createXmlData, which applies it when no application root is
                // configured.
                _context = HttpCallContext.Current;
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "Shop.SiteMap");
            }
        }
                
        private int checkConfig()
        {
            // Returns 1, so the "== 0" guards in the event handlers never return early.
            return 1;
        }

        /// <summary>
        /// Starts a delayed rebuild when the awaited sync finishes.
        /// </summary>
        private void onSyncFinished(ISyncStatusChangedEvent sscEvent)
        {
            if (checkConfig() == 0) return;
                        
            try
            {                
                if (sscEvent != null)
                {                                        
                    // With a recorded request, only a matching order number matches: recorded 17
                    // and an event with 17 match, while an event with 18 does not, and no name
                    // fallback is tried. With no recorded request (-1), the event matches by
                    // synchronization name.
                    var isMatch = _lastQueueOrderNumber != -1 && ((ISyncEvent)sscEvent).OrderNumber == _lastQueueOrderNumber;
                    if (!isMatch && _lastQueueOrderNumber == -1) isMatch = _synchronizations.IndexOf(((ISyncEvent)sscEvent).SyncName) > -1;
                    if (isMatch) 
                    {
                        // Clears the pending number on any matching status, so only the first
                        // matching event for a request is treated as a match.
                        _currentOrderNumber = _lastQueueOrderNumber;
                        _lastQueueOrderNumber = -1;
                        // Only the Finished status arms the timer; other statuses of a matching
                        // event just clear the pending request.
                        if (sscEvent.ProcessStatus == ProcessStatus.Finished)
                        {
                            lock (_sync)
                            {
                                if (_timer != null)
                                {
                                    _timer.Dispose();
                                    _timer = null;
                                }
                            }
                            _timer = new System.Threading.Timer(doGenerate, null, _startDelay, 0);
                        }
                    }
                    else if (sscEvent.ProcessStatus < ProcessStatus.Finished) 
                    { 
                        if (_isGenerating) 
                        { 
                            while (_isGenerating)  
                            { 
                                Thread.Yield();                                
                            } 
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "Shop.SiteMap");
            }
        }

        /// <summary>
        /// Timer callback; runs on a thread-pool thread.
        /// </summary>
        private void doGenerate(object state)
        {
            lock (_sync)
            {
                // A build already running makes this callback return without doing anything.
                if (_isGenerating) return;                
            }

            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.Name = "QIPortal.SystemThread.SiteMap";
            // Sets the culture, thread name and super-admin flag on the timer thread before any
            // entity queries run.
            PortalController.Security.IsSuperAdminThread = true;

            try
            {                              
                lock (_sync)
                {
                    // Null means a sync request or an earlier callback already cleared the timer,
                    // so this call exits without building.
                    if (_timer == null) return;
                    _timer.Dispose();
                    _timer = null;
                }

                createXmlData();
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "Shop.SiteMap");
            }    
        }

        /// <summary>
        /// Runs the build on a new thread so the culture, name and super-admin flag are set on that
        /// thread rather than the caller's. Join blocks the caller until the build ends.
        /// </summary>
        public void CreateXmlData()
        {
            checkConfig();

            var t = new System.Threading.Thread(createXmlDataThread);
            t.Start();
            t.Join();
        }

        private void createXmlDataThread()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.Name = "QIPortal.SystemThread.SiteMap";
            PortalController.Security.IsSuperAdminThread = true;
            createXmlData();
        }


        /// <summary>
        /// Writes the whole sitemap. The _isGenerating check under _sync makes a concurrent call
        /// return at once.
        /// </summary>
        protected virtual void createXmlData()
        {
            try
            {
                lock (_sync)
                {
                    if (_isGenerating) return;
                    _isGenerating = true;
                }

                // The configured ApplicationRoot wins over the root captured in the constructor.
                // The root is put in the thread's "ApplicationRoot" named data slot for link
                // building on this thread.
                string appRoot = PortalController.Configuration.GetConfigurationValue(null, "ApplicationRoot");
                if (string.IsNullOrEmpty(appRoot)) appRoot = _appRoot;
                if (!string.IsNullOrEmpty(appRoot))
                {
                    System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("ApplicationRoot"), appRoot);
                }
                else
                {
                    var context = _context;
                    if (context == null) context = _initContext;
                    // Used only when neither root is available. It sets the last sync request's
                    // context, or the construction-time context, as the current call context.
                    if (context != null) HttpCallContext.Current = context;
                }

                try
                {
                    // Writes to the temporary file, so the live sitemap is replaced only after the
                    // whole document has been written.
                    using (XmlTextWriter xtw = new XmlTextWriter(HostingEnvironment.MapPath(_outputPath + "_tmp"), System.Text.Encoding.UTF8))
                    {
                        xtw.Formatting = Formatting.Indented;
                        xtw.IndentChar = '\t';
                        xtw.Indentation = 1;
                        xtw.WriteStartDocument();

                        xtw.WriteStartElement("urlset");
                        xtw.WriteAttributeString("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
                        // The image namespace is declared only when image entries can appear in
                        // goods URLs.
                        if (_includeImages) xtw.WriteAttributeString("xmlns:image", "http://www.google.com/schemas/sitemap-image/1.1");                                                                        

                        #region Categories                                               
                        // Sections are written in this fixed order: groups, goods, posts, post
                        // groups, functions.
                        createGroupsData(xtw);
                        #endregion                                               
                        
                        #region Goods
                        createGoodsData(xtw);
                        #endregion  

                        #region PublishPost
                        createPublishPostData(xtw);
                        #endregion  

                        #region PublishPostGroup
                        createPublishPostGroupData(xtw);
                        #endregion  

                        #region Functions
                        createFunctionsData(xtw);
                        #endregion  

                        xtw.WriteEndElement();
                        xtw.WriteEndDocument();
                    }

                    // Copies over the target with overwrite and then removes the temporary file.
                    System.IO.File.Copy(HostingEnvironment.MapPath(_outputPath + "_tmp"), HostingEnvironment.MapPath(_outputPath), true);
                    System.IO.File.Delete(HostingEnvironment.MapPath(_outputPath + "_tmp"));

                    // Resets the static siteMapHash on QIUserControl once the new file is in
                    // place.
                    QIUserControl.siteMapHash = null;
                }
                catch (Exception ex)
                {
                    // Write or copy errors are logged and swallowed; the existing sitemap stays as
                    // it was if the copy did not run.
                    PortalController.Logging.LogException(ex, "Shop.SiteMap");
                }

            }
            finally
            {
                lock (_sync)
                {
                    _isGenerating = false;
                }
            }
        }

        /// <summary>
        /// Writes one url element per group when groups are enabled. Each loc is ApplicationPath
        /// plus the group link, and no lastmod is written.
        /// </summary>
        private void createGroupsData(XmlTextWriter xtw)
        {
            if (_includeGroups)
            {                
                var gp = ShopController.GoodsGroups.Controller;
                if (gp != null && gp.AllGroups != null)
                {
                    for (int i = 0; i < gp.AllGroups.Length; i++)
                    {
                        IQIGoodsGroup grp = gp.AllGroups[i];
                        xtw.WriteStartElement("url");
                        xtw.WriteElementString("loc", PortalController.Settings.ApplicationPath + ShopUtils.CreateGroupLink(grp, false));
                        xtw.WriteEndElement();
                    }
                }                    
            }
        }

        /// <summary>
        /// Pages through goods 100 at a time. The query filters on material or service goods type
        /// and on DisplayInLists equal to 1, joined through the Or and And calls.
        /// </summary>
        private void createGoodsData(XmlTextWriter xtw)
        {
            var paged = EntityHelper.GetEntityFactory<IGoods>() as IPagingFactory;
            (paged as IEntityFactory).UserParams["NoRepresentativeJoin"] = "1";
            Condition cond = new SqlEntityCondition("GoodsType", GoodsType.Material, ComparsionOperator.Equals).
                Or("GoodsType", GoodsType.Service, ComparsionOperator.Equals);
            cond = cond.And("DisplayInLists", 1, ComparsionOperator.Equals);

            // Page numbers start at 1.
            int i = 1;
            var goods = paged.GetEntitiesOnPage<IGoods>(cond, null, i, 100);
            while (goods != null)
            {
                int k = 0;
                foreach (IGoods g0 in goods)
                {
                    var g = g0 as IQIGoods;
                    xtw.WriteStartElement("url");
                    xtw.WriteElementString("loc", ShopUtils.CreateDetailLink(g, null));
                    if (_attributes != null)
                    {
                        // The children of each url come in this order: loc, literal attributes,
                        // images, lastmod, then the "Goods." attributes.
                        foreach (var attr in _attributes)
                        {
                            if (string.IsNullOrEmpty(attr.Item1)) continue;
                            var val = attr.Item2;
                            if (!val.StartsWith("Goods.", StringComparison.InvariantCultureIgnoreCase)) xtw.WriteElementString(attr.Item1, val);
                        }
                    }

                    if (_includeImages)
                    {
                        // Builds an attachment token for the configured search code. Substring
                        // removes the surrounding brackets before parsing, so "[X]" becomes "X".
                        var src = $"[Attachment::SearchCode={_imagesSearchCode}::DisplayType=ImageUrl::XmlSafe=1]";
                        var tkn = new TokenInfo(src, TextTemplateController.ParseToken(src.Substring(1, src.Length - 2)), null, null, null);
                        tkn.AddEntity("Goods", g);
                        var lit = ShopController.Goods.GetGoodsAttachment(g, tkn.GetPropertyValue("SearchCode"), tkn);

                        if (lit != null)
                        {
                            var lts = new List<LiteralControl>();
                            // The attachment is either a single literal or a control tree. Each
                            // LiteralControl found becomes an image:loc entry.
                            if (lit is LiteralControl) lts.Add(lit as LiteralControl);
                            else TELVINIA.Web.Utils.FindControlsByType<LiteralControl>(lit, lts, true);
                            foreach (var l in lts)
                            {                                
                                xtw.WriteStartElement("image:image");
                                xtw.WriteElementString("image:loc", l.Text);
                                xtw.WriteEndElement();
                            }                                
                        }
                    }

                    // Last update converted to UTC and written as a date only.
                    xtw.WriteElementString("lastmod", ((IQIEntity)g).LastUpdate.ToUniversalTime().ToString(LASTMOD_FORMAT));

                    if (_attributes != null)
                    {
                        foreach (var attr in _attributes)
                        {
                            var val = attr.Item2;
                            if (val.StartsWith("Goods.", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Substring(6) removes the "Goods." prefix, so "Goods.Price" reads
                                // the product's "Price" value. A null value writes no element.
                                var v = ((IQIGoods)g)[val.Substring(6)];
                                if (v != null)
                                {
                                    // The format is applied only to IFormattable values. The null
                                    // provider makes ToString use the thread's current culture.
                                    if (!string.IsNullOrEmpty(attr.Item3) && v is IFormattable)
                                    { 
                                        xtw.WriteElementString(attr.Item1, ((IFormattable)v).ToString(attr.Item3, null));
                                    }
                                    else
                                    {
                                        xtw.WriteElementString(attr.Item1, v.ToString());
                                    }
                                }
                            }
                        }
                    }

                    xtw.WriteEndElement();
                    k++;
                }

                // A page with fewer than 100 items is the last one. For 250 goods, pages of 100,
                // 100 and 50 are written and the third ends the loop. For exactly 200 goods a
                // third page is fetched, and the loop ends when it is empty or null.
                if (k < 100) return;
                i++;
                goods = paged.GetEntitiesOnPage<IGoods>(cond, null, i, 100);
                // Yields the thread after each even-numbered page fetch to spread the load.
                if (goods != null && (i % 2) == 0)
                {
                    Thread.Yield();
                }
            }
        }

        /// <summary>
        /// Writes publish posts in pages of 100. The same factory supplies the conditions through
        /// SetAllConditions(null, true), and the posts groups controller builds the links.
        /// </summary>
        private void createPublishPostData(XmlTextWriter xtw)
        {
            var paged = EntityHelper.GetEntityFactory<IQIPublishPost>() as IPagingFactory;

            var criteria = EntityHelper.GetEntityFactory<IQIPublishPost>() as IQIPublishPostSQLFactory;            
            var gc = PortalController.GetService<IQIPublishPostGroupsController>();

            int i = 1;
            var posts = paged.GetEntitiesOnPage<IQIPublishPost>(criteria.SetAllConditions(null, true), null, i, 100);
            while (posts != null)
            {
                int k = 0;
                foreach (var p0 in posts)
                {
                    var p = p0 as IQIPublishPost;
                    xtw.WriteStartElement("url");
                    xtw.WriteElementString("loc", gc.CreateDetailLink(p));
                    xtw.WriteElementString("lastmod", ((IQIEntity)p).LastUpdate.ToUniversalTime().ToString(LASTMOD_FORMAT)); 

                    xtw.WriteEndElement();
                    k++;
                }

                if (k < 100) return;
                i++;
                posts = paged.GetEntitiesOnPage<IQIPublishPost>(criteria.SetAllConditions(null, true), null, i, 100);
                if (posts != null && (i % 2) == 0)
                {
                    Thread.Yield();
                }
            }
        }

        /// <summary>
        /// Writes all publish post groups in pages of 100; the empty Condition applies no filter.
        /// </summary>
        private void createPublishPostGroupData(XmlTextWriter xtw)
        {
            var paged = EntityHelper.GetEntityFactory<IQIPublishPostGroup>() as IPagingFactory;
            var gc = PortalController.GetService<IQIPublishPostGroupsController>();

            int i = 1;
            var posts = paged.GetEntitiesOnPage<IQIPublishPostGroup>(new Condition(), null, i, 100);
            while (posts != null)
            {
                int k = 0;
                foreach (var p in posts)
                {
                    xtw.WriteStartElement("url");
                    xtw.WriteElementString("loc", gc.CreateGroupLink(p));
                    xtw.WriteElementString("lastmod", ((IQIEntity)p).LastUpdate.ToUniversalTime().ToString(LASTMOD_FORMAT));

                    xtw.WriteEndElement();
                    k++;
                }

                if (k < 100) return;
                i++;
                posts = paged.GetEntitiesOnPage<IQIPublishPostGroup>(new Condition(), null, i, 100);
                if (posts != null && (i % 2) == 0)
                {
                    Thread.Yield();
                }
            }
        }

        /// <summary>
        /// Lists functions that the anonymous user can access, with ProgramType 1 or 2 and
        /// FunctionType 3.
        /// </summary>
        private void createFunctionsData(XmlTextWriter xtw)
        {            
            var funcs = PortalController.Functions.GetFunctions();
            foreach (var f in funcs)
            {
                if (!f.IsAccessible(PortalController.User.AnonymousUser)) continue;
                if (f.ProgramType != 1 && f.ProgramType != 2) continue;
                if (f.FunctionType == 3)
                {
                    xtw.WriteStartElement("url");
                    var url = PortalController.Functions.GetFunctionUrl(f);
                    // Removes the first two characters of the function URL before adding the
                    // ApplicationPath prefix.
                    url = PortalController.Settings.ApplicationPath + url.Substring(2);
                    xtw.WriteElementString("loc", url);
                    xtw.WriteEndElement();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        /// <summary>
        /// Removes all three event handlers. _disposed makes repeat calls do nothing, and both the
        /// Dispose method and the finalizer use this path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                PortalController.Events.RemoveHandler<IConfigManagerInitializedEvent>(onConfigInitialized);
                PortalController.Events.RemoveHandler<ISyncRequestEvent>(onSyncRequest);
                PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(onSyncFinished);

                _disposed = true;
            }
        }

        /// <summary>
        /// Calls Dispose(false), which removes the same handlers as an explicit Dispose.
        /// </summary>
        ~SiteMap()
        {
            Dispose(false);
        }
    }
}
