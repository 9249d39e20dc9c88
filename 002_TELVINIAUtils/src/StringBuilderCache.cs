using System.Text;

namespace TELVINIA.Utils {
  /// <summary>
  /// There is one cached builder per thread through ThreadStatic, so no locking is needed.
  /// </summary>
  public static class StringBuilderCache {
    private const int MAX_BUILDER_SIZE = 360;
    [System.ThreadStatic]
    private static StringBuilder CachedInstance;

    /// <summary> Аккуратно получить не больше MAX_BUILDER_SIZE и очистить </summary>
    public static StringBuilder Acquire(int capacity = 16) {// String builder cache is local to the current thread
      if(capacity <= MAX_BUILDER_SIZE) {
        StringBuilder sb = CachedInstance;
        if(sb != null) {
          // Avoid stringbuilder block fragmentation by getting a new StringBuilder
          // when the requested size is larger than the current capacity
          if(capacity <= sb.Capacity) {
            // It is cleared from the cache while lent out, so a second Acquire before Release gets
            // a new builder.
            CachedInstance = null;
            sb.Clear();
            return sb;   // Get StringBuilder size MAX 360 from the cache
          }
        }
      }
      return new StringBuilder(capacity);  // If requested size > cached size then return new StringBuilder with capacity
    }

    /// <summary>Использовать и очистить</summary>
    public static void Use(System.Action<StringBuilder> action, int capacity = 16) {
      var sb = StringBuilderCache.Acquire(capacity);
      try {
        action(sb);
      } finally {
        StringBuilderCache.Release(sb);
      }
    }

    /// <summary>Способ сохранить StringBuilder = возвратить его в Кэш</summary>
    public static void Release(StringBuilder sb) {
      // This overwrites any cached builder, and a builder that grew past 360 is not kept. Do not
      // use sb after Release, because the next Acquire on this thread clears it.
      if(sb.Capacity <= MAX_BUILDER_SIZE) {
        CachedInstance = sb;    // Save StringBuilder (size <= 360) in the cache
      }
    }

    /// <summary>Получить строку из StringBuilder и вернуть последний в Кэш</summary>
    public static string GetStringAndRelease(StringBuilder sb) {
      string result = sb.ToString();
      StringBuilderCache.Release(sb);
      return result;
    }
  }
}
