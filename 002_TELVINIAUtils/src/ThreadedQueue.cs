/*
 * Runs a configured list of callable items again and again on one background worker thread, with
 * start, stop, pause and resume driven either by direct calls or by IAsyncOpStatusChangeRequest
 * application events. Items come from an XML configuration node or from AddCallInstance. Each item
 * is either an object plus a MethodInfo, invoked reflectively, or an IThreadedQueueItem whose
 * Execute is called. The worker calls every item in list order and logs and swallows each item's
 * exceptions. It then sleeps in 50 ms slices so a pass lasts at least MinimalDuration while a stop
 * request is still noticed quickly. The caller and the worker share plain fields: the terminate
 * and pause flags, the current item and the HTTP context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;
using System.Reflection;
using System.Web;
using System.Xml;
using TELVINIA.Utils.Reflection;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Configuration;

namespace TELVINIA.Utils
{
    /// <summary>
    /// Queue management class.
    /// </summary>
    public class ThreadedQueue : IDisposable
    {
        /// <summary>
        /// Lock taken only by Start, so two callers that both pass its first null check still
        /// create a single worker thread.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// The worker thread; Stop(true) and Start clear it once the thread has ended.
        /// </summary>
        private Thread _thread = null;
        /// <summary>
        /// Read by the worker loop and by sleepCycles before every 50 ms slice; Stop sets it, and
        /// Start resets it.
        /// </summary>
        private bool _terminateThread = false;
        /// <summary>
        /// Checked by the worker only before each pass, so a pass in progress always finishes.
        /// </summary>
        private bool _pauseThread = false;

        /// <summary>
        /// Start overwrites this with HttpContext.Current whenever it creates a new thread.
        /// </summary>
        private HttpContext _context = null;
        /// <summary>
        /// Starts true so the worker applies the context on its first active pass.
        /// </summary>
        private bool _contextChanged = true;

        // info about actually executed instance
        private instanceInfo _currentInstanceInfo = null;

        // configuring information
        private IEntityDefinition _entityDefinition = null;
        /// <summary>
        /// Null means getServiceContainer falls back to
        /// ServiceContainer.ApplicationServiceContainer.
        /// </summary>
        private IServiceContainer _serviceContainer = null;
        /// <summary>
        /// Minimum length of one pass over all items, in milliseconds; 5000 by default.
        /// </summary>
        private int _minimalDuration = 5000;

        /// <summary>
        /// Items in call order; the worker indexes into this list on every pass.
        /// </summary>
        private List<instanceInfo> _instances = new List<instanceInfo>();

        /// <summary>
        /// Once set, InitFromXml, AddCallInstance, Start and Stop throw through checkIsDisposed.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// The other constructors chain here before their own bodies run, so _serviceContainer is
        /// still null and the handler goes to the controller in the application service container.
        /// </summary>
        public ThreadedQueue()
        {
            IAppEventsController appEventsController = getServiceContainer().GetService(typeof(IAppEventsController)) as IAppEventsController;
            if (appEventsController != null)
                appEventsController.AddGlobalHandler<IAsyncOpStatusChangeRequest>(asyncOpStatusChangeRequest);
        }

        /// <summary>
        /// Creates the queue and initializes it from its configuration
        /// </summary>
        /// <param name="serviceContainer"></param>
        /// <param name="entityDefinition"></param>
        public ThreadedQueue(IServiceContainer serviceContainer, IEntityDefinition entityDefinition) : this()
        {
            // Both fields must be set before InitFromXml, because getConfig reads
            // _entityDefinition and getServiceContainer reads _serviceContainer.
            _serviceContainer = serviceContainer;
            _entityDefinition = entityDefinition;
            InitFromXml(getServiceContainer(), getConfig());
        }
        
        /// <param name="context"></param>
        public ThreadedQueue(HttpContext context): this()
        {
            // Start replaces this value with HttpContext.Current when it creates the worker
            // thread.
            _context = context;
        }

        /// <summary>
        /// Maps a requested status onto the matching control method; null events and unlisted
        /// statuses are ignored.
        /// </summary>
        private void asyncOpStatusChangeRequest(IAsyncOpStatusChangeRequest appEvent)
        {
            if (appEvent == null)
                return;
            switch (appEvent.RequestedStatus)
            {
                case AsyncOpStatus.Start:
                    Start();
                    break;
                case AsyncOpStatus.StartPaused:
                    Start(true);
                    break;
                case AsyncOpStatus.Stop:
                    Stop(appEvent.WaitFor);
                    break;
                case AsyncOpStatus.Pause:
                    Pause();
                    break;
                case AsyncOpStatus.Resume:
                    Resume();
                    break;
            }
        }

        /// <summary>
        /// Gets the Queue configuration xml node
        /// </summary>
        /// <returns></returns>
        protected XmlNode getConfig()
        {
            // Lookup order is ConfigGuid when it has a value, then a non-empty ConfigId, then the
            // fixed key for this class. The result is null when there is no config manager or the
            // configuration is not an XmlNode.
            IConfigManager configManager = getServiceContainer().GetService(typeof(IConfigManager)) as IConfigManager;
            if (configManager != null)
            {
                if (_entityDefinition != null)
                {
                    if (_entityDefinition.ConfigGuid.HasValue) 
                        return configManager.GetConfiguration(_entityDefinition.ConfigGuid.Value) as XmlNode;
                    if (!string.IsNullOrEmpty(_entityDefinition.ConfigId))
                        return configManager.GetConfiguration(_entityDefinition.ConfigId) as XmlNode;
                }
                return configManager.GetConfiguration("TELVINIA.Utils.ThreadedQueue") as XmlNode; 
            }
            return null;
        }

        /// <summary>
        /// Returns the service container to use
        /// </summary>
        /// <returns></returns>
        public IServiceContainer getServiceContainer()
        {
            return (_serviceContainer != null) ? _serviceContainer : ServiceContainer.ApplicationServiceContainer;
        }

        /// <summary>
        /// Initializes the instance from a config xml node
        /// </summary>
        /// <remarks>
        /// &lt;node xsi:type="TELVINIA.Utils.ThreadedQueue" MinimalDuration="120s" &gt;
        /// 
        ///     &lt;QueueItem Class="Class.FQ.Name" /&gt;				
        ///		&lt;QueueItem Instance="new singleton from FQ class name" /&gt;
        ///		&lt;QueueItem Instance="Full.Qualified.ClassName.Method" /&gt;			
        ///		&lt;QueueItem Instance="Full.Qualified.ClassName.ParameterLess.StaticProperty" /&gt;				
        ///		&lt;QueueItem Instance="Full.Qualified.ClassName.ParameterLess.StaticMethod" /&gt;					
        ///		&lt;QueueItem ServicedInstanceType="Full qualified type name registered in service container (TypeResolver.CommonTypeResolver.GetType)" Method="Method" /&gt;
        ///		
        /// &lt;/node&gt; 
        /// </remarks>
        /// <param name="sc"></param>
        /// <param name="node"></param>
        public void InitFromXml(IServiceContainer sc, XmlNode node)
        {
            // checkIsDisposed is the only check that runs on a null node; a null node leaves the
            // queue empty and the duration unchanged.
            checkIsDisposed();
            
            if (node == null)
                return;
            
            XmlElement e = node as XmlElement;
            // Read with int.Parse as whole milliseconds, so 120000 gives a two-minute minimum
            // pass.
            if (e.HasAttribute("MinimalDuration"))
            {
                _minimalDuration = int.Parse(e.GetAttribute("MinimalDuration"));
            }

            // Items are added in document order, which becomes their call order.
            XmlNodeList itemNodes = node.SelectNodes("./QueueItem");
            if (itemNodes != null)
            {
                for (int n = 0; n < itemNodes.Count; n++)
                {
                    Type classType = null;
                    MethodInfo mi = null;
                    object objectInstance = null;
                    e = itemNodes[n] as XmlElement;
                    // Attributes are tried in the order Class, Instance, ServicedInstanceType.
                    // GetAttribute returns an empty string for a missing attribute, hence the
                    // comparisons with "".
                    if (e.GetAttribute("Class") != "")
                    {
                        // Only the type is resolved here; an instance is created further down
                        // unless the chosen method is static.
                        classType = TypeResolver.CommonTypeResolver.GetType(e.GetAttribute("Class"));
                    }
                    else if (e.GetAttribute("Instance") != "")
                    {
                        string fqInstance = e.GetAttribute("Instance");
                        // The value is split at its last dot, so "A.B.Factory.Current" gives type
                        // "A.B.Factory" and member "Current". A value with no dot makes
                        // LastIndexOf return -1, and Substring then throws.
                        int lastSeparatorIndex = fqInstance.LastIndexOf('.');
                        string fqClassType = fqInstance.Substring(0, lastSeparatorIndex);
                        string fqPropOrMethodName = fqInstance.Substring(lastSeparatorIndex + 1);

                        // When the prefix resolves to a type, the last segment names a property or
                        // method that yields the instance. Otherwise the whole string is taken as
                        // a class name and a new object is created.
                        Type classOrInstanceType = TypeResolver.CommonTypeResolver.GetType(fqClassType);
                        if (classOrInstanceType != null)
                        {
                            // A property wins over a method of the same name; a property that
                            // cannot be read leaves objectInstance null and ends in the exception
                            // below.
                            PropertyInfo pi = classOrInstanceType.GetProperty(fqPropOrMethodName);
                            if (pi != null)
                            {
                                if (pi.CanRead)
                                {
                                    object instance = null;
                                    // A non-static getter needs a target, so a temporary object is
                                    // built with the parameterless constructor.
                                    if (!pi.GetGetMethod().IsStatic)
                                    {
                                        instance = Activator.CreateInstance(classOrInstanceType);
                                    }
                                    objectInstance = pi.GetValue(instance, null);
                                }
                            }
                            else
                            {
                                // The method is called with no arguments, and its return value
                                // becomes the queue item.
                                mi = classOrInstanceType.GetMethod(fqPropOrMethodName);
                                if (mi != null)
                                {
                                    object instance = null;
                                    if (!mi.IsStatic)
                                    {
                                        instance = Activator.CreateInstance(classOrInstanceType);
                                    }
                                    objectInstance = FastInvoker.InvokeMethod(mi, instance, null);
                                }
                            }
                        }
                        else
                        {
                            classOrInstanceType = TypeResolver.CommonTypeResolver.GetType(fqInstance);
                            if (classOrInstanceType != null)
                                objectInstance = Activator.CreateInstance(classOrInstanceType);
                        }

                        // Any path that produces no object aborts the whole initialization; items
                        // added earlier in the loop stay in the list.
                        if (objectInstance == null)
                            throw new Exception("\"Instance\" cannot be evaluated. Definition: " + e.OuterXml);

                        // The runtime type of the produced object is what the Method attribute is
                        // looked up on.
                        classType = objectInstance.GetType();
                    }
                    else if (e.GetAttribute("ServicedInstanceType") != "")
                    {
                        // Resolved through the sc argument, which may differ from the queue's own
                        // container.
                        object servicedInstance = sc.GetService(TypeResolver.CommonTypeResolver.GetType(e.GetAttribute("ServicedInstanceType")));
                        if (servicedInstance == null)
                            throw new Exception("ThreadedQueue init - Cannot find serviced instance of type " + e.GetAttribute("ServicedInstanceType") + ". Definition: " + e.OuterXml);
                        classType = servicedInstance.GetType();
                        objectInstance = servicedInstance;
                    }
                    else
                        throw new Exception("ThreadedQueue init - Undefined Class or ServicedInstanceType. Definition: " + e.OuterXml);

                    // A null classType, which can only come from a Class attribute the resolver
                    // returns null for, skips the item without error.
                    if (classType != null)
                    {
                        string mis = e.GetAttribute("Method");
                        if (mis != "")
                        {
                            // Lookup is by name only; a name that is not found skips the item
                            // silently.
                            mi = classType.GetMethod(mis);
                            if (mi == null)
                                continue;
                        }

                        // An object is created only when none exists yet and the method is
                        // instance-level; static methods are stored with a null target.
                        if (objectInstance == null && (mi == null || !mi.IsStatic))
                            objectInstance = Activator.CreateInstance(classType);

                        // The instanceInfo constructor throws when there is no method and the
                        // object does not implement IThreadedQueueItem.
                        AddCallInstance(objectInstance, mi);
                    }
                }
            }
        }

        /// <summary>
        /// Adds specific call instance
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="methodInfo"></param>
        /// <param name="parameters"></param>
        public void AddCallInstance(object instance, MethodInfo methodInfo, object[] parameters)
        {
            checkIsDisposed();
            // parameters may be null; they are passed unchanged to Execute or to the invoked
            // method on every pass.
            _instances.Add(new instanceInfo(instance, methodInfo, parameters));
        }

        /// <summary>
        /// Adds specific call instance
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="methodInfo"></param>
        public void AddCallInstance(object instance, MethodInfo methodInfo)
        {
            checkIsDisposed();
            // Registers the item with null parameters.
            AddCallInstance(instance, methodInfo, null);
        }

        /// <summary>
        /// Gets or sets the current http context
        /// </summary>
        public HttpContext CurrentHttpContext
        {
            get { return _context; }
            set { 
                // Marking the context as changed makes the worker apply the new value at the start
                // of its next active pass.
                _context = value;
                _contextChanged = true;
            }
        }

        /// <summary>
        /// Minimal duration of processing all queue instance
        /// </summary>
        /// <remarks>In miliseconds</remarks>
        public int MinimalDuration
        {
            get { return _minimalDuration; }
            // The worker reads this value after each pass, so a change affects the sleep that
            // follows the current pass.
            set { _minimalDuration = value; }
        }

        /// <summary>
        /// Initializes queueur
        /// </summary>
        public void Start()
        {
            // Starts the worker unpaused.
            Start(false);
        }

        /// <summary>
        /// Initializes queueur
        /// </summary>
        public void Start(bool paused)
        {
            checkIsDisposed();
            // When a live worker exists, an unpaused Start only clears the pause flag, and a
            // paused Start does nothing. A dead thread is dropped so a new one can be created.
            if (_thread != null)
            {
                if (_thread.IsAlive)
                {
                    if (_pauseThread && !paused) _pauseThread = false;
                    return;
                }
                else
                    _thread = null;
            }

            // The null check is repeated inside the lock because another caller may have created
            // the thread after the unlocked check.
            lock (_sync)
            {
                if (_thread == null)
                {

                    // Outside a request HttpContext.Current is null, so the worker then runs with
                    // a null context.
                    _context = HttpContext.Current;

                    // Both flags are reset before the thread starts, so a terminate left over from
                    // an earlier Stop does not end the new worker at once.
                    _terminateThread = false;
                    _pauseThread = paused;
                    _thread = new Thread(threadedSync);
                    _thread.Name = "QIPortal.SystemThread";
                    // The worker takes on the caller's culture settings and is a background
                    // thread, so it does not keep the process alive.
                    _thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                    _thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Stops Queueuure
        /// </summary>
        public void Stop(bool waitForFinish)
        {
            checkIsDisposed();
            // The flag is always set. Without waiting, the worker ends once its current pass over
            // all items is done, or within one sleep slice.
            _terminateThread = true;
            if (_thread != null & waitForFinish)
            {
                if (_thread.IsAlive)
                {
                    // The running item is told to stop first so that a long Execute can return;
                    // Join then blocks until the worker loop exits.
                    if (_currentInstanceInfo != null && _currentInstanceInfo.objectInstance is IThreadedQueueItem)
                        (_currentInstanceInfo.objectInstance as IThreadedQueueItem).ChangeStatus(AsyncOpStatus.Stop);
                    _thread.Join();
                }
                _thread = null;
            }
        }

        /// <summary>
        /// Pauses Queueuure
        /// </summary>
        public void Pause()
        {
            // The running item gets a pause notice, but the worker itself only checks the flag
            // before each pass. The current pass and the sleep after it still complete.
            if (_thread != null && _thread.IsAlive)
            {
                if (_currentInstanceInfo != null && _currentInstanceInfo.objectInstance is IThreadedQueueItem)
                        (_currentInstanceInfo.objectInstance as IThreadedQueueItem).ChangeStatus(AsyncOpStatus.Pause);
            }
            _pauseThread = true;
        }

        /// <summary>
        /// Resumes Queueuure
        /// </summary>
        public void Resume()
        {
            // A paused worker sees the cleared flag after at most one pause wait of 100 slices,
            // about 5 seconds. The running item is then notified.
            _pauseThread = false;
            if (_thread != null && _thread.IsAlive)
            {
                if (_currentInstanceInfo != null && _currentInstanceInfo.objectInstance is IThreadedQueueItem)
                        (_currentInstanceInfo.objectInstance as IThreadedQueueItem).ChangeStatus(AsyncOpStatus.Resume);
            }

        }

        /// <summary>
        /// Operating in separate thread
        /// </summary>
        private void threadedSync()
        {
            // If no log provider is registered yet, it is looked up again on each active pass
            // until one is found.
            ILogProvider logProvider = getServiceContainer().GetService(typeof(ILogProvider)) as ILogProvider;
            
            while (!_terminateThread)
            {
                // While paused, the else branch waits 100 slices of 50 ms and then checks the
                // flags again.
                if (!_pauseThread)
                {
                    if (_contextChanged)
                    {
                        // HttpCallContext is assigned only inside an ASP.NET host; either way the
                        // change flag is cleared.
                        if (System.Web.Hosting.HostingEnvironment.IsHosted)
                            TELVINIA.Utils.Web.HttpCallContext.Current = _context;
                        _contextChanged = false;
                    }

                    if (logProvider == null) 
                        logProvider = getServiceContainer().GetService(typeof(ILogProvider)) as ILogProvider;

                    // Pass timing covers all items, and the sleep below pads the pass up to
                    // MinimalDuration.
                    DateTime cycleBegin = DateTime.Now;

                    for (int i = 0; i < _instances.Count; i++)
                    {
                        // Stop, Pause and Resume use this field to notify whichever item is
                        // running.
                        _currentInstanceInfo = _instances[i];
                        try
                        {
                            _currentInstanceInfo.lastCallBegin = DateTime.Now;
                            // Items without a MethodInfo are run through
                            // IThreadedQueueItem.Execute.
                            if (_currentInstanceInfo.methodInfo == null)
                            {
                                // no method info. Try to find IThreadedQueueItem in list of interfaces
                                IThreadedQueueItem tqi = _currentInstanceInfo.objectInstance as IThreadedQueueItem;
                                if (tqi != null)
                                {
                                    tqi.Execute(_currentInstanceInfo.parameters);
                                }
                                else
                                    throw new Exception("Method not found");
                            }
                            else
                            {
                                // For static methods objectInstance is null, which becomes the
                                // invocation target.
                                FastInvoker.InvokeMethod(_currentInstanceInfo.methodInfo, _currentInstanceInfo.objectInstance, _currentInstanceInfo.parameters);
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // A failing item is logged and the pass moves on to the next item;
                                // errors raised while logging are swallowed too. The source name
                                // is Type.Method, or empty for IThreadedQueueItem items.
                                if (logProvider != null)
                                    logProvider.LogException(ex, null, null, "System.ThreadQueue", (_currentInstanceInfo.methodInfo == null) ? "" : _currentInstanceInfo.objectInstance.GetType().FullName + "." + _currentInstanceInfo.methodInfo.Name);
                            }
                            catch 
                            {
                            }
                        }
                        finally
                        {
                            // The end time is recorded even when the call threw.
                            _currentInstanceInfo.lastCallEnd = DateTime.Now;
                        }
                    }
                    // Cleared so that control calls made between passes notify no item.
                    _currentInstanceInfo = null;

                    DateTime cycleEnd = DateTime.Now;
                    // Example: with MinimalDuration 5000 and a 1200 ms pass, (5000 - 1200) / 50
                    // gives 76 slices, 3800 ms. A pass longer than the minimum starts the next
                    // pass at once.
                    int cycleDuration = (int)(cycleEnd - cycleBegin).TotalMilliseconds;

                    if (cycleDuration < _minimalDuration)
                    {
                        sleepCycles((_minimalDuration - cycleDuration) / 50);
                    }
                }
                else
                {
                    // paused
                    sleepCycles(100);
                }
            }
        }

        /// <summary>
        /// Waits one cycle
        /// </summary>
        private void sleep()
        {
            // Waits 5000 ms, that is 100 slices.
            sleep(5000);
        }

        /// <summary>
        /// Waits specific number of miliseconds
        /// </summary>
        /// <param name="ms"></param>
        private void sleep(int ms)
        {
            // Whole slices only: 5000 ms gives 100 slices, and 120 ms gives 2, which sleeps 100
            // ms.
            int cycles = (int) System.Math.Truncate((decimal) ms/50);
            sleepCycles(cycles);
        }

        /// <summary>
        /// Sleeps by 50 ms loops
        /// </summary>
        /// <param name="cycles"></param>
        private void sleepCycles(int cycles)
        {
            for (int n = 0; n < cycles; n++)
            {
                // Terminate is checked before each slice, so Stop waits at most about 50 ms for a
                // sleep to end; the pause flag is not checked here.
                if (_terminateThread) return;
                System.Threading.Thread.Sleep(50);
            }
        }

        private void checkIsDisposed()
        {
            // Thrown by InitFromXml, AddCallInstance, Start and Stop after Dispose.
            if (_isDisposed)
                throw new Exception("Cannot provide any action on disposed instance.");
        }

        /// <summary>
        /// Checks if the instance is disposed
        /// </summary>
        /// <returns></returns>
        public bool IsDisposed()
        {
            // True once Dispose has run.
            return _isDisposed;
        }

        public void Dispose()
        {
            // Repeated calls return at once.
            if (_isDisposed) return;
            // Stop must run before _isDisposed is set, because Stop itself calls checkIsDisposed.
            Stop(true);
            // Removes the handler that the parameterless constructor registered for status change
            // requests.
            IAppEventsController appEventsController = getServiceContainer().GetService(typeof(IAppEventsController)) as IAppEventsController;
            if (appEventsController != null)
                appEventsController.RemoveHandler<IAsyncOpStatusChangeRequest>(asyncOpStatusChangeRequest);
            _isDisposed = true;
        }

        /// <summary>
        /// Per-item record of the call target, its arguments and timing, read and written by the
        /// worker loop.
        /// </summary>
        private class instanceInfo
        {
            public object objectInstance;
            public MethodInfo methodInfo;
            public object[] parameters;
            /// <summary>
            /// Both times are DateTime.MinValue until the worker first calls the item.
            /// </summary>
            public DateTime lastCallBegin;
            public DateTime lastCallEnd;
            public int callCount;

            public instanceInfo(object objectInstance, MethodInfo methodInfo, object[] parameters)
            {
                this.objectInstance = objectInstance;
                this.methodInfo = methodInfo;
                this.parameters = parameters;
                lastCallBegin = DateTime.MinValue;
                lastCallEnd = DateTime.MinValue;
                callCount = 0;

                // Every item must be callable one way: through a MethodInfo or through
                // IThreadedQueueItem.
                if (methodInfo == null && !(objectInstance is IThreadedQueueItem))
                    throw new Exception("MethodInfo not defined and objectInstance does not implement IThreadQueueItem.");
            }
        }

    }
}
