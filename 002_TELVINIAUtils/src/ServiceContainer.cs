/*
 * Provides a service registry that layers consumer notification and events over
 * System.ComponentModel.Design.ServiceContainer. Each instance keeps an ordered list of providers,
 * beginning with an inner design-time container for Type-keyed services, plus a hashtable for
 * services keyed by any other object. Lookups walk the list in order, and the inner container
 * falls back to the parent provider on a miss. Adding or removing a Type-keyed service under
 * SyncLock tells the service, if it is an IServiceConsumer, and raises ServiceAddedEvent or
 * ServiceRemovedEvent through an IAppEventsController found in this same container.
 */
using System;
using System.ComponentModel.Design;
using System.Collections;
using TELVINIA.Utils.Events;
using System.Collections.Generic;

namespace TELVINIA.Utils {
	/// <summary>
	/// Raised after a Type-keyed service is added; ServiceInstance is the callback itself when the
	/// service was added through a ServiceCreatorCallback.
	/// </summary>
	public class ServiceAddedEvent : AppEventBase, IServiceAddedEvent {
		public ServiceAddedEvent(object sender, Type serviceType, object serviceInstance) : base(sender) {
			ServiceType = serviceType;
			ServiceInstance = serviceInstance;
		}
		public Type ServiceType { get; private set; }
		public object ServiceInstance { get; private set; }
	}
	/// <summary>
	/// Raised after a Type-keyed removal; ServiceInstance is whatever GetService resolved just
	/// before removal, and it may be null.
	/// </summary>
	public class ServiceRemovedEvent : AppEventBase, IServiceRemovedEvent {
		public ServiceRemovedEvent(object sender, Type serviceType, object serviceInstance) : base(sender) {
			ServiceType = serviceType;
			ServiceInstance = serviceInstance;
		}
		public Type ServiceType { get; private set; }
		public object ServiceInstance { get; private set; }
	}

	/// <summary>
	/// Контейнер сервис-провайдеров
	/// </summary>
	public class ServiceContainer : IServiceContainer, IDisposable {
		/// <summary>
		/// This is the root, with no parent; ApplicationServiceContainer uses it as parent, so
		/// Type-keyed services added here can be found from the application container.
		/// </summary>
		public static readonly ServiceContainer CommonServiceContainer = new ServiceContainer(null);
		public static ServiceContainer ApplicationServiceContainer = new ServiceContainer(CommonServiceContainer);

		/// <summary>
		/// Guards changes to the provider list, the inner container and the hashtable; lookups do
		/// not take it.
		/// </summary>
		public readonly object SyncLock = new object();
		private IServiceProvider _parentProvider = null;

		List<IServiceProvider> _containers;
		IServiceContainer _defaultContainer;
		/// <summary>
		/// Holds services whose key is not a Type; the Hashtable indexer gives null for a missing
		/// key, which GetService(object) treats as not found.
		/// </summary>
		IDictionary _objectKeyContainer;

		#region Constructors

		public ServiceContainer() : this(true) { }

		public ServiceContainer(bool commonContainerAsParent) : this(commonContainerAsParent ? CommonServiceContainer : null) { }

		public ServiceContainer(IServiceProvider parentProvider) {
			_parentProvider = parentProvider;
			_containers = new List<IServiceProvider>();
			_defaultContainer = new System.ComponentModel.Design.ServiceContainer(parentProvider);
			_containers.Add(_defaultContainer);
			_objectKeyContainer = new Hashtable();
		}

		#endregion Constructors

		/// <summary>
		/// Uses the delegate set through SetCurrentContainerGetter if there is one, otherwise
		/// ApplicationServiceContainer; passing null restores that fallback.
		/// </summary>
		public static ServiceContainer CurrentServiceContainer {
			get {
				if(_currentContainerGetter != null) return _currentContainerGetter();
				return ApplicationServiceContainer;
			}
		}
		public delegate ServiceContainer CurrentContainerDelegate();
		private static CurrentContainerDelegate _currentContainerGetter = null;
		public static void SetCurrentContainerGetter(CurrentContainerDelegate containerGetter) {
			_currentContainerGetter = containerGetter;
		}

