using System;
using System.Collections;
using System.Reflection;

using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Reflection
{
    /// <summary>
    /// Сacheable class properties
    /// </summary>
    public class PropertyCache
    {
        /// <summary>
        /// Получить кешируемое свойство класса. Если свойство и так закешировано, то запрашиваемый объект возвращается из кеша.
        /// В случае GetProperty, если свойство есть, но было запрошено несколько раз, возвращается ранее кешированный объект, что позволяет избежать повторного захвата памяти.
        /// </summary>
        public PropertyInfo GetProperty(Type type, string propertyName)
        {
            // An empty array, not null, so the lookup below matches only a property without index
            // parameters.
            return GetProperty(type, propertyName, new Type[0]);
        }

        /// <summary>
        /// Получить кешируемое свойство класса. Если свойство и так закешировано, то запрашиваемый объект возвращается из кеша.
        /// В случае GetProperty, если свойство есть, но было запрошено несколько раз, возвращается ранее кешированный объект, что позволяет избежать повторного захвата памяти.
        /// </summary>
        public PropertyInfo GetProperty(Type type, string propertyName, Type[] types)
        {
            return this.GetProperty(
                type,
                propertyName,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
                types);
        }

        /// <summary>
        /// Получить кешируемое свойство класса. Если свойство и так закешировано, то запрашиваемый объект возвращается из кеша.
        /// В случае GetProperty, если свойство есть, но было запрошено несколько раз, возвращается ранее кешированный объект, что позволяет избежать повторного захвата памяти.
        /// </summary>
        public PropertyInfo GetProperty(Type type, string propertyName, BindingFlags bindingAttr, Type[] types)
        {
            // The key is built from type GUIDs, so two types sharing a GUID would share cache
            // entries.
            string cachePropertyName = makeCachePropertyName(type, propertyName, types);

            PropertyInfo info = this._cache[cachePropertyName] as PropertyInfo;

            // A stored null means the property was looked up before and not found; Contains tells
            // that miss apart from a key never seen, so a miss is not retried.
            if (info == null && this._cache.Contains(cachePropertyName) == false)
            {
                // Type.GetProperty throws AmbiguousMatchException when several properties match,
                // for example a new property hiding a base one; the catch then falls back to a
                // name scan.
                try
                {
                    info = type.GetProperty(
                        propertyName,
                        bindingAttr,
                        null,
                        null,
                        types,
                        null);
                }
                catch
                {
                    StringComparison cmpType;
                    bool ignoreCase = (bindingAttr & BindingFlags.IgnoreCase) == BindingFlags.IgnoreCase;

                    if (ignoreCase)
                    {
                        cmpType = StringComparison.InvariantCultureIgnoreCase;
                    }
                    else
                    {
                        cmpType = StringComparison.InvariantCulture;
                    }

                    // This scan ignores bindingAttr and types and takes the first public property
                    // whose name matches, with case ignored only when IgnoreCase was passed.
                    PropertyInfo[] propInfos = type.GetProperties();
                    foreach (PropertyInfo propInfo in propInfos)
                    {
                        if (propertyName.Equals(propInfo.Name, cmpType))
                        {// property name found
                            info = propInfo;

                            // The scan matched on name alone, so the entries cached below are
                            // keyed without parameter types.
                            types = null;

                            break;
                        }
                    }
                }

                if (info != null)
                {
                    string name = info.Name;

                    // Обновление кеша для вызываемого типа
                    string cacheName = this.makeCachePropertyName(info.ReflectedType, name, types);

                    // Хинтинг для оптимизации вызова свойства для базового класса после вызова для производных
                    // подразумевается, что переданный параметр type - всегда наследник DeclaringType
                    string contrCacheName = this.makeCachePropertyName(info.DeclaringType, name, types);

                    // Reads elsewhere are unlocked; only the adds are serialized so that two
                    // threads cannot add the same key and throw.
                    lock (this._cache.SyncRoot)
                    {
                        if (!this._cache.ContainsKey(cacheName))
                        {
                            this._cache.Add(cacheName, info);
                        }

                        // Also cached under the declaring type, so a later lookup on the base
                        // class hits the cache without reflection.
                        if (!info.DeclaringType.Equals(info.ReflectedType) && !this._cache.Contains(contrCacheName))
                        {
                            this._cache.Add(contrCacheName, info);
                        }
                    }
                }
                else
                {
                    // Remembers the miss; the unlocked write is allowed by Hashtable's
                    // single-writer rule.
                    this._cache[cachePropertyName] = null;
                }
            }
            else
            {
                // Counted without Interlocked, so Hits is approximate under concurrency.
                this._hits++;
            }

            // A local miss falls through to the parent, always with the default public instance
            // and static flags, not bindingAttr.
            if (info == null && this._parentCache != null)
                info = this._parentCache.GetProperty(type, propertyName, types);
            return info;
        }

        /// <summary>
        /// Получить все свойства класса, кроме статических свойств базового класса.
        /// Возвращаемый список свойств класса кешируется.
        /// </summary>
        public PropertyInfo[] GetAllProperties(Type type)
        {
            return this.GetAllProperties(type,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        }

        /// <summary>
        /// Получить все свойства класса, кроме статических свойств базового класса.
        /// Возвращаемый список свойств класса кешируется.
        /// </summary>
        public PropertyInfo[] GetAllProperties(Type type, BindingFlags bindingFlags)
        {
            // The "*ALL*" key ignores bindingFlags, so the first call's flags decide what later
            // calls get for that type.
            string cachePropertyName = this.makeCachePropertyName(type, "*ALL*", null);

            PropertyInfo[] props = this._cache[cachePropertyName] as PropertyInfo[];

            if (props == null)
            {
                if (this._parentCache != null)
                    props = this._parentCache.GetAllProperties(type);
                if (props == null)
                {
                    props = type.GetProperties(bindingFlags);
                    this._cache[cachePropertyName] = props;
                }
            }
            else
            {
                this._hits++;
            }

            return props;
        }

        /// <summary>
        /// Сбросить кеш объекта.
        /// </summary>
        public void ClearCache()
        {
            this._cache.Clear();
        }

        /// <summary>
        /// Число обращений к закешированному объекту вместо поиска этого объекта.
        /// </summary>
        public int Hits => this._hits;

        /// <summary>
        /// Приватная функция. Создает уникальный ключ в кеше для имени свойства.
        /// </summary>
        private string makeCachePropertyName(Type type, string propertyName, Type[] types)
        {
            // Keyed by the type's full name: Type.GUID is empty for most types on Mono, so it would
            // make all types share one entry.
            string cacheName = type.AssemblyQualifiedName + "." + propertyName;

            // Without parameter types the key is just "type.name", the same key an indexer-less
            // lookup produces.
            if (!Collections.Tools.IsNullOrEmpty((types)))
            {
                int count = types.Length;
                for (int i = 0; i < count; i++)
                {
                    cacheName += "." + types[i].AssemblyQualifiedName;
                }
            }

            return cacheName;
        }

        private readonly Hashtable _cache = new Hashtable();
        private int _hits = 0;
        public static readonly PropertyCache CommonCache = new PropertyCache();
        private PropertyCache _parentCache = null;

        public PropertyCache()
        {
            // Every cache falls back to CommonCache. For CommonCache itself the field is still
            // null while it is being built, so it has no parent and the chain ends.
            _parentCache = CommonCache;
        }

        public PropertyCache(PropertyCache parentCache): this()
        {
            // this() runs first and sets CommonCache; this assignment replaces it, and null turns
            // the fallback off.
            _parentCache = parentCache;
        }
    }
}
