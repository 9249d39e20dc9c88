/*
 * Defines a cache store over System.Web.Caching types. Items go in through Add or Insert, with
 * optional dependencies, absolute or sliding expiry, priority and a removal callback. They come
 * back by key, and leave through Remove, RemoveAll or an explicit expiry sweep.
 */
using System;
using System.Web.Caching;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Diagnostics;

namespace TELVINIA.Utils.Caching {
  public interface ICacheStore {
    CacheItem Add(CacheItem item);

    object Add(string key, object value,
               CacheDependency dependencies, DateTime absoluteExpiration,
               TimeSpan slidingExpiration, CacheItemPriority priority,
               CacheItemRemovedCallback onRemoveCallback);

    int Count { get; }

    object Get(string key);

    object GetCachedItemValue(string key);

    CacheItem GetCachedItem(string key);

    void CheckAllItemsForExpiration();

    void Insert(string key, object value);

    void Insert(string key, object value, CacheDependency dependencies);

    void Insert(string key, object value, CacheDependency dependencies,
                DateTime absoluteExpiration, TimeSpan slidingExpiration);

    /// <summary>
    /// The widest Insert overload, and the only one with a removeExisting flag, which no Add
    /// overload takes.
    /// </summary>
    void Insert(string key, object value, bool removeExisting,
                CacheDependency dependencies, DateTime absoluteExpiration,
                TimeSpan slidingExpiration, CacheItemPriority priority,
                CacheItemRemovedCallback onRemoveCallback);

    object Remove(CacheItem item);

    object Remove(string key);

    void RemoveAll();
  }
}