		#region IServiceProvider
    /// <summary>
    /// The first non-null result wins. Because the inner container asks the parent on a miss, the
    /// parent is consulted before any provider added later.
    /// </summary>
    public virtual object GetService(Type serviceType) {
			// first with "this", then with default parent IServiceProvider
			for(int i = 0; i < _containers.Count; i++) {
				object obj = _containers[i].GetService(serviceType);
				if(obj != null) return obj;
			}
			return null;
		}
    public virtual T GetService<T>() {
			// first with "this", then with default parent IServiceProvider
			for(int i = 0; i < _containers.Count; i++) {
				object obj = _containers[i].GetService(typeof(T));
				if(obj != null) return (T)obj;
			}
      return default(T);
		}
    /// <summary>
    /// A Type key that is not found among typed services still falls through to the hashtable.
    /// Nested ServiceContainer providers are searched recursively; other providers and the parent
    /// are never asked for non-Type keys.
    /// </summary>
    public virtual object GetService(object serviceId) {
			// if serviceId is type - we call base methods
			if(serviceId is Type) {
				object classObj = GetService((Type)serviceId);
				if(classObj != null) return classObj;
			}

			// first with "this", then with default parent IServiceProvider
			object obj = _objectKeyContainer[serviceId];
			if(obj != null) return obj;
			for(int i = 0; i < _containers.Count; i++) {
				ServiceContainer sc = _containers[i] as ServiceContainer;
				if(sc == null) continue;
				obj = sc.GetService(serviceId);
				if(obj != null) return obj;
			}
			return null;
		}
		#endregion

  
		#region Remove Services
		// with event firing
		public void RemoveService(Type serviceType, bool promote) {
			lock(SyncLock) {
        // Fetched before removal so the consumer callback and the event still receive the
        // instance; if the inner container lacks the type, this can come from the parent or
        // another provider.
        var serv=GetService(serviceType);
				_defaultContainer.RemoveService(serviceType, promote);
				//fire event
        try {
          // The finally makes the removal event fire even when RemovedFromServiceProvider throws,
          // and the exception still propagates afterwards.
          if(serv!=null && serv is IServiceConsumer) (serv as IServiceConsumer).RemovedFromServiceProvider(this);
				} finally {
					var eventController=this.GetService<IAppEventsController>();
          if (eventController != null) eventController.Invoke<IServiceRemovedEvent>(new ServiceRemovedEvent(this, serviceType, serv));
				}
			}
		}
    public virtual void RemoveService(Type serviceType) {
			lock(SyncLock) {
				var serv=GetService(serviceType);
				_defaultContainer.RemoveService(serviceType);
				//fire event
				try {
					if (serv != null && serv is IServiceConsumer) (serv as IServiceConsumer).RemovedFromServiceProvider(this);
				} finally {
					var eventController = this.GetService<IAppEventsController>();
					if (eventController != null) eventController.Invoke<IServiceRemovedEvent>(new ServiceRemovedEvent(this, serviceType, serv));
				}
			}
		}
    public virtual void RemoveServiceWithDispose(Type serviceType) {
      lock(SyncLock) {
        var serv=GetService(serviceType);
        var serv_disp=serv as IDisposable;
        _defaultContainer.RemoveService(serviceType);
        //fire event
        try {
          if(serv!=null && serv is IServiceConsumer) (serv as IServiceConsumer).RemovedFromServiceProvider(this);
        } finally {
          try {
            var eventController=this.GetService<IAppEventsController>();
            if(eventController != null) eventController.Invoke<IServiceRemovedEvent>(new ServiceRemovedEvent(this, serviceType, serv));
          } finally {
            // Disposal comes last, after the consumer and the event handlers have seen the
            // instance, and runs even if either of them throws.
            if(serv_disp!=null) serv_disp.Dispose();
          }
        }
      }
		}
    public void RemoveService<T>() {
      this.RemoveService(typeof(T));
		}

		#endregion Remove Services

		
		#region Add Services

