/*
 * Produces catalogue feed files from templates. Each subdirectory of the templates directory
 * becomes a feed definition, and generation starts from a one-shot timer armed by a configuration
 * change or a finished synchronization, from the StartAt daily schedule, or from startup.
 * Generation pages through goods 100 at a time and appends rendered items to a "_tmp" file per
 * feed. It then writes the footer and copies the file over the final name. `_sync` guards the
 * timers and the single queued follow-up generation, and `_generationFinished` is reset while
 * generation runs so `Stop` and synchronization handlers can wait on it. The page reached is
 * persisted as "LastXmlFeedPage", so `CheckIfFinished` can resume feeds whose temp files survived
 * a restart.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Web.Hosting;
using System.Web;
using System.Web.UI;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using FENDANIA.Portal;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Logging;

using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Data;
using System.Diagnostics;
using TELVINIA.Utils.Xml;

namespace FENDANIA.Shop.Extensions
{
    public class XmlFeed : IDisposable, IRegisteredObject
   {
      /// <summary>
      /// One feed resolved by `getDefinitions` from a template directory plus its optional Feed
      /// configuration element, then consumed by `generateFiles`.
      /// </summary>
      protected class feedDef
      {
         /// <summary>
         /// Header is processed once when the temp file is created, Item once per written goods,
         /// and Footer once when the file is closed.
         /// </summary>
         public TemplateHelper Header;
         public TemplateHelper Item;
         public TemplateHelper Footer;

         /// <summary>
         /// File name only; the output is Dir + Name, and the work file is Dir + Name + "_tmp" in
         /// the same directory.
         /// </summary>
         public string Name;
         public string Dir;
         public IUser User;

         /// <summary>
         /// Feeds are grouped by this value in `CreateXmlData`, and a non-empty name adds its fixed
         /// goods condition on top of the global filter.
         /// </summary>
         public string FilterName;

         public bool IncludeVariants = false;
         public bool IncludeRepresentative = true;
         public bool IncludeSets = false;
			public bool IncludeSetItems = false;

         /// <summary>
         /// Bitmask of triggers this feed accepts: `generateFiles` skips the feed when this value
         /// ANDed with the current reason is zero, while the configuration and synchronization
         /// paths in schedule mode select feeds whose value equals exactly Configuration or
         /// Synchronization.
         /// </summary>
         public GenerationReason GenerationReason = GenerationReason.Any;
      }

      /// <summary>
      /// Flag values combine, and Any is 1|2|4 = 7; the Any reason also bypasses the
      /// timer-ownership check in `DoGenerate`.
      /// </summary>
      [Flags]
      protected enum GenerationReason
      {
         None = 0,
         Configuration = 1,
         Synchronization = 2,
         Timer = 4,
         Any = 7
      }

      /// <summary>
      /// Guards both timers, the Reset/Set of `_generationFinished` and the queued next-generation
      /// fields.
      /// </summary>
      private object _sync = new object();

      /// <summary>
      /// User configuration is preferred over the base configuration; null means all defaults stay
      /// in force.
      /// </summary>
      private XmlElement _configDef = null;

      /// <summary>
      /// Virtual path; a relative Feed OutputDir is appended to it in `getDefinitions`.
      /// </summary>
      private string _outputDir = "~/XmlFeeds/";
      private string _templatesDir = PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "XmlFeedsTemplates/";
      /// <summary>
      /// Milliseconds. The value -1 marks StartAt schedule mode, in which sync and config triggers
      /// use a fixed 30 s delay and only feeds marked for that exact reason.
      /// </summary>
      private int _startDelay = 30 * 1000;
      /// <summary>
      /// Sorted ascending times of day; `_startAtIndex` points at the slot the StartAt timer is
      /// armed for, and -1 means no slot has been chosen yet.
      /// </summary>
      private List<TimeSpan> _startAt = null;
      private int _startAtIndex = -1;

      /// <summary>
      /// HttpContext captured at the latest sync request, restored onto the generating thread only
      /// when no application root is known.
      /// </summary>
      private HttpContext _context = null;
      private HttpContext _initContext = null;

      /// <summary>
      /// Only synchronizations with these names trigger generation.
      /// </summary>
      private List<string> _synchronizations = new List<string>();
      /// <summary>
      /// Order number of a pending sync request, or -1 when none is pending; `onSyncFinished`
      /// matches completion events against it.
      /// </summary>
      private int _lastQueueOrderNumber = -1;
      /// <summary>
      /// Order number of the sync that started the current generation, used as the audit log key.
      /// </summary>
      private int _currentOrderNumber = -1;

      /// <summary>
      /// One-shot timer for config- and sync-triggered runs; `_startAtTimer` is the separate
      /// one-shot for the daily schedule.
      /// </summary>
      private System.Threading.Timer _timer = null;
      private System.Threading.Timer _startAtTimer = null;

      /// <summary>
      /// Signalled while idle and reset for the whole of `CreateXmlData`, so `Stop` and
      /// `onSyncFinished` can block until a run ends.
      /// </summary>
      private ManualResetEventSlim _generationFinished = new ManualResetEventSlim(true);

      /// <summary>
      /// While a run is active, at most one follow-up reason and its feed list is held in the
      /// next-generation fields and run from the `finally` block of `generateFiles`.
      /// </summary>
      private GenerationReason _currentGenerationReason = GenerationReason.None;
      private GenerationReason _nextGenerationReason = GenerationReason.None;
      private List<feedDef> _nextGenerationDefs;

      /// <summary>
      /// Snapshot of watched eShop configuration values, compared on every `initialize` to detect
      /// changes.
      /// </summary>
      private Dictionary<string, string> _configItems = new Dictionary<string, string>();

      /// <summary>
      /// Bitmask read from AllowedXmlFeed by `checkConfig`: 0 disables everything, bit 1 enables
      /// the "default" template directory and bit 2 enables all others.
      /// </summary>
      private int _config = 0;

      private bool _isInitialized = false;
      private bool _isAllowed;
      /// <summary>
      /// Set by `Stop`; generation then skips footers, the final copy and any queued follow-up.
      /// </summary>
      private bool _isShuttingDown = false;

      /// <summary>
      /// Goods being rendered, read by `unknownToken` so breadcrumb tokens know which goods they
      /// describe.
      /// </summary>
      private IQIGoods _currentGoods;

      /// <summary>
      /// Configured value minus one when positive (3 becomes 2); `buildCategoryText` drops this
      /// many top categories.
      /// </summary>
      private int _startLevel = 0;

      private string _filterName = string.Empty;

      private bool _includeVariants = false;
		private bool _includeRepresentative = true;
      private bool _includeSets = false;
		private bool _includeSetItems = false;

		/// <summary>
		/// Gates every `Log` call; exceptions are logged regardless.
		/// </summary>
		private bool _writeDebugLog;

		string _appRoot;

		/// <summary>
		/// Default user for all feeds, overridable per Feed element.
		/// </summary>
		private IUser _user;
		/// <summary>
		/// While true, `onSyncFinished` does not block synchronizations on a running generation.
		/// </summary>
		private bool _usesInSnapshotTransaction = false;
		/// <summary>
		/// Set to a per-run GUID + "_" + page number, and attached to debug log entries.
		/// </summary>
		private string _currentCorrelationId = null;

		/// <summary>
		/// Checks permission before initializing, subscribes to config re-initialization, registers
		/// with the hosting environment so `Stop` is called on shutdown, and finally resumes any
		/// interrupted feeds.
		/// </summary>
		public XmlFeed()
		{
			 // Captured so a generation thread can get an HttpContext when no application root is
			 // configured.
			 _initContext = HttpCallContext.Current;
			 _appRoot = TELVINIA.Web.Utils.GetApplicationRoot();
          _isAllowed = PortalController.Security.CheckAllowedFunction("Shop.XMLFeed");
          if (_isAllowed) initialize();
          
          _writeDebugLog = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "WriteDebugInfo"));

          // An unparsable value falls back to 0; a positive value is reduced by one, so "2" gives
          // 1.
          if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.StartLevel", "0"), out _startLevel))
              _startLevel = 0;
           else if (_startLevel > 0)
              _startLevel--;

          PortalController.Events.AddHandler<IConfigManagerInitializedEvent>(this.onConfigInitialized);
			 HostingEnvironment.RegisterObject(this);
			 // Runs even when the function is not allowed, since it reads AllowedXmlFeed itself.
			 CheckIfFinished();
		}

       /// <summary>
       /// Re-reads start level and permission whenever configuration is reloaded. A disallowed
       /// state unsubscribes the sync handlers and clears `_isInitialized`, so a later allowed
       /// `initialize` subscribes them again exactly once.
       /// </summary>
       private void onConfigInitialized(IConfigManagerInitializedEvent appEvent)
       {
           if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.StartLevel", "0"), out _startLevel))
               _startLevel = 0;
           else if (_startLevel > 0)
               _startLevel--;

           _isAllowed = PortalController.Security.CheckAllowedFunction("Shop.XMLFeed");
           if (_isAllowed)
           {
               initialize();
           }
           else
           {
               PortalController.Events.RemoveHandler<ISyncRequestEvent>(this.onSyncRequest);
               PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(this.onSyncFinished);

               _isInitialized = false;
           }

           CheckIfFinished();
       }

		 /// <summary>
		 /// Loads settings from the configuration element, arms the StartAt schedule, collects
		 /// synchronization names and, when watched config values changed, arms a one-shot
		 /// configuration generation. Sync handlers are subscribed only on the first successful
		 /// pass.
		 /// </summary>
		 private void initialize()
		 {
			 QIConfigurationManager manager = PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager;

          if (manager != null)
          {
              _configDef = manager.GetUserConfiguration("FENDANIA.Shop.Extensions.XmlFeed") as XmlElement;
              if (_configDef == null)
                  _configDef = manager.GetConfiguration("FENDANIA.Shop.Extensions.XmlFeed") as XmlElement;
          }

			 if (_configDef != null)
			 {
				 // The user is given as an ICU string, split into id and type before the entity
				 // lookup.
				 string userICU = _configDef.GetAttribute("User");
				 if (!String.IsNullOrEmpty(userICU))
				 {
					 long userID;
					 int userTypeID;
					 PortalUtils.SplitICU(userICU, out userID, out userTypeID);
					 _user = PortalController.Entity.GetEntityByICU<IUser>(userID, userTypeID);
				 }

             //ak je hodnota z configu ulozena konfiguraguracnym mechanizmom, tak to natiahne ulozenu, ak nie, natiahne tak, v tomto pripade pouzije hodnotu z XML subora, ak tam nie je natiahne si zo config tabulky, inak pouzije hardcoded false 
             _includeVariants = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "IncludeVariants", "false"));

             // A non-empty attribute on the configuration element overrides the config-table
             // value; each include flag below follows the same two-step pattern.
             string includeVariants = _configDef.GetAttribute("IncludeVariants");
				 if (!String.IsNullOrEmpty(includeVariants)) _includeVariants = Tools.StringToBool(includeVariants);
				
				 _includeRepresentative = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "IncludeRepresentative", "true"));

				 includeVariants = _configDef.GetAttribute("IncludeRepresentative");
				 if (!String.IsNullOrEmpty(includeVariants)) _includeRepresentative = Tools.StringToBool(includeVariants);

				 _includeSets = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "IncludeSets", "false"));
				 includeVariants = _configDef.GetAttribute("IncludeSets");
				 if (!String.IsNullOrEmpty(includeVariants)) _includeSets = Tools.StringToBool(includeVariants);
             
				 _includeSetItems = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "IncludeSetItems", "false"));
				 includeVariants = _configDef.GetAttribute("IncludeSetItems");
				 if (!String.IsNullOrEmpty(includeVariants)) _includeSetItems = Tools.StringToBool(includeVariants);


             string TemplatesDir = _configDef.GetAttribute("TemplatesDir");
				 if (!String.IsNullOrEmpty(TemplatesDir))
					 _templatesDir = TemplatesDir;

				 string outputDir = _configDef.GetAttribute("OutputDir");
				 if (!String.IsNullOrEmpty(outputDir))
					 _outputDir = outputDir;

				 string filterName = _configDef.GetAttribute("FilterName");
				 if (!String.IsNullOrEmpty(filterName)) _filterName = filterName;

				 // Seconds in configuration, stored as milliseconds: "45" becomes 45000.
				 // `int.Parse` throws on a non-numeric value.
				 string startDelay = _configDef.GetAttribute("StartDelay");
				 if (!String.IsNullOrEmpty(startDelay))
					 _startDelay = int.Parse(startDelay) * 1000;

				 // Comma- or semicolon-separated times in the invariant "g" TimeSpan format;
				 // entries that do not parse are dropped without a message.
				 string startAt = _configDef.GetAttribute("StartAt");
				 if (!String.IsNullOrEmpty(startAt))
				 {
					 _startAt = new List<TimeSpan>();

					 string[] times = startAt.Split(new[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries);
					 for (int i = 0; i < times.Length; i++)
					 {
						 string s = times[i].Trim();
						 TimeSpan ts;
						 if (TimeSpan.TryParseExact(s, 
							 "g", 
							 DateTimeFormatInfo.InvariantInfo, 
							 out ts))
						 {
							 _startAt.Add(ts);
						 }

						 // Sorting keeps the list ascending so `startNextTimer` can walk forward
						 // from the current index.
						 _startAt.Sort(delegate(TimeSpan a, TimeSpan b)
						 {
							return a.CompareTo(b); 
						 });
					 }

					 // The schedule timer is armed only if at least one time parsed.
					 if (_startAt.Count > 0)
					 {
                    _lastQueueOrderNumber = -1;
						  startNextTimer();
					 }
					 // Schedule mode is entered whenever StartAt is present, even if no entry
					 // parsed.
					 _startDelay = -1;
				 }

				 // Cleared so a repeated `initialize` does not accumulate duplicate names.
				 _synchronizations.Clear();
				 // synchronization allows you to run feed only when selected synchroniztion for example eShop_GLM or any other run.
				 XmlElement synchs = _configDef["Synchronizations"];
				 if (synchs != null)
				 {
					 XmlNodeList items = synchs.GetElementsByTagName("Synchronization");
					 for (int i = 0; i < items.Count; i++)
					 {
						 XmlElement syncItem = items[i] as XmlElement;
						 _synchronizations.Add(syncItem.GetAttribute("Name"));
					 }
				 }

				 // watch for changes in config items, generate when changed
		 

				 Dictionary<string, string> newconfig = new Dictionary<string, string>();
				 // Each Item name is looked up in the "eShop" config section; a duplicate Name
				 // makes `Dictionary.Add` throw.
				 XmlElement configitems = _configDef["ConfigItems"];
				 if (configitems != null)
				 {
					 XmlNodeList items = configitems.GetElementsByTagName("Item");
					 if (items != null && items.Count > 0)
					 {
						 for (int i = 0; i < items.Count; i++)
						 {
							 XmlElement item = items[i] as XmlElement;
							 string name = item.GetAttribute("Name");
							 newconfig.Add(name, PortalController.Configuration.GetConfigurationValue("eShop", name));
						 }
					 }
				 }

				 // The first snapshot is only stored. Later, a different count or any differing
				 // key or value counts as a change.
				 bool configChanged = false;
				 if (_configItems.Count == 0)
				 {
					 _configItems = newconfig;
				 }
				 else if (newconfig.Count != _configItems.Count)
				 {
					 configChanged = true;
				 }
				 else
				 {

					 foreach (var keyValuePair in newconfig)
					 {
						 if (!_configItems.ContainsKey(keyValuePair.Key)
							 || (_configItems[keyValuePair.Key] != keyValuePair.Value))
						 {
							 configChanged = true;
							 break;
						 }
					 }
				 }


				 List<feedDef> defs = null;
				 // In schedule mode only feeds whose reason is exactly Configuration are
				 // generated, and none means no run. Otherwise `defs` stays null, meaning all
				 // feeds.
				 if (configChanged && (_startDelay < 0))
				 {
					 configChanged = false;
					 defs = getDefinitions();
					 if (defs != null)
					 {
						 defs = defs.Where(def => def.GenerationReason == GenerationReason.Configuration).ToList();
						 configChanged = defs.Count > 0;
					 }
				 }

				 if (configChanged)
				 {
					 // 30 s in schedule mode, otherwise the configured start delay.
					 int timerDelay = _startDelay == -1 ? 30 * 1000 : _startDelay;

					 _configItems = newconfig;
					 lock (_sync)
					 {
						 if (_timer != null)
						 {
							 _timer.Dispose();
							 _timer = null;
						 }

						 // A period of 0 makes the timer fire once; any earlier pending config or
						 // sync timer was disposed just above.
						 _timer =
						 new System.Threading.Timer(new TimerCallback(
															 delegate(object state)
																 {
																	 DoGenerate(defs, GenerationReason.Configuration);
																 }), null,
															 timerDelay, 0);

                   // Clears any pending sync request, so the next `onSyncFinished` matches by
                   // synchronization name instead of order number.
                   _lastQueueOrderNumber = -1;
					 }
				 }
			 }

			 if (!_isInitialized)
			 {
				 PortalController.Events.AddHandler<ISyncRequestEvent>(this.onSyncRequest);
				 PortalController.Events.AddHandler<ISyncStatusChangedEvent>(this.onSyncFinished);
			 }

			 _isInitialized = true;
		 }

		 /// <summary>
		 /// Arms `_startAtTimer` for the next scheduled time. It searches forward from the advanced
		 /// index for the first time still ahead today, else takes tomorrow's first. With 06:00 and
		 /// 18:00 at 07:00 from index -1, index 0 is past, so it arms 11 h for 18:00. At 20:00 it
		 /// arms 10 h for tomorrow's 06:00 and resets the index to 0.
		 /// </summary>
		 private void startNextTimer()
		 {
			 lock (_sync)
			 {
				 if (_startAtTimer != null)
				 {
					 _startAtTimer.Dispose();
					 _startAtTimer = null;
				 }

				 if ((_startAt == null) || (_startAt.Count == 0)) return;

				 _startAtIndex++;
				 if (!(_startAtIndex < _startAt.Count))
				 {
					 _startAtIndex = 0;
				 }

				 DateTime now = DateTime.Now;
				 TimeSpan startIn = TimeSpan.MinValue;
                //nepreskakovat niektore casy pri spusteni tohot metodu
                for (int j = _startAtIndex; j < _startAt.Count; j++)
                {
                    // `Subtract` is negative for a time already past today, so that slot is
                    // skipped.
                    startIn = _startAt[j].Subtract(now.TimeOfDay);
                    if (startIn < TimeSpan.Zero)
                    {
                        continue;
                    }
                    _startAtIndex = j;
                    break;
                }

				 if (startIn < TimeSpan.Zero)
				 {
					 DateTime newDateTime = now.Date.Add(_startAt[0]);
					 startIn = newDateTime.AddDays(1).Subtract(now);
					 _startAtIndex = 0;
				 }

 				// Fires once (infinite period) and enters `DoGenerate(object)` with the Timer
 				// reason; `DoGenerate` re-arms it after each run.
 				_startAtTimer = 
					new System.Threading.Timer(DoGenerate, GenerationReason.Timer,
												startIn, Timeout.InfiniteTimeSpan);


			 }
		 }

		 /// <summary>
		 /// For a configured synchronization, remembers its queue order number and cancels any
		 /// pending config or sync timer, so generation waits for that sync to complete.
		 /// </summary>
		 private void onSyncRequest(ISyncRequestEvent srEvent)
		{
			int config = checkConfig();
			if (config == 0) return;

			try
			 {

				 if (srEvent == null) return;
				 if (_synchronizations.IndexOf(srEvent.Name) == -1) return;

				 _lastQueueOrderNumber = srEvent.QueueOrderNumber;
				 lock (_sync)
				 {
					 if (_timer != null)
					 {
						 _timer.Dispose();
						 _timer = null;
					 }
				 }

				 _context = HttpCallContext.Current;
			 }
			catch (Exception exc)
			{
				PortalController.Logging.LogException(exc, "Shop.XMLFeed");
			}
        }

       /// <summary>
       /// Read on every entry point, so changing AllowedXmlFeed takes effect without a restart.
       /// Empty or "0" gives 0, and any other value goes through `int.Parse`, which throws on
       /// non-numbers.
       /// </summary>
       private int checkConfig()
       {
           var id = PortalController.Configuration.GetConfigurationValue("eShop", "AllowedXmlFeed");

           if (String.IsNullOrEmpty(id) || "0".Equals(id)) { _config = 0; }
           else
           {
               _config = int.Parse(id);
           }

           return _config;
       }
		/// <summary>
		/// A completion event triggers generation when it carries the recorded order number or,
		/// with none recorded, a configured sync name. The timer is armed only when ProcessStatus
		/// is 2. Other events may block the sync thread until a running generation finishes, unless
		/// snapshot isolation is in use.
		/// </summary>
		private void onSyncFinished(ISyncStatusChangedEvent sscEvent)
		{
			int config = checkConfig();
			if (config == 0) return;

			try
			{
				if (sscEvent != null)
				{
					// With 57 recorded from `onSyncRequest`, an event with OrderNumber 57 matches
					// and 58 does not.
					bool doGenerate = ((_lastQueueOrderNumber != -1)
						&& (sscEvent.OrderNumber == _lastQueueOrderNumber));
					if (!doGenerate && (_lastQueueOrderNumber == -1))
						doGenerate = _synchronizations.IndexOf(sscEvent.SyncName) > -1;
					
					if (doGenerate)
					{
						List<feedDef> defs = null;

						// Outside schedule mode all feeds are generated. In schedule mode only
						// feeds whose reason is exactly Synchronization are generated, and none
						// means no run.
						doGenerate = _startDelay > -1;
						if (!doGenerate)
						{
							defs = getDefinitions();
							if (defs != null)
							{
								defs = defs.Where(def => def.GenerationReason == GenerationReason.Synchronization)
									.ToList();
								doGenerate = defs.Count > 0;
							}
						}

						if (doGenerate)
						{
							int startDelay = _startDelay == -1 ? 30 * 1000 : _startDelay;
							// Kept for the audit entry before the pending marker is cleared.
							_currentOrderNumber = _lastQueueOrderNumber;
							_lastQueueOrderNumber = -1;
							if (sscEvent.ProcessStatus == 2)
							{
								lock (_sync)
								{
									if (_timer != null)
									{
										_timer.Dispose();
										_timer = null;
									}
								}

								_timer = 
									new System.Threading.Timer(new TimerCallback(delegate(object state) 
															{
																DoGenerate(defs, GenerationReason.Synchronization);
															}), null, 
														startDelay, 0);
							}
						}
					}
					else
					{
						// Defaults to true: a sync still in progress (status below 2) waits while
						// a non-snapshot generation reads the data.
						bool waitForGeneration = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "SyncBlockingWithoutSnapshot", "true"));

						if (waitForGeneration)
						{
							if ((!_usesInSnapshotTransaction)
								&& (sscEvent.ProcessStatus < 2) 
								&& (!_generationFinished.IsSet))
							{ 
								_generationFinished.Wait();
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				PortalController.Logging.LogException(exc, "Shop.XMLFeed");
			}
		}

		/// <summary>
		/// Timer callback adapter; the state object is the boxed GenerationReason passed when the
		/// timer was created.
		/// </summary>
		private void DoGenerate(object state)
		{
			DoGenerate(null, (GenerationReason)state);
		}

		/// <summary>
		/// Entry point for every trigger. While a run is active, the request is only queued: a
		/// reason different from the current one is stored if nothing is queued yet, and a request
		/// matching the queued reason narrows the queued feed list by intersection. Anything else
		/// is dropped.
		/// </summary>
		private void DoGenerate(List<feedDef> defs, GenerationReason reason)
		{
			int config = checkConfig();
			if (config == 0) return;

			lock(_sync)
			{
				if (!_generationFinished.IsSet)
				{
					if ((reason != _currentGenerationReason) && (_nextGenerationReason == GenerationReason.None))
					{
						string defNames = defs == null ? "" : string.Join(", ", defs.Select(x => x.Name).ToArray());

						Log(string.Format("Setting next feed generation. Reason: {0}, Feeds: {1}", reason, defNames));
						_nextGenerationReason = reason;
						if (defs != null)
							_nextGenerationDefs = new List<feedDef>(defs);
					}
					else if (reason == _nextGenerationReason)
					{
						if (defs != null)
							_nextGenerationDefs = _nextGenerationDefs.Intersect(defs).Distinct().ToList();
					}
					return;
				}
			}

			// Invariant UI culture keeps template output independent of the thread pool thread's
			// culture.
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			if (String.IsNullOrEmpty(Thread.CurrentThread.Name))
			{
				Thread.CurrentThread.Name = "QIPortal.SystemThread.XmlFeed";
			}

			// Raises privileges for the generating thread; the `finally` block clears it again.
			PortalController.Security.IsSuperAdminThread = true;

			try
			{
				lock(_sync)
				{
					// A timer-triggered run proceeds only if its timer still exists; a missing one
					// was cancelled, for example by `onSyncRequest`, or already consumed. Reason
					// Any comes from startup or `CreateData` and has no timer.
					if (reason != GenerationReason.Any)
					{
						if (reason == GenerationReason.Timer)
						{
							if (_startAtTimer == null) return;
							_startAtTimer.Dispose();
							_startAtTimer = null;
						}
						else
						{
							if (_timer == null) return;
							_timer.Dispose();
							_timer = null;
						}
					}
				}

				CreateXmlData(defs, reason);

			}
			catch (Exception exc)
			{
				PortalController.Logging.LogException(exc, "Shop.XMLFeed");
			}
			finally
			{
				PortalController.Security.IsSuperAdminThread = false;
				// Frees the slot that `generateFiles` fills with each feed's user.
				Thread.FreeNamedDataSlot("QIPortal.SystemThread.XmlFeed.User");
				lock (_sync)
				{
					// In schedule mode every run, including one that returned early, re-arms the
					// timer for the next StartAt slot.
					if (_startDelay == -1)
					{
						startNextTimer();
					}
				}
			}
		}

		/// <summary>
		/// A feed whose "_tmp" file exists was interrupted, so those feeds are resumed on a
		/// background thread without waiting. With none, the persisted page marker is removed so
		/// the next run starts at page 1.
		/// </summary>
		private void CheckIfFinished()
		{
			// Refreshes `_config`, which `getDefinitions` uses to filter directories.
			int config = checkConfig();

			var defs = getDefinitions();
			if ((defs == null) || (defs.Count == 0))
				return;

			List<feedDef> startDefs = new List<feedDef>();
			for (int i = 0; i < defs.Count; i++)
			{
				feedDef def = defs[i];
				if(File.Exists(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp"))))
				{
					startDefs.Add(def);
				}
			}

			if (startDefs.Count > 0)
			{
				string defNames = string.Join(", ", startDefs.Select(x => x.Name).ToArray());
				Log("Startup check, continuing generation for: " + defNames);
				CreateData(startDefs, false);
			}
			else
			{
                IPortalPersistence pp = PortalController.GetService<IPortalPersistence>();
                if (pp == null) return;
                pp.Remove("LastXmlFeedPage", null, null);
			}
		}

		/// <summary>
		/// Runs generation with reason Any on a background thread; null `defs` means all feeds, and
		/// `waitForFinish` makes the caller join the thread.
		/// </summary>
		protected void CreateData(List<feedDef> defs = null, bool waitForFinish = true)
		{
			int config = checkConfig();

			Thread gt = new Thread(createXmlDataThread);
			gt.IsBackground = true;
			gt.Start(defs);
			if (waitForFinish)
			{
				gt.Join();
			}
		}

		private void createXmlDataThread(object obj)
		{
			DoGenerate(obj as List<feedDef>, GenerationReason.Any);
		}

		/// <summary>
		/// Marks generation as running, makes an application root or HttpContext available to the
		/// thread, and loads all definitions when none are given. Feeds are then grouped by filter
		/// and each group is generated under the combined goods condition. The event is signalled
		/// again in `finally`, even after an exception.
		/// </summary>
		protected virtual void CreateXmlData(List<feedDef> defs, GenerationReason reason)
		{
            try
            {
				string defNames = defs != null ? string.Join(", ", defs.Select(x => x.Name).ToArray()) : "*all*";
				Log(string.Format("CreateXmlData called, reason: {0}, defs: {1}, is already generating: {2}", reason, defNames, _generationFinished.IsSet));

					lock(_sync)
					{
						_generationFinished.Reset();
					}

					Log("Starting generation");

                    // The configured root wins over the one captured at construction and is placed
                    // in a named thread slot; only without any root is an HttpContext restored.
                    string appRoot = PortalController.Configuration.GetConfigurationValue(null, "ApplicationRoot");
                    if (String.IsNullOrEmpty(appRoot))
                        appRoot = this._appRoot;
					
                    #region set application root in case the generation has come from superadmin interface
					if (!String.IsNullOrEmpty(appRoot))
					{
						Thread.SetData(Thread.GetNamedDataSlot("ApplicationRoot"), appRoot);
					}
					else
					{
						if (HttpCallContext.Current == null)
						{
							HttpContext ctx = _context ?? _initContext;
							if (ctx != null)
								HttpCallContext.Current = ctx;
						}
					}
					#endregion
					
					#region Definition NO, no definition
					if (defs == null)
					{
						defs = getDefinitions();
					}
					// No definitions, for example a missing template directory, ends the run
					// before any file is touched.
					if ((defs == null) || (defs.Count == 0))
					{
						Log("No definitions, interrupting.");
						return;
					}
					#endregion

                    // `cond` starts null, so a non-empty global filter becomes the whole base
                    // condition.
                    TELVINIA.Utils.Data.Condition cond = null;
                    string conditionExpression;

                    TELVINIA.Utils.Data.Condition globalCondition = ShopController.GoodsList.GetFixedCondition(_filterName, out conditionExpression);

                    if ((globalCondition != null) && !(globalCondition is EmptyCondition))
                    {
                        cond = (cond == null) ? globalCondition : cond.And(globalCondition);
                    }

						  // Feeds A and B without a filter and C with filter "X" form two groups:
						  // one under the global condition, and one under global AND "X".
						  var groupedDefs = defs.GroupBy(x => x.FilterName);
						  foreach (var defGroup in groupedDefs)
						  {
								Condition groupFilter = cond;
								if (!String.IsNullOrEmpty(defGroup.Key))
								{
									Condition filterCond = ShopController.GoodsList.GetFixedCondition(defGroup.Key, out conditionExpression);

									if ((filterCond != null) && !(filterCond is EmptyCondition))
									{
										groupFilter = (groupFilter == null) ? filterCond : groupFilter.And(filterCond);
									}
								}

								generateFiles(groupFilter, defGroup.ToList(), reason);
						  }
            }
            catch (Exception exc)
            {
                PortalController.Logging.LogException(exc, "Shop.XMLFeed");
            }
			finally
			{
				lock (_sync)
				{
					_generationFinished.Set();
				}
			}
		}

		/// <summary>
		/// Writes one group of feeds, either fresh from page 1 or resumed from the persisted page.
		/// It writes headers, prefetches attachments, opens a snapshot transaction when possible,
		/// appends items page by page, then finishes each feed that has not failed with a footer
		/// and copy. In `finally` it runs any queued follow-up generation.
		/// </summary>
		private void generateFiles(Condition cond, List<feedDef> defs, GenerationReason reason)
		{
			string correlationRootId = Guid.NewGuid().ToString();
			_currentGenerationReason = reason;

			IPortalPersistence pp = PortalController.GetService<IPortalPersistence>();

			// A persisted "5" resumes reading at page 5.
			int startFromPage = 1;
			string lastPage = pp != null ? pp.Get("LastXmlFeedPage", null, null) : null;
			if (!String.IsNullOrEmpty(lastPage))
			{
				startFromPage = int.Parse(lastPage);
			}

			try
			{
				Log("Starting files generation");

            #region open files and write Header

            bool[] defsOK = new bool[defs.Count];
            Array.Clear(defsOK, 0, defsOK.Length);
            // Resume applies only to the startup path (reason Any) with a page beyond 1 and the
            // first feed's temp file present; all feeds are then appended to without rewriting
            // headers.
            if (File.Exists(HostingEnvironment.MapPath(Path.Combine(defs[0].Dir, defs[0].Name + "_tmp"))) && (startFromPage > 1) && (reason == GenerationReason.Any))
                //this feed was generated, lets continue in it and not open new
            {
                for (int i = 0; i < defsOK.Length; i++) defsOK[i] = true;
            }
            else
            {
                for (int i = 0; i < defs.Count; i++)
                {
                    feedDef def = defs[i];
                    // A Synchronization (2) feed under reason Timer (4) gives 0 and is skipped,
                    // while an Any (7) feed gives 4 and is written.
                    if ((def.GenerationReason & reason) == 0)
                    {
                        defsOK[i] = false;
                        continue;
                    }

                    defsOK[i] = true;

                    if (def.User != null)
                    {
                        def.Header.AddEntity("User", def.User);
                        def.Item.AddEntity("User", def.User);
                        def.Footer.AddEntity("User", def.User);
                    }
                    try
                    {
                        // `FileMode.Create` truncates any leftover temp file before the header is
                        // written.
                        using (FileStream stream = new FileStream(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        {
                            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                            {
                                string text = TemplateHelper.GetControlTexts(def.Header.Process(), true);
                                if (!String.IsNullOrEmpty(text)) writer.WriteLine(text);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        PortalController.Logging.LogException(exc, "Shop.XMLFeed", def.Name);
                        defsOK[i] = false;
                    }
                }
            }
            #endregion

            // Loaded once per run and only when set items are globally included; used below to
            // recognise goods that are members of a set.
            IQIGoodsSetRelations[] setItemRels = null;
            if (_includeSetItems)
            {
                setItemRels = EntityHelper.GetEntities<IQIGoodsSetRelations>();
            }

				IEntityFactory goodsFactory = EntityHelper.GetEntityFactory<IGoods>();
				IPagingFactory goodsPagingFactory = goodsFactory as IPagingFactory;
				IEntityPropertyMapper epm = EntityHelper.GetEntityPropertyMapper<IGoods>();
				Stopwatch sw = Stopwatch.StartNew(); //total stopwatch
				Stopwatch sw2 = new Stopwatch();     //variable per small cycle in measured code

				HashSet<string> attachmentSearchcodes = new HashSet<string>();
				// Scans every Item template for Attachment tokens and collects their SearchCode
				// values. A part "SearchCode=Gallery" yields "Gallery", and MainPicture is
				// excluded. `SingleOrDefault` throws if a token has two SearchCode parts.
				for (int i = 0; i < defs.Count; i++)
				{
					TemplateInfo ti = defs[i].Item.GetTemplateInfo();
					string[] tokens = ti.ParsedContent;
					for (int j = 0; j < tokens.Length; j++)
					{
						string token = tokens[j];
						if (token.StartsWith("["))
						{
							string[] tokenParts = TextTemplateController.ParseToken(token.Substring(1, token.Length - 2));
							if ((tokenParts == null) || (tokenParts.Length == 0))
								continue;

							if (!tokenParts[0].StartsWith("Attachment", StringComparison.InvariantCultureIgnoreCase))
								continue;

							string searchCodePart = tokenParts.SingleOrDefault(p => p.StartsWith("SearchCode", StringComparison.InvariantCultureIgnoreCase));
							if (!String.IsNullOrEmpty(searchCodePart))
							{
								string newSearchcode = searchCodePart.Substring(searchCodePart.IndexOf('=') + 1)?.Trim();
								if (!"MainPicture".Equals(newSearchcode, StringComparison.InvariantCultureIgnoreCase) &&
									!attachmentSearchcodes.Contains(newSearchcode))
									attachmentSearchcodes.Add(newSearchcode);
							}
						}
					}
				}
				string[] attSearchcodesForPrefetch = attachmentSearchcodes.ToArray();

				// Snapshot isolation gives every page a consistent view. `GetEntities(1)` forces
				// the transaction to begin, and an inner SqlException of class 16, number 3952, is
				// treated as snapshot not supported and falls back to ReadCommitted. Other errors
				// are only logged, with no transaction started.
				bool useSnapshotTransaction = false;
            try
            {
					 if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("XmlFeed", "UseSnapshotTransaction", "true")))
						{
							if (_writeDebugLog)
								PortalController.Logging.LogItem(LogItemTypes.Debug, "XmlFeed", null, "Setting transaction isolation level to Snapshot.", null);
							goodsFactory.BeginTransaction(IsolationLevel.Snapshot, null);

							goodsFactory.GetEntities(1); //just start the transaction

							useSnapshotTransaction = true;
							_usesInSnapshotTransaction = true;
						}
            }
            catch (Exception exc)
            {
					 SqlException sqlExc = exc.InnerException as SqlException;
					 if ((sqlExc != null) && (sqlExc.Class == 16) && (sqlExc.Number == 3952))
					 {
						 PortalController.Logging.LogItem(LogItemTypes.Warning, "XmlFeed", null, "Database does NOT support snapshot isolation level!", null);
						 useSnapshotTransaction = false;
						 _usesInSnapshotTransaction = false;
						 goodsFactory.BeginTransaction(IsolationLevel.ReadCommitted, null);
					 }
					 else
					 {
						 PortalController.Logging.LogException(exc, "XmlFeed");
					 }
            }

				int readGoodsCount;
				int writenGoodsCount;
            try
            {
					 readGoodsCount = 0;
					 writenGoodsCount = 0;

					 // Pages of 100; a null page ends the loop.
					 IGoods[] goodsOnPage =
						 goodsPagingFactory.GetEntitiesOnPage<IGoods>(cond, null, startFromPage, 100)
						?.ToArray();
					 while (goodsOnPage != null)
					 {
						 Log(string.Format("Read page: {0}, Records: {1}", startFromPage, goodsOnPage.Length));
						 Log(PortalController.Diagnostics.GetMemoryInfoString());

						 // Prices and attachments are loaded in bulk per page before any feed
						 // renders it.
						 ShopController.Goods.FillGoodsPrices(PriceType.Standard, goodsOnPage);

						 if (attSearchcodesForPrefetch.Length > 0)
						 {
							 for (int i = 0; i < attSearchcodesForPrefetch.Length; i++)
							 {
								 ShopController.Goods.FillGoodsAttachments(goodsOnPage, attSearchcodesForPrefetch[i]);
							 }
						 }

						 _currentCorrelationId = correlationRootId + "_" + startFromPage.ToString();

						 #region Write items to files

						 for (int i = 0; i < defs.Count; i++)
						 {
							 feedDef def = defs[i];
							 if (!defsOK[i])
								 continue;

							 // The feed's user is exposed through a named thread slot while this
							 // feed's items render.
							 LocalDataStoreSlot dataSlot = Thread.GetNamedDataSlot("QIPortal.SystemThread.XmlFeed.User");
							 Thread.SetData(dataSlot, def.User);

							 try
							 {
								 // `FileMode.Open` needs the temp file made by the header step,
								 // and seeking to the end makes writes append.
								 using (FileStream stream = new FileStream(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
								 {
									 stream.Seek(0, SeekOrigin.End);
									 using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
									 {
										 Log("Open for writing items");
										 sw.Restart();

										 // Counters restart for each feed, so the log line reports
										 // one feed on one page.
										 readGoodsCount = 0;
										 writenGoodsCount = 0;
										 foreach (IQIGoods goods in goodsOnPage)
										 {
											 readGoodsCount++;

											 if(((IGoods)goods).GoodsType == 1 || ((IGoods)goods).GoodsType > 100)
											 {
												 //nevykresluj kategorie ani ine neeshopove tretie veci
												 continue;
											 }

											 // Goods shown only inside sets are dropped if they
											 // are a set member and the feed excludes set items,
											 // or if they are a variant and the feed excludes
											 // variants. Listed goods of type 2 or 3 obey
											 // IncludeRepresentative and IncludeSets.
											 if (goods.DisplayInLists == 0) // = displayed only in sets
											 {
												 if (setItemRels != null)
												 {
													 if (!def.IncludeSetItems && setItemRels.Any(rel => rel.GoodsItemIC == goods.IC && rel.GoodsItemU == goods.U)) 
														 continue;
												 }

												 if (goods.IsVariant && !def.IncludeVariants) continue;
											 }
											 else
											 {
												 if (!def.IncludeRepresentative && (((IGoods)goods).GoodsType == 2)) continue;
												 if (!def.IncludeSets && (((IGoods)goods).GoodsType == 3)) continue;
											 }

											 // The mapped price must be a decimal. A non-positive
											 // value falls back to the goods' own
											 // BasicPriceExclVAT only when the feed has no user or
											 // an anonymous one, and goods still at or below zero
											 // are skipped.
											 object value = epm.GetProperty(goods, "BasicPriceExclVAT");
											 if (!(value is decimal))
											 {
												 Log(goods.IC.ToString(), "price is not decimal");
												 continue;
											 }
											 else
											 {
                                          decimal price = (decimal)value;
												 if (price <= decimal.Zero)
												 {
													 if ((def.User == null) || (def.User.IsAnonymous))
														  price = ((IGoods)goods).BasicPriceExclVAT;

													 if (price <= decimal.Zero)
													 {
														 continue;
													 }
												 }

												 writenGoodsCount++;

												 _currentGoods = goods;
												 
												 def.Item.AddEntity("Goods", goods);
												 def.Item.DefaultEntity = goods;
												 if (def.User != null) def.Item.AddEntity("User", def.User);
												 sw2.Start();
												 // Text templates produce their output in
												 // `TextContent`; otherwise the processed control
												 // tree is rendered to text.
												 Control ctrl = def.Item.Process();
                                     string elementText;
                                     if (def.Item.IsTextTemplate)
                                     {
                                         elementText = def.Item.TextContent.ToString();
                                     }
                                     else
                                     {
                                         elementText = TemplateHelper.GetControlTexts(ctrl, true);
                                     }
												 double ellapsed = sw2.Elapsed.TotalMilliseconds;
												 sw2.Reset();
												 if (!String.IsNullOrEmpty(elementText)) writer.WriteLine(elementText);
											 }

										 }
										 sw.Stop();
										 Log(_currentCorrelationId + def.Name + "_written",
											 string.Format("Read: {0}, Written: {1}, Duration: {2}s.",
											 readGoodsCount, writenGoodsCount, sw.Elapsed.TotalSeconds
											 ));

									 }
								 }
							 }
							 catch (Exception exc)
							 {
								 // A failure disables only this feed for the remaining pages; the
								 // others keep writing.
								 PortalController.Logging.LogException(exc, "Shop.XMLFeed", def.Name);
								 defsOK[i] = false;
							 }
						 }

						 #endregion

						 // Persisting after each page lets a restart resume at the first unwritten
						 // page: after page 3 is written, "4" is stored.
						 startFromPage++;
						 if (pp != null)
							 pp.Set("LastXmlFeedPage", null, null, startFromPage.ToString());

						 readGoodsCount = 0;
						 goodsOnPage = goodsPagingFactory.GetEntitiesOnPage<IGoods>(cond, null, startFromPage, 100)?.ToArray();
						 if ((goodsOnPage != null) && (startFromPage % 2 == 0))
						 {
							 Thread.Sleep(0); // let others get through
						 }
					 }
				 
            }
				catch (Exception exc)
				{
					// Any failure in the paging loop marks every feed failed, so all their temp
					// files are deleted below.
					for (int i = 0; i < defs.Count; i++) defsOK[i] = false;
					PortalController.Logging.LogException(exc, "XmlFeed");
            }

				if (useSnapshotTransaction)
				{
					goodsFactory.CommitTransaction();
				}

				// The factory is released whether or not the snapshot commit path ran.
				EntityHelper.DisposeEntityFactory(goodsFactory);

            // On shutdown the temp files and the page marker are left in place, so
            // `CheckIfFinished` resumes these feeds at the next start.
            if (_isShuttingDown)
                return;

            #region close files and write Footer
				for (int i = 0; i < defs.Count; i++)
				{
					feedDef def = defs[i];
					// Failed feeds lose their temp file, and a failed delete is ignored.
					if (!defsOK[i])
					{
						try
						{
							File.Delete(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")));
						}
						catch
						{ 
						}

						continue;
					}

					try
					{
						using (FileStream stream = new FileStream(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
						{
							stream.Seek(0, SeekOrigin.End);
							using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
							{
								string text = TemplateHelper.GetControlTexts(def.Footer.Process(), true);
								if (!String.IsNullOrEmpty(text)) writer.WriteLine(text);
							}
						}

						// Retries every 500 ms until copy and delete both succeed, for example
						// while a reader holds the output file; it keeps retrying as long as that
						// fails.
						while (true)
						{
							try
							{
								File.Copy(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")), HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name)), true);
								File.Delete(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")));
								break;
							}
							catch (Exception)
							{
                             System.Threading.Thread.Sleep(500);
							}
						}

						// At Limited log level the success is written as an audit entry keyed by
						// the sync order number.
						if (PortalController.Logging.LogLevel == LogLevel.Limited)
							PortalController.Logging.LogItem(LogItemTypes.Audit, "Shop.XMLFeed", _currentOrderNumber.ToString(), "File \"" + def.Name + "\" successfully created.", null);
						else
							Log("File \"" + def.Name + "\" successfully created.");
					}
					catch (Exception exc)
					{
						PortalController.Logging.LogException(exc, "Shop.XMLFeed", def.Name);
						try
						{
							File.Delete(HostingEnvironment.MapPath(Path.Combine(def.Dir, def.Name + "_tmp")));
						}
						catch
						{}
					}
				}
            #endregion
            
            // The page marker is removed only after a pass that reached the footer stage.
            if (pp == null) return;
				pp.Remove("LastXmlFeedPage", null, null);
			}
			finally
			{
				Log("Finished");
				Log(PortalController.Diagnostics.GetMemoryInfoString());

				// A queued follow-up runs on this same thread under this group's condition, while
				// `_generationFinished` is still reset.
				_currentGenerationReason = GenerationReason.None;
				if (!_isShuttingDown)
				{
					if (_nextGenerationReason != GenerationReason.None)
					{
						GenerationReason nextReason = _nextGenerationReason;
						List<feedDef> nextDefs = _nextGenerationDefs;
						_nextGenerationReason = GenerationReason.None;
						_nextGenerationDefs = null;
						generateFiles(cond, nextDefs, nextReason);
					}
				}
			}
		}

       /// <summary>
       /// Each subdirectory of the templates directory is one candidate feed, kept only when its
       /// bit in `_config` is set and header, item and footer templates all exist. Feed element
       /// attributes matching the directory name override the global settings. Returns null when
       /// the directory is missing or empty, and creates each output directory it resolves.
       /// </summary>
       private List<feedDef> getDefinitions()
       {
           string templateDir = HostingEnvironment.MapPath(_templatesDir);
           if (!Directory.Exists(templateDir))
           {
               PortalController.Logging.LogItem(LogItemTypes.Warning, "XmlFeed", null, String.Format("Configured TemplatesDir \"{0}\" not found. XmlFeed generation aborted.", _templatesDir), null);
               return null;
           }

           string[] directories = Directory.GetDirectories(templateDir);
           if ((directories == null) || (directories.Length == 0))
               return null;

           List<feedDef> retval = new List<feedDef>(directories.Length);

           for (int i = 0; i < directories.Length; i++)
           {
               string directory = directories[i];
               DirectoryInfo di = new DirectoryInfo(directory);
               // Directory "feedX" gives the default file name "feedX.xml".
               string filename = di.Name + ".xml";

               if (di.Name.Equals("default", StringComparison.InvariantCultureIgnoreCase))
               {
                   // `_config` 1 keeps only "default", 2 only the others, and 3 both; the value is
                   // whatever `checkConfig` last stored.
                   if ((_config & 1) == 0)
                       continue;
               }
               else
               {
                   if ((_config & 2) == 0)
                       continue;
               }

               #region OK templates must exist
               // A "user_" template in the same directory takes precedence over the standard one.
               TemplateInfo templateHeader =
                   TextTemplateController.GetTemplate(directory, "user_Header.xml", false) ??
                   TextTemplateController.GetTemplate(directory, "Header.xml", false);
               if (templateHeader == null)
                   continue;

               TemplateHelper helperHeader =
                   new TemplateHelper(null, templateHeader, new ProcessTokenDelegate(unknownToken), null, null);
               helperHeader.IsXmlTemplate = true;
               helperHeader.IsTextTemplate = false;

               TemplateInfo templateItem =
                   TextTemplateController.GetTemplate(directory, "user_Item.xml", false) ??
                   TextTemplateController.GetTemplate(directory, "Item.xml", false);
               if (templateItem == null)
                   continue;
               TemplateHelper helperItem =
                   new TemplateHelper(null, templateItem, new ProcessTokenDelegate(unknownToken), null, null);
               // Item and footer copy the header's flags, so all three are processed as XML
               // templates.
               helperItem.IsXmlTemplate = helperHeader.IsXmlTemplate;
               helperItem.IsTextTemplate = helperHeader.IsTextTemplate;

               TemplateInfo templateFooter =
                   TextTemplateController.GetTemplate(directory, "user_Footer.xml", false) ??
                   TextTemplateController.GetTemplate(directory, "Footer.xml", false);
               if (templateFooter == null)
                   continue;

               TemplateHelper helperFooter =
                   new TemplateHelper(null, templateFooter, new ProcessTokenDelegate(unknownToken), null, null);
               helperFooter.IsXmlTemplate = helperHeader.IsXmlTemplate;
               helperFooter.IsTextTemplate = helperHeader.IsTextTemplate;
               #endregion

               helperHeader.FormatFieldValueHandler =
						 helperItem.FormatFieldValueHandler =
						 helperFooter.FormatFieldValueHandler = formatFieldValue;
               
					IUser user = _user;

					string outputDir = _outputDir;
					string filterName = null;
					bool includeVariants = _includeVariants;
					bool includeRepresentative = _includeRepresentative;
					bool includeSets = _includeSets;
					bool includeSetItems = _includeSetItems;

					GenerationReason generationReason = GenerationReason.Any;

               if (_configDef != null)
               {
                   // Selects the Feed element whose Name equals the directory name, inserted into
                   // a quoted XPath literal.
                   XmlElement feedElement = XPathCache.SelectSingleNode(_configDef, String.Format("./Feeds/Feed[@Name='{0}']", di.Name)) as XmlElement;
                   if (feedElement != null)
                   {
                       string enabled = feedElement.GetAttribute("Enabled");
                       // Only an explicit false value disables the feed; an empty attribute keeps
                       // it.
                       if (!String.IsNullOrEmpty(enabled) && !Tools.StringToBool(enabled)) continue;
                       string infileOutputDir = feedElement.GetAttribute("OutputDir");
                       if (!String.IsNullOrEmpty(infileOutputDir))
                       {
								  outputDir = infileOutputDir;
                          // A relative value such as "shopA" becomes "~/XmlFeeds/shopA" with the
                          // default base; values starting with "~" or "/" are used unchanged.
                          if (outputDir[0] != '~' && outputDir[0] != '/')
                          {
                              outputDir = VirtualPathUtility.AppendTrailingSlash(_outputDir) + outputDir;
                          }
                       }

                       string infileOutputFileName = feedElement.GetAttribute("OutputFileName");
                       if (!String.IsNullOrEmpty(infileOutputFileName))
                       {
                           filename = infileOutputFileName;
                       }

							  // Defaults to null, not `_filterName`; the global filter is applied
							  // separately in `CreateXmlData`.
							  string InFileFilterName = feedElement.GetAttribute("FilterName");
							  if (!String.IsNullOrEmpty(InFileFilterName)) filterName = InFileFilterName;

							  string InFileUser = feedElement.GetAttribute("User");
							  if (!String.IsNullOrEmpty(InFileUser))
							  {
								  long userID;
								  int userTypeID;
								  PortalUtils.SplitICU(InFileUser, out userID, out userTypeID);
								  user = PortalController.Entity.GetEntityByICU<IUser>(userID, userTypeID);
							  }

							  if (feedElement.HasAttribute("IncludeVariants"))
							  	includeVariants = Tools.StringToBool(feedElement.GetAttribute("IncludeVariants"));
							  if (feedElement.HasAttribute("IncludeRepresentative")) 
									includeRepresentative = Tools.StringToBool(feedElement.GetAttribute("IncludeRepresentative"));
							  if (feedElement.HasAttribute("IncludeSets")) 
									includeSets = Tools.StringToBool(feedElement.GetAttribute("IncludeSets"));
							  if (feedElement.HasAttribute("IncludeSetItems")) 
									includeSetItems = Tools.StringToBool(feedElement.GetAttribute("IncludeSetItems"));

							  if (feedElement.HasAttribute("StartBySync") && Tools.StringToBool(feedElement.GetAttribute("StartBySync")))
								  generationReason = GenerationReason.Synchronization;

							  // GenerationReason overrides StartBySync. A number is cast directly
							  // ("6" is Synchronization|Timer), and a name is parsed
							  // case-insensitively. Anything else becomes Timer when a schedule
							  // exists, otherwise Any.
							  if (feedElement.HasAttribute("GenerationReason"))
							  {
								  int res;
								  string sres = feedElement.GetAttribute("GenerationReason");
								  if (int.TryParse(sres, out res))
									  generationReason = (GenerationReason)res;
								  else if (!Enum.TryParse<GenerationReason>(sres, true, out generationReason))
									  generationReason = (_startAt != null && _startAt.Count > 0) ? GenerationReason.Timer : GenerationReason.Any;
							  }
						 }
					 }

					 feedDef def = new feedDef();
               def.Header = helperHeader;
               def.Item = helperItem;
               def.Footer = helperFooter;

               def.Name = filename;
               def.Dir = outputDir;
					 def.User = user;
					 def.FilterName = filterName;
					 def.IncludeVariants = includeVariants;
					 def.IncludeRepresentative = includeRepresentative;
					 def.IncludeSets = includeSets;
					 def.IncludeSetItems = includeSetItems;
					 def.GenerationReason = generationReason;

               retval.Add(def);

               // Created at discovery so later writes of the temp file find the directory.
               string realOutputDir = HostingEnvironment.MapPath(def.Dir);
               if(!Directory.Exists(realOutputDir)) Directory.CreateDirectory(realOutputDir);
           }

           return retval;
       }

        /// <summary>
        /// Breadcrumb tokens are rendered for `_currentGoods`, with NoLinks forced to true unless
        /// the token sets it; every other unknown token goes to the shop handlers.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
        {
            if("breadcrumb".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                tokenInfo.AddEntity("Goods", this._currentGoods);
                if (!tokenInfo.HasProperty("NoLinks"))
                    tokenInfo.AddProperty("NoLinks", "true");

                return ShopUtils.CreateBreadCrumb(tokenInfo);
            }
            else return ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
        }

		private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
		{
			return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
		}

       #region Breadcrumb

		 /// <summary>
		 /// Walks from the goods' group up through its parents, drops `_startLevel` entries from
		 /// the top and joins the rest top-down. For Root &gt; Shop &gt; Shoes &gt; Running with
		 /// `_startLevel` 2, the collected list Running, Shoes, Shop, Root loses Shop and Root and
		 /// gives "Shoes / Running".
		 /// </summary>
		 private string buildCategoryText(TokenInfo tokenInfo, IGoods goods)
		 {
			 string separator = " / ";
			 IQIGoodsGroupsController gc = ShopController.GoodsGroups.Controller;

          if (tokenInfo.HasProperty("Separator"))
              separator = tokenInfo.GetPropertyValue("Separator");

			 if (gc == null)
				 return string.Empty;

			 List<string> categoryNames = new List<string>();

			 IQIGoodsGroup group = gc.GetGroupForGoods(goods) as IQIGoodsGroup;
			 while (group != null)
			 {
				 categoryNames.Add(group.GroupName);
				 group = gc.GetParentGroup(group) as IQIGoodsGroup;
			 }

			 // Trimming happens only when the path has at least `_startLevel` entries; shorter
			 // paths are kept whole.
			 if ((categoryNames.Count > 0) && (_startLevel > 0) && (categoryNames.Count >= _startLevel))
			 {
				 categoryNames.RemoveRange(categoryNames.Count - _startLevel, _startLevel);
			 }

			 categoryNames.Reverse();

			 return string.Join(separator, categoryNames.ToArray());
		 }
       #endregion

		 private void Log(string text)
		 {
			 Log(_currentCorrelationId, text);
		 }

		 private void Log(string correlationId, string text)
		 {
			 if (_writeDebugLog)
			 	PortalController.Logging.LogItem(LogItemTypes.Debug,
				 "XmlFeed", correlationId, text, null);
		}

       #region IRegisteredObject Members

		 /// <summary>
		 /// Sets the shutdown flag and blocks until any running generation completes its current
		 /// paging loop, then unregisters from the hosting environment.
		 /// </summary>
		 public void Stop(bool immediate)
		 {
			 Log("Shutdown requested. " + PortalController.Diagnostics.GetMemoryInfoString());
			 _isShuttingDown = true;
			 _generationFinished.Wait();
			 HostingEnvironment.UnregisterObject(this);
          Log("Stopped");
		 }

       #endregion

       #region IDisposable Members
       private bool _disposed = false;
       public void Dispose()
       {
           Dispose(true);
           GC.SuppressFinalize(this);
       }

       /// <summary>
       /// Removes all three event subscriptions once, whether called from `Dispose` or from the
       /// finalizer.
       /// </summary>
       protected virtual void Dispose(bool disposing)
       {
           if (_disposed == false)
           {
               PortalController.Events.RemoveHandler<IConfigManagerInitializedEvent>(this.onConfigInitialized);
               PortalController.Events.RemoveHandler<ISyncRequestEvent>(this.onSyncRequest);
               PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(this.onSyncFinished);
            
               _disposed = true;
           }
       }

       ~XmlFeed()
       {
           Dispose(false);
       }

       #endregion
    }
}
