/*
 * Keeps cached objects in memory under string keys, with per-item expiration and eviction by
 * priority. Callers insert values through CacheStoreBase, which wraps each value in a CacheItem
 * that carries a sliding or an absolute expiration checker. HashtableCacheStore holds the items in
 * a Hashtable and hands back the item that was previously stored under the same key. Inserts,
 * removals and sweeps take the store's writer lock, and nested calls reuse a lock that is already
 * held. A poll timer sweeps out expired items. When Count exceeds the maximum, an expiration sweep
 * runs first, and then the removable items with the lowest priority and the oldest access are
 * evicted.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Security.Permissions;
using System.Security;
using System.Threading;
using System.Web.Caching;

using TELVINIA.Utils;

using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Threading;
using CacheDependency = System.Web.Caching.CacheDependency;

namespace TELVINIA.Utils.Caching
{
	#region Enumerations

	/// <summary>
	/// PriorityDateComparer subtracts these integers, so Low (1) items are evicted before High (5)
	/// items. Default and Normal share the value 3 and count as equal. Clean-up skips NotRemovable
	/// items.
	/// </summary>
	public enum CacheItemPriority
	{
		Low = 1,
		BelowNormal = 2,
		Default = 3,
		Normal = 3,
		AboveNormal = 4,
		High = 5,
		NotRemovable = 6,
	}

	public delegate void CacheItemRemovedCallback(string key,
		object value, CacheItemRemovedReason reason);

	/// <summary>
	/// Values 1 to 4 are followed by a separate range that starts at 100. RemovedByUser and
	/// RemovedByCleanUp share 101, so once a reason is stored the two cannot be told apart.
	/// </summary>
	public enum CacheItemRemovedReason
	{
		Removed = 1,
		Expired = 2,
		Underused = 3,
		DependencyChanged = 4,
		Undefined = 100,
		RemovedByUser = 101,
		RemovedByCleanUp = 101,
		Other = 102,
	}

	#endregion

	/// <summary>
	/// Wraps one cached value together with its key, clean-up priority, last-access time, hit count
	/// and the expiration checkers that decide when it is stale. It also remembers the store that
	/// holds it, so it can remove itself.
	/// </summary>
	public class CacheItem
	{
		/// <summary>
		/// Set while the item sits in a store and cleared on removal; IsInCacheStore and
		/// RemoveFromCache depend on it.
		/// </summary>
		private CacheStoreBase _cacheStoreBase;
		private CacheItemRemovedReason _cacheRemovalReason;

		private string _key;
		private object _itemValue;
		private CacheItemPriority _priority;
		private DateTime _lastAccessed;
		private ArrayList _expirationCheckers;
		/// <summary>
		/// When true, reading Value after expiry returns null instead of the stale value.
		/// </summary>
		private bool _invalidateValueWhenExpired = true;
		
		private int _hits = 0;

		public CacheItem(string key, object cachedValue)
			: this(key, cachedValue, CacheItemPriority.Default)
		{}

		public CacheItem(string key, object cachedValue,
			CacheItemPriority cleanUpPriority)
		{
			this.init(key, cachedValue, cleanUpPriority);

			this._cacheStoreBase = null;
			this._expirationCheckers = new ArrayList();
			this._cacheRemovalReason = CacheItemRemovedReason.Undefined;
		}

		private void init(string key, object cachedValue,
			CacheItemPriority cleanUpPriority)
		{
			this._key = key;

			this._itemValue = cachedValue;
			this._priority = cleanUpPriority;
			// Construction counts as the first access, so a sliding expiration starts running as
			// soon as the item is created.
			this._lastAccessed = DateTime.Now;
		}

		internal void AddedToCacheStore(CacheStoreBase cacheStoreBase)
		{
			// The reason is reset to Undefined on each add, so an item that is added again does
			// not keep the reason from an earlier removal.
			this._cacheRemovalReason = CacheItemRemovedReason.Undefined;
			this._cacheStoreBase = cacheStoreBase;
		}

		internal void RemovedFromCacheStore(CacheStoreBase cacheStoreBase,
			CacheItemRemovedReason reason)
		{
			this._cacheRemovalReason = reason;
			this._cacheStoreBase = null;
		}

		public string Key
		{
			get { return this._key; }
		}

		public object Value
		{
			get { return this.getValue(true); }
		}

		public object ValueWithNoReset
		{
			get { return this.getValue(false); }
		}

		/// <summary>
		/// Expiry is checked before the last-access time is reset, so reading a sliding item that
		/// has already timed out does not bring it back. Hits are counted only when the value is
		/// handed out. For example, with invalidation on and an expired checker, the method returns
		/// null and Hits stays unchanged.
		/// </summary>
		internal object getValue(bool resetLastAccess)
		{
			if ((this.HasExpired()) && (this._invalidateValueWhenExpired))
				return null;

			if (resetLastAccess) this.ResetLastAccess();

			this._hits++;

			return this._itemValue;
		}

		/// <summary>
		/// Returns the stored value with no expiry check, no access reset and no hit count.
		/// </summary>
		internal object getValueWithNoCheck()
		{
			return this._itemValue;
		}


		public void ResetLastAccess()
		{
			this._lastAccessed = DateTime.Now;
		}

		public CacheItemPriority CleanUpPriority
		{
			get { return this._priority; }
		}

		public DateTime LastAccess
		{
			get { return this._lastAccessed; }
		}

		public bool IsInCacheStore
		{
			get { return (this._cacheStoreBase != null); }
		}

		public int Hits
		{
			get { return this._hits; }
		}

		public void ResetHits()
		{
			this._hits = 0;
		}

		public bool InvalidateValueWhenExpired
		{
			get { return this._invalidateValueWhenExpired; }
			set { this._invalidateValueWhenExpired = value; }
		}


		/// <summary>
		/// Only NotRemovable items are protected; DoCleanUp may evict an item of any other
		/// priority.
		/// </summary>
		public bool CanBeRemovedByCleanUp
		{
			get { return !(this._priority == CacheItemPriority.NotRemovable); }
		}

		/// <summary>
		/// A checker that is already in the list is ignored. Initialize runs before the checker is
		/// stored, so if Initialize throws, the checker is never added.
		/// </summary>
		public void AddExpirationChecker(ICacheItemExpirationChecker checker)
		{
			if (this._expirationCheckers.Contains(checker)) return;

			lock(this._expirationCheckers.SyncRoot)
			{
				checker.Initialize(this);
				this._expirationCheckers.Add(checker);
			}
		}

		/// <summary>
		/// The item counts as expired as soon as any one checker reports expiry; an item with no
		/// checkers never expires.
		/// </summary>
		public bool HasExpired()
		{
			lock (this._expirationCheckers.SyncRoot)
			{
				foreach(ICacheItemExpirationChecker cip in this._expirationCheckers)
				{
					if (cip.HasExpired())
					{
						Debug.WriteLine("TELVINIA.Utils.Caching.CacheItem.HasExpired - item expired by " + cip.ToString());
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Does nothing for an item that is not in a store; otherwise the removal goes through the
		/// store with reason RemovedByUser.
		/// </summary>
		public void RemoveFromCache()
		{
			if (this._cacheStoreBase != null)
				this._cacheStoreBase.Remove(this);
		}
	} // CacheItem

	/// <summary>
	/// Contract for pluggable expiry rules. CacheItem calls Initialize once when the checker is
	/// attached and polls HasExpired on each expiry test.
	/// </summary>
	public interface ICacheItemExpirationChecker
	{
		bool HasExpired();
		void SetAccessed();
		void Initialize(CacheItem owningCacheItem);
	}
	
	#region CacheStoreBase

	/// <summary>
	/// Shared logic for cache stores. It builds items from Insert arguments, runs the poll timer,
	/// decides when clean-up is due and serializes changes through a reader/writer synchronizer.
	/// Subclasses supply the storage, Count, lookup, the per-item expiry sweep and the eviction
	/// step.
	/// </summary>
	public abstract class CacheStoreBase : IDisposable, ICacheStore
	{
		/// <summary>
		/// Sentinel values that Insert compares against: an absolute time of MaxValue, or a sliding
		/// span of zero, means that kind of expiration is not used.
		/// </summary>
		public static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;
		public static readonly TimeSpan	NoSlidingExpiration = TimeSpan.Zero;

		private CacheExpirationTimer _expirationTimer;
		private Synchronizer<object> _synchronizer;

		protected abstract CacheItem GetCachedItem(string key,
			bool acquireLock);

		protected abstract int MaxItemsForCleanUp {get;}
		public abstract void RemoveAll();

		/// <summary>
		/// Only this constructor creates the expiration timer. A non-positive cycle falls back to
		/// 30 seconds; for example, -1 gives a period of 30 * 1000 = 30000 ms. Each tick runs the
		/// private expiry sweep.
		/// </summary>
		protected CacheStoreBase(int expirationPollCycleInSeconds)
			: this()
		{
			if (expirationPollCycleInSeconds <= 0)
				expirationPollCycleInSeconds = 30;
			
			this._expirationTimer = new CacheExpirationTimer(
				new TimerCallback(this.checkAllItemsForExpiration),
				expirationPollCycleInSeconds*1000);
		}

		object synchronizerLock = new object();
		protected CacheStoreBase()
		{
			this._synchronizer = new Synchronizer<object>(synchronizerLock, false);
		}

		/// <summary>
		/// Creates the synchronizer on first use if it is missing, using the same lock object as
		/// the constructor.
		/// </summary>
		protected Synchronizer<object> Synchronizer
		{
			get 
			{
				if (this._synchronizer == null)
					this._synchronizer = new Synchronizer<object>(synchronizerLock, false);

				return this._synchronizer;
			}
		}

		public abstract int Count { get; }

		#region Get/Set Methods

		public virtual CacheItem GetCachedItem(string key)
		{
			return this.GetCachedItem(key, true);
		}


		/// <summary>
		/// Base bookkeeping that runs after a subclass has stored the item. It binds the item to
		/// this store, triggers clean-up once Count exceeds the maximum and starts the poll timer.
		/// It always returns null; HashtableCacheStore returns the replaced item instead.
		/// </summary>
		public virtual CacheItem Add(CacheItem item)
		{
			item.AddedToCacheStore(this);
	
			if (this.Count > this.MaxItemsForCleanUp) this.doCleanUp();

			this._expirationTimer.Start();

			return null;
		}

		/// <summary>
		/// Returns the value previously cached under the key (null if it is absent or expired),
		/// then inserts the new value. In HashtableCacheStore the new value replaces the old entry.
		/// </summary>
		public object Add(string key, object value,
			CacheDependency dependencies,	DateTime absoluteExpiration,
			TimeSpan slidingExpiration,	CacheItemPriority priority,
			CacheItemRemovedCallback onRemoveCallback)
		{
			object thisObject = this.Get(key);
	
			this.Insert(key, value, false, dependencies, absoluteExpiration,
				slidingExpiration, priority, onRemoveCallback);

			return thisObject;
		}

		public virtual object Remove(CacheItem item)
		{
			return this.Remove(item, CacheItemRemovedReason.RemovedByUser);
		}

		/// <summary>
		/// Looks the item up without taking a read lock. The returned value is read through Value,
		/// so an expired item yields null even though it is still removed.
		/// </summary>
		public object Remove(string key)
		{
			CacheItem thisObject = this.GetCachedItem(key, false);
			if (thisObject == null) return null;

			object item = thisObject.Value;
			this.Remove(thisObject, CacheItemRemovedReason.RemovedByUser);

			return item;
		}

		/// <summary>
		/// Reads the value before unbinding the item, so the caller gets it back. The poll timer
		/// stops once the store is empty. Subclasses remove the entry from storage before calling
		/// this method, so Count is already up to date.
		/// </summary>
		protected virtual object Remove(CacheItem item,
			CacheItemRemovedReason reason)
		{
			object value = item.Value;
			item.RemovedFromCacheStore(this, reason);

			if (this.Count == 0) this._expirationTimer.Stop();

			return value;
		}

		/// <summary>
		/// Runs under the writer lock with the timer paused. An expiry sweep runs first, because
		/// dropping expired items may bring Count back within the limit. Only if Count is still
		/// over the limit does the subclass evict by priority.
		/// </summary>
		private void doCleanUp()
		{
			Debug.WriteLine("TELVINIA.Utils.Caching.CacheStoreBase.DoCleanUp started");

			this.DoActionWithWriterLock(
				delegate(object x)
				{
					this._expirationTimer.Suspend();

					this.CheckAllItemsForExpiration();
					if (this.Count > this.MaxItemsForCleanUp)
						this.DoCleanUp();

					this._expirationTimer.Resume();
				}
			);

			Debug.WriteLine("TELVINIA.Utils.Caching.CacheStoreBase.DoCleanUp finished");
		}

		protected abstract void DoCleanUp();
		/// <summary>
		/// Entry point for an on-demand sweep; it takes the same path as a timer tick.
		/// </summary>
		public void CheckAllItemsForExpiration()
		{
			this.checkAllItemsForExpiration(null);
		}

		protected abstract void CheckAllItemsForExpiration(object o);

		public object Get(string key)
		{
			return this.GetCachedItemValue(key);
		}

		public virtual object GetCachedItemValue(string key)
		{
			CacheItem thisObject = this.GetCachedItem(key);
			return (thisObject == null ? null : thisObject.Value);
		}

		public void Insert(string key, object value)
		{
			this.Insert(key, value, false, null, NoAbsoluteExpiration, NoSlidingExpiration,
				CacheItemPriority.Default, null);
		}

		public void Insert(string key, object value, CacheDependency dependencies)
		{
			this.Insert(key, value, false, dependencies, NoAbsoluteExpiration,
				NoSlidingExpiration, CacheItemPriority.Default, null);
		}

		public void Insert(string key, object value,
			CacheDependency dependencies, DateTime absoluteExpiration,
			TimeSpan slidingExpiration)
		{
			this.Insert(key, value, false, dependencies, absoluteExpiration,
				slidingExpiration, CacheItemPriority.Default, null);
		}

		/// <summary>
		/// Only one checker is attached, and a non-zero sliding span wins over an absolute time;
		/// for example, a 5-minute sliding span plus an absolute time gives a sliding checker only.
		/// With removeExisting, the old entry is removed first, and that removal reuses the writer
		/// lock that is already held.
		/// </summary>
		public virtual void Insert(string key, object value, bool removeExisting,
			CacheDependency dependencies,
			DateTime absoluteExpiration, TimeSpan slidingExpiration,
			CacheItemPriority priority, CacheItemRemovedCallback onRemoveCallback)
		{
			this.DoActionWithWriterLock(
				delegate(object x)
				{
					if (removeExisting)
					{
						this.Remove(key);
					}

					CacheItem newCachedItem = new CacheItem(key, value, priority);
					if (slidingExpiration != TimeSpan.Zero)
						newCachedItem.AddExpirationChecker(
							new SlidingTimeExpirationChecker(slidingExpiration));
					else if (absoluteExpiration != DateTime.MaxValue)
						newCachedItem.AddExpirationChecker(
							new AbsoluteTimeExpirationChecker(absoluteExpiration));

					this.Add(newCachedItem);
				}
			);
		}

		/// <summary>
		/// checks all items in cache if they exceeded their limits and remove them from cache
		/// </summary>
		/// <param name="o"></param>
		private void checkAllItemsForExpiration(object o)
		{
			this.DoActionWithWriterLock(
				delegate(object x)
				{
					// The timer is paused while the sweep runs and resumed afterwards.
					this._expirationTimer.Suspend();

					this.CheckAllItemsForExpiration(o);

					this._expirationTimer.Resume();
				}
			);
		}

		/// <summary>
		/// Runs the action directly when the synchronizer reports the write lock as held, and
		/// otherwise acquires the lock through Write. This lets nested calls, such as Insert
		/// calling Add, which calls doCleanUp, share one lock instead of acquiring it again.
		/// </summary>
		protected void DoActionWithWriterLock(Action<object> action)
		{
			if (this.Synchronizer.IsWriteLockHeld)
			{
				action(null);
			}
			else
			{
				this.Synchronizer.Write(action);
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an explicit Dispose stops the timer; the finalizer passes false and leaves the
		/// timer alone.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this._expirationTimer.Stop();
			}
		}

		#endregion

		~CacheStoreBase()
		{
			this.Dispose(false);
		}
	} // CacheStoreBase

	#endregion

	#region PriorityDateComparer

	/// <summary>
	/// Sorting comparer for cached items combine their cleanup priority
	/// and last accessed timestamp.
	/// </summary>
	internal class PriorityDateComparer : IComparer
	{
		private Hashtable _originalItems;

		internal PriorityDateComparer(Hashtable originalItems)
		{
			this._originalItems = originalItems;
		}

		#region IComparer Members

		/// <summary>
		/// Receives Hashtable keys and compares the items stored under them. The item with the
		/// lower priority sorts first; if the priorities are equal, the item with the earlier
		/// LastAccess sorts first. For example, a Low item accessed recently sorts before a Normal
		/// item accessed long ago, because 1 - 3 = -2.
		/// </summary>
		public int Compare(object left, object right)
		{
			CacheItem leftItem = this._originalItems[left] as CacheItem;
			CacheItem rightItem = this._originalItems[right] as CacheItem;

			lock(rightItem)
			{
				lock (leftItem)
				{
					if ((rightItem == null) && (leftItem == null))
					{
						return 0;
					}
					else if (leftItem == null)
					{
						return -1;
					}
					else if (rightItem == null)
					{
						return 1;
					}
					else
					{
						return leftItem.CleanUpPriority == rightItem.CleanUpPriority
							? leftItem.LastAccess.CompareTo(rightItem.LastAccess)
							: (int)leftItem.CleanUpPriority - (int)rightItem.CleanUpPriority;
					}
				}
			}
		}

		#endregion
	} // PriorityDateComparer 

	#endregion

	#region HashtableCacheStore

	/// <summary>
	///  Keeps cache items in hashtable.
	/// </summary>
	public class HashtableCacheStore : CacheStoreBase
	{
		/// <summary>
		/// Shared store that holds at most 1000 items, evicts 50 per clean-up and polls for expiry
		/// every 10 seconds. For example, adding the 1001st item triggers a sweep, and if Count is
		/// still 1001, eviction brings it down to 951.
		/// </summary>
		public static readonly HashtableCacheStore CommonStore 
			= new HashtableCacheStore(1000, 50, 10);

		private int _maxItems;
		private int _itemsCountToClean;
		
		private Hashtable _store = new Hashtable();

		/// <summary>
		/// Unlimited size means Add never triggers clean-up by count, because Count cannot exceed
		/// int.MaxValue. This constructor also sets 1000 items per clean-up and the 30-second
		/// default poll.
		/// </summary>
		public HashtableCacheStore()
			: base(-1)
		{
			this._maxItems = int.MaxValue;
			this._itemsCountToClean = 1000;
		}

		/// <summary>
		/// A non-positive maximum means unlimited, and a non-positive clean-up count becomes 1000.
		/// </summary>
		public HashtableCacheStore(int maxItemsCount,
			int itemsToRemoveAtCleanUp,	int expirationPollCycleInSeconds)
			: base(expirationPollCycleInSeconds)
		{
			this._maxItems = maxItemsCount;
			if (this._maxItems <= 0) this._maxItems = int.MaxValue;

			this._itemsCountToClean = itemsToRemoveAtCleanUp;
			if (this._itemsCountToClean <= 0) this._itemsCountToClean = 1000;
		}

		/// <summary>
		/// Takes a read lock only when asked to and when the write lock is not already held. Every
		/// hit resets the item's last-access time, including internal lookups from Add and
		/// Remove(string), so those lookups also extend a sliding expiration.
		/// </summary>
		protected override CacheItem GetCachedItem(string key,
			bool acquireLock)
		{
			CacheItem item = null;

			if ((acquireLock) && (!this.Synchronizer.IsWriteLockHeld))
			{
				this.Synchronizer.Read(
					delegate(object x)
					{
						item = this._store[key] as CacheItem;
					}
				);
			}
			else
			{
				item = this._store[key] as CacheItem;
			}

			if (item != null) item.ResetLastAccess();

			return item;
		}

		public override int Count
		{
			get { return this._store.Count; }
		}

		protected override int MaxItemsForCleanUp
		{
			get { return this._maxItems; }
		}

		#region Get/Set Methods

		/// <summary>
		/// Null items and items already bound to a store are rejected with null. Under the writer
		/// lock, any entry with the same key is replaced and returned. Then base.Add binds the new
		/// item and may trigger clean-up.
		/// </summary>
		public override CacheItem Add(CacheItem item)
		{
			if (item == null) return null;
			if (item.IsInCacheStore) return null;

			string key = item.Key;

			CacheItem orgItem = null;
			this.DoActionWithWriterLock(
				delegate(object x)
				{
					orgItem = this.GetCachedItem(key, false);
	
					this._store.Remove(key);
					this._store.Add(key, item);

					base.Add(item);
				}
			);

			return orgItem;
		}

		/// <summary>
		/// If the write lock is already held, the entry is dropped directly and null is returned.
		/// Otherwise an upgradeable read checks that the key is present and captures the value,
		/// then upgrades to a write lock for the removal and returns the captured value. An absent
		/// key gives null.
		/// </summary>
		protected override object Remove(CacheItem item,
			CacheItemRemovedReason reason)
		{
			if (item == null) return null;

			object result = null;

			if (this.Synchronizer.IsWriteLockHeld)
			{
				this._store.Remove(item.Key);

				base.Remove(item, reason);
			}
			else
			{
				this.Synchronizer.UpgradeableRead(
					delegate(object x)
					{
						string key = item.Key;
	
						if (!this._store.Contains(key)) return;
						object resultFromAction = item.Value;
	
						this.DoActionWithWriterLock(
							delegate(object xx)
							{
								this._store.Remove(key);
	
								base.Remove(item, reason);
							}
						);
	
						result = resultFromAction;
					}
				);
			} // else

			return result;
		}

		/// <summary>
		/// Iterates over a copy because Remove changes _store, and enumerating a Hashtable while it
		/// changes throws.
		/// </summary>
		public override void RemoveAll()
		{
			this.DoActionWithWriterLock(
				delegate(object x)
				{
					Hashtable newStore = new Hashtable(this._store);

					foreach (DictionaryEntry item in newStore)
					{
						this.Remove(item.Value as CacheItem, CacheItemRemovedReason.RemovedByUser);
					}
				}
			);
		}

		/// <summary>
		/// SortedList copies the entries in PriorityDateComparer order, so removing items from
		/// _store does not disturb the loop. Items are taken lowest priority and oldest access
		/// first, NotRemovable items are skipped, and the loop stops after _itemsCountToClean
		/// removals.
		/// </summary>
		protected override void DoCleanUp()
		{
			Debug.WriteLine("HashTableCacheStore.DoCleanUp started");

			SortedList sortedList = new SortedList(this._store,
				new PriorityDateComparer(this._store));

			int revemedItemsCounter = 0;

			foreach(CacheItem cachedItem in sortedList.Values)
			{
				if (cachedItem.CanBeRemovedByCleanUp)
				{
					this.Remove(cachedItem, CacheItemRemovedReason.RemovedByUser);

					revemedItemsCounter++;
	
					if (revemedItemsCounter == this._itemsCountToClean)
					{
						break;
					}
				}
			}

			writeDebugLog(null, "HashTableCacheStore.DoCleanUp finished, "
				+ revemedItemsCounter.ToString() + " items removed");
		}

		/// <summary>
		/// The log provider is fetched once and passed to each writeDebugLog call. The loop runs
		/// over a clone for the same reason as RemoveAll, and expired items are removed with reason
		/// Expired.
		/// </summary>
		protected override void CheckAllItemsForExpiration(object o)
		{
			ILogProvider log = ServiceContainer.ApplicationServiceContainer
				.GetService<ILogProvider>();

			writeDebugLog(log, "HashTableCacheStore.CheckAllItemsForExpiration started");

			Hashtable newStore = this._store.Clone() as Hashtable;

			foreach(CacheItem cachedItem in newStore.Values)
			{
				if (cachedItem.HasExpired())
				{
					writeDebugLog(log, "HashTableCacheStore.CheckAllItemsForExpiration - item expired");

					this.Remove(cachedItem, CacheItemRemovedReason.Expired);
				}
			}

			writeDebugLog(log, "HashTableCacheStore.CheckAllItemsForExpiration finished");
		}

		/// <summary>
		/// Falls back to Debug output when no log provider is registered.
		/// </summary>
		private void writeDebugLog(ILogProvider log, string text)
		{
			if (log == null)
				log = ServiceContainer.ApplicationServiceContainer
					.GetService<ILogProvider>();

			if (log != null)
			{
				log.LogItem(LogItemTypes.TraceDebug, (string)null, (string)null, (string)null, (string)null, text, (string)null);
			}
			else
			{
				Debug.WriteLine(text, "QIPortal");
			}
		}

		#endregion
	} // class HashtableCacheStore

	#endregion
	
	#region Expiration Checkers

	/// <summary>
	/// Never reports expiry, so an item with only this checker stays until it is removed or
	/// evicted.
	/// </summary>
	public class NeverExpiringExpirationChecker : ICacheItemExpirationChecker
	{
		public bool HasExpired()
		{
			return false;
		}
		public void SetAccessed()
		{
			return;
		}
		public void Initialize(CacheItem cacheItem)
		{
			return;
		}
	}

	public class SlidingTimeExpirationChecker : ICacheItemExpirationChecker
	{
		private TimeSpan _slidingExpiration;
		private CacheItem _cacheItem = null;

		/// <summary>
		/// A span under one second is rejected with ArgumentException.
		/// </summary>
		public SlidingTimeExpirationChecker(TimeSpan slidingExpiration)
		{
			if (slidingExpiration.TotalSeconds < 1)
				throw new ArgumentException("Sliding Expiration time must be greater then 1 second.");

			this._slidingExpiration = slidingExpiration;
		}
		#region ICacheItemExpirationChecker Members

		/// <summary>
		/// The item is expired once the current time is at or past the last access plus the span,
		/// with both times in UTC; for example, a last access at t with a 30-second span expires at
		/// t + 30 s. This relies on Initialize having set the owning item.
		/// </summary>
		public bool HasExpired()
		{
			DateTime lastAccessUTC = this._cacheItem.LastAccess.ToUniversalTime();
			DateTime nowUTC = DateTime.Now.ToUniversalTime();
			long ticks = lastAccessUTC.Ticks + this._slidingExpiration.Ticks;

			return nowUTC.Ticks >= ticks;
		}
		public void SetAccessed()
		{
			return;
		}
		public void Initialize(CacheItem cacheItem)
		{
			this._cacheItem = cacheItem;
		}

		#endregion
	}

	/// <summary>
	/// The item expires once the current time reaches the given point in time. Both times are
	/// converted to UTC before comparing.
	/// </summary>
	public class AbsoluteTimeExpirationChecker : ICacheItemExpirationChecker
	{
		private DateTime _absoluteExpiration;

		public AbsoluteTimeExpirationChecker(DateTime absoluteExpiration)
		{
			this._absoluteExpiration = absoluteExpiration;
		}
		#region ICacheItemExpirationChecker Members

		public bool HasExpired()
		{
			return DateTime.Now.ToUniversalTime() >= this._absoluteExpiration.ToUniversalTime();
		}
		public void SetAccessed()
		{
			return;
		}
		public void Initialize(CacheItem cacheItem)
		{
			return;
		}

		#endregion
	}

	/// <summary>
	/// Expires the item once the object held by its WeakReference value has been collected.
	/// </summary>
	public class WeakReferenceExpirationChecker : ICacheItemExpirationChecker
	{
		private WeakReference _cachedObject = null;

		#region ICacheItemExpirationChecker Members

		public WeakReferenceExpirationChecker ()
		{
		}
		public bool HasExpired()
		{
			// Before Initialize runs, the checker never reports expiry.
			if (this._cachedObject == null) return false;
			return !this._cachedObject.IsAlive;
		}
		public void SetAccessed()
		{
			return;
		}
		/// <summary>
		/// The cached value itself must be a WeakReference; otherwise ArgumentException is thrown
		/// and the checker is not attached. Reading the value through getValue(false) also counts a
		/// hit. If the item has already expired with invalidation on, the value reads as null and
		/// this throws as well.
		/// </summary>
		public void Initialize(CacheItem cacheItem)
		{
			this._cachedObject = cacheItem.getValue(false) as WeakReference;
			if (this._cachedObject == null) 
				throw new ArgumentException("Cached Item is not of WeakReference Type.");
		}

		#endregion
	}

	#endregion
} // Caching
