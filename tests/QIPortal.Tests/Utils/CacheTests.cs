using System;
using System.Threading;
using TELVINIA.Utils.Caching;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class CacheTests
	{
		[Fact]
		public void ItemsExpireAbsoluteOrSlidingAndArePolledOut()
		{
			using (HashtableCacheStore store = new HashtableCacheStore(100, 10, 1))
			{
				store.Insert("abs", "A", null, DateTime.Now.AddMilliseconds(300), CacheStoreBase.NoSlidingExpiration);
				store.Insert("sliding", "S", null, CacheStoreBase.NoAbsoluteExpiration, TimeSpan.FromSeconds(1));
				store.Insert("forever", "F");
				Assert.Equal("A", store.Get("abs"));
				Assert.Equal("S", store.Get("sliding"));

				// The poll timer (1 s) removes both expired items; a busy machine may delay it.
				for (int i = 0; i < 100 && store.Count > 1; i++)
					Thread.Sleep(100);
				Assert.Equal(1, store.Count);
				Assert.Null(store.Get("abs"));
				Assert.Null(store.Get("sliding"));
				Assert.Equal("F", store.Get("forever"));
			}
		}

		[Fact]
		public void CleanUpEvictsLowPriorityItemsFirst()
		{
			using (HashtableCacheStore store = new HashtableCacheStore(3, 2, 60))
			{
				store.Add("low1", 1, null, CacheStoreBase.NoAbsoluteExpiration, CacheStoreBase.NoSlidingExpiration, CacheItemPriority.Low, null);
				store.Add("high", 2, null, CacheStoreBase.NoAbsoluteExpiration, CacheStoreBase.NoSlidingExpiration, CacheItemPriority.High, null);
				store.Add("low2", 3, null, CacheStoreBase.NoAbsoluteExpiration, CacheStoreBase.NoSlidingExpiration, CacheItemPriority.Low, null);
				store.Add("fixed", 4, null, CacheStoreBase.NoAbsoluteExpiration, CacheStoreBase.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

				Assert.Null(store.Get("low1"));
				Assert.Null(store.Get("low2"));
				Assert.Equal(2, store.Get("high"));
				Assert.Equal(4, store.Get("fixed"));
			}
		}
	}
}
