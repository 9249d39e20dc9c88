using System.Collections.Generic;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Registry of the entity factories, keyed by the entity type (or any other ID). A factory is
    /// registered as an instance (shared) or as its type (EntityHelper creates one per call).
    /// </summary>
    public class EntityFactoriesManager : IEntityFactoriesManager
    {
        private readonly Dictionary<object, object> _factories = new Dictionary<object, object>();

        public void AddFactory(object factoryId, object factoryInstance)
        {
            lock (_factories)
                _factories[factoryId] = factoryInstance;
        }

        public void RemoveFactory(object factoryId)
        {
            lock (_factories)
                _factories.Remove(factoryId);
        }

        public object GetFactory(object factoryId)
        {
            object factory;
            lock (_factories)
                return _factories.TryGetValue(factoryId, out factory) ? factory : null;
        }

        public object GetFactory<T>()
        {
            return GetFactory(typeof(T));
        }
    }
}