		public void AddService(Type serviceType, ServiceCreatorCallback callback) { this.AddService(serviceType, callback, false); }
		public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) {
			lock(SyncLock) {
				_defaultContainer.AddService(serviceType, callback, promote);				
				// Fetching here makes the inner container run the callback at once, so the created
				// instance can be told it was added, while the event still reports the callback.
				var serv=GetService(serviceType);
				if(serv!=null && serv is IServiceConsumer) (serv as IServiceConsumer).AddedToServiceProvider(this);
			}
			//fire event
			var eventController=this.GetService<IAppEventsController>();
			// Addition events are raised after the lock is released, whereas removals raise theirs
			// while holding it.
			if (eventController != null) eventController.Invoke<IServiceAddedEvent>(new ServiceAddedEvent(this, serviceType, callback));
		}
		public void AddService(Type serviceType, object serviceInstance, bool promote) {
			lock(SyncLock) {
				// The inner container rejects a type that is already registered, so replacing a
				// service means removing it first. With promote set, it hands the service to a
				// parent that is a service container.
				_defaultContainer.AddService(serviceType, serviceInstance, promote);
				if(serviceInstance is IServiceConsumer) (serviceInstance as IServiceConsumer).AddedToServiceProvider(this);
			}
			//fire event
			var eventController = this.GetService<IAppEventsController>();
			if (eventController != null) eventController.Invoke<IServiceAddedEvent>(new ServiceAddedEvent(this, serviceType, serviceInstance));
		}
    public void AddService(Type serviceType, object serviceInstance) {
			AddService(serviceType, serviceInstance, false);
		}
		/// <summary>
		/// Non-Type keys are removed from the hashtable with no consumer callback or event.
		/// </summary>
		public void RemoveService(object serviceId) {
			if(serviceId is Type)
				RemoveService((Type)serviceId);
			else
				lock(SyncLock) _objectKeyContainer.Remove(serviceId);
		}
		/// <summary>
		/// Registers under the instance's runtime type, not any interface it implements, so lookups
		/// must use that exact type.
		/// </summary>
		public void AddService(object serviceInstance) {
			if(serviceInstance == null) throw new ArgumentNullException("serviceInstance");
			this.AddService(serviceInstance.GetType(), serviceInstance);
		}
		/// <summary>
		/// Hashtable.Add throws on a key that is already present, so a non-Type key cannot be
		/// overwritten here.
		/// </summary>
		public void AddService(object serviceId, object serviceInstance) {
			if(serviceId is Type)
        this.AddService((Type)serviceId, serviceInstance);
			else
				lock(SyncLock) _objectKeyContainer.Add(serviceId, serviceInstance);
		}
    public void AddService<T>(object serviceInstance) {
      this.AddService(typeof(T), serviceInstance);
		}

		#endregion Add Services

    #region Remove IServiceProvider(all "containers")
    /// <summary>
    /// Replaces the inner container with a new empty one on the same parent and clears the object
    /// keys. Added providers stay, and no consumer callbacks or events are raised.
    /// </summary>
    public void RemoveAllServices() {
      lock(SyncLock) {
        _containers.Remove(_defaultContainer);
        if(_defaultContainer is IDisposable) (_defaultContainer as IDisposable).Dispose();

        _defaultContainer=new System.ComponentModel.Design.ServiceContainer(_parentProvider);
        _containers.Add(_defaultContainer);
        _objectKeyContainer = new Hashtable();
      }
    }
    #endregion Remove IServiceProvider

    #region Add/Remove IServiceProvider
    public void AddServiceProvider(IServiceProvider provider) {
      this.AddServiceProvider(provider, -1);
		}
		/// <summary>
		/// A negative index appends the provider; an index beyond the list length makes Insert
		/// throw.
		/// </summary>
		public void AddServiceProvider(IServiceProvider provider, int index) {
			lock(SyncLock) {
        if(index==0) index=1; //!!! default container with index==0 MUST BE FIRST, ELSE SERVICE replacing (AddService) no working
        if (index<0) _containers.Add(provider);
				else _containers.Insert(index, provider);
			}
		}

		public void RemoveServiceProvider(IServiceProvider provider) {
			lock(SyncLock) _containers.Remove(provider);
		}
		#endregion Add/Remove IServiceProvider

		public IServiceProvider ParentProvider { get { return _parentProvider; } }

		#region IDisposable Members
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Основной метод освобождения неуправляемых ресурсов
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Disposes every disposable entry in the list, including the inner container and any
			// added providers, then nulls the list, so the container must not be used afterwards;
			// with disposing false nothing is released.
			if(disposing) {
				lock(SyncLock) {
					if(this._containers != null) {
						for(int i = 0; i < _containers.Count; i++) {
							IDisposable cntr = _containers[i] as IDisposable;
							if(cntr != null) cntr.Dispose();
						}
						_containers.Clear();
						_containers = null;
					}
				}
			}
		}
    #endregion
	}
}
