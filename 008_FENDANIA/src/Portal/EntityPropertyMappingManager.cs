using System;
using System.Collections.Generic;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Keeps one property mapper per entity type. With deepInheritanceCheck a type without its own
    /// mapper gets the one of its nearest base class, else of one of its interfaces.
    /// </summary>
    public class EntityPropertyMappingManager : IEntityPropertyMappingManager
    {
        private readonly Dictionary<Type, IEntityPropertyMapper> _mappers = new Dictionary<Type, IEntityPropertyMapper>();

        public IEntityPropertyMapper GetMapper(Type entityType, bool deepInheritanceCheck)
        {
            if (entityType == null) return null;
            lock (_mappers)
            {
                IEntityPropertyMapper mapper;
                if (_mappers.TryGetValue(entityType, out mapper) || !deepInheritanceCheck)
                    return mapper;
                for (Type t = entityType.BaseType; t != null; t = t.BaseType)
                {
                    if (_mappers.TryGetValue(t, out mapper))
                        return mapper;
                }
                foreach (Type i in entityType.GetInterfaces())
                {
                    if (_mappers.TryGetValue(i, out mapper))
                        return mapper;
                }
                return null;
            }
        }

        public IEntityPropertyMapper GetMapper(IEntity entity, bool deepInheritanceCheck)
        {
            return entity == null ? null : GetMapper(entity.GetType(), deepInheritanceCheck);
        }

        public void AddMapper(Type entityType, IEntityPropertyMapper mapper)
        {
            lock (_mappers)
                _mappers[entityType] = mapper;
        }

        public void RemoveMapper(Type entityType)
        {
            lock (_mappers)
                _mappers.Remove(entityType);
        }
    }
}
