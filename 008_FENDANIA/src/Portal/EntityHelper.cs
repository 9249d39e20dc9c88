using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Static access to the entities: finds the factory and the property mapper registered for an
    /// entity type (IEntityFactoriesManager and IEntityPropertyMappingManager services of the
    /// current service container) and runs the operation on them.
    /// A factory registered as a type is created for each call and disposed by
    /// DisposeEntityFactory; a factory registered as an instance is shared and never disposed here.
    /// Insert/Update mark the entity New or not New before the factory saves it.
    /// </summary>
    public static class EntityHelper
    {
        #region Factories

        private static IServiceProvider services
        {
            get { return ServiceContainer.CurrentServiceContainer; }
        }

        public static IEntityFactory GetEntityFactory<T>()
        {
            return GetEntityFactory(typeof(T));
        }

        public static IEntityFactory GetEntityFactory(Type entityType)
        {
            return GetEntityFactory(services, entityType);
        }

        /// <summary>
        /// The factory registered for the type, else for its base classes, else for one of its
        /// interfaces; null when none is registered.
        /// </summary>
        public static IEntityFactory GetEntityFactory(IServiceProvider serviceProvider, Type entityType)
        {
            IEntityFactoriesManager manager = serviceProvider.GetService(typeof(IEntityFactoriesManager)) as IEntityFactoriesManager;
            object factory = findRegistration(manager, entityType);
            if (factory is Type)
                factory = createFactory((Type)factory);
            return factory as IEntityFactory;
        }

        /// <summary>
        /// The factory of an entity definition: a new instance of its factory type, else the one
        /// registered for its entity type.
        /// </summary>
        public static IEntityFactory GetEntityFactory(IEntityDefinition entityDefinition)
        {
            if (entityDefinition.FactoryType != null)
                return createFactory(entityDefinition.FactoryType) as IEntityFactory;
            return GetEntityFactory(entityDefinition.EntityType);
        }

        /// <summary>
        /// Disposes a factory made for one call (created here, or by the caller); the shared
        /// registered instances stay.
        /// </summary>
        public static void DisposeEntityFactory(IEntityFactory entityFactory)
        {
            IDisposable disposable = entityFactory as IDisposable;
            if (disposable == null)
                return;
            Type factoryType;
            if (!_createdFactories.TryGetValue(entityFactory, out factoryType))
            {
                IEntityFactoriesManager manager = services.GetService(typeof(IEntityFactoriesManager)) as IEntityFactoriesManager;
                if (ReferenceEquals(findRegistration(manager, entityFactory.EntityType), entityFactory))
                    return;
            }
            disposable.Dispose();
        }

        /// <summary>
        /// Factories created here for one call.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Type> _createdFactories =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, Type>();

        private static object createFactory(Type factoryType)
        {
            object factory = Activator.CreateInstance(factoryType);
            _createdFactories.Add(factory, factoryType);
            return factory;
        }

        private static object findRegistration(IEntityFactoriesManager manager, Type entityType)
        {
            if (manager == null || entityType == null)
                return null;
            object factory = null;
            for (Type t = entityType; factory == null && t != null; t = t.BaseType)
                factory = manager.GetFactory(t);
            if (factory == null)
            {
                foreach (Type i in entityType.GetInterfaces())
                {
                    factory = manager.GetFactory(i);
                    if (factory != null) break;
                }
            }
            return factory;
        }

        private static IEntityFactory requireFactory(Type entityType)
        {
            IEntityFactory factory = GetEntityFactory(entityType);
            if (factory == null)
                throw new InvalidOperationException(string.Format("No entity factory is registered for {0}.", entityType.FullName));
            return factory;
        }

        private static Type entityTypeOf<T>(IEnumerable<T> entities)
        {
            if (typeof(T) != typeof(object) && typeof(T) != typeof(IEntity))
                return typeof(T);
            T first = entities.FirstOrDefault();
            return first != null ? first.GetType() : typeof(T);
        }

        #endregion Factories

        #region Reading entities

        public static T GetEntityById<T>(object id)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return factory.GetEntityById<T>(id); }
            finally { DisposeEntityFactory(factory); }
        }

        public static T GetEntity<T>(Condition condition)
        {
            return GetEntity<T>(condition, null);
        }

        /// <summary>
        /// The first entity the condition gives in that order; default(T) when there is none.
        /// </summary>
        public static T GetEntity<T>(Condition condition, string orderBy)
        {
            return GetEntities<T>(condition, orderBy, 1).FirstOrDefault();
        }

        public static T GetEntity<T>(string attributeName, object value)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return factory.GetEntities<T>(attributeName, value, null, 1).FirstOrDefault(); }
            finally { DisposeEntityFactory(factory); }
        }

        public static T[] GetEntities<T>()
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return toArray(factory.GetAllEntities<T>()); }
            finally { DisposeEntityFactory(factory); }
        }

        public static T[] GetEntities<T>(Condition condition)
        {
            return GetEntities<T>(condition, null, int.MaxValue);
        }

        public static T[] GetEntities<T>(Condition condition, string orderBy, int maxCount)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return toArray(factory.GetEntities<T>(condition, orderBy, maxCount)); }
            finally { DisposeEntityFactory(factory); }
        }

        public static T[] GetEntities<T>(SelectQueryArgs queryArgs)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return toArray(factory.GetEntities<T>(queryArgs)); }
            finally { DisposeEntityFactory(factory); }
        }

        public static T[] GetEntities<T>(string attributeName, object value)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return toArray(factory.GetEntities<T>(attributeName, value)); }
            finally { DisposeEntityFactory(factory); }
        }

        public static int GetEntitiesCount<T>()
        {
            return GetEntitiesCount<T>(null);
        }

        public static int GetEntitiesCount<T>(Condition condition)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return factory.GetEntitiesCount(condition); }
            finally { DisposeEntityFactory(factory); }
        }

        /// <summary>
        /// One page of entities; the factory must support paging (IPagingFactory).
        /// </summary>
        public static T[] GetEntitiesOnPage<T>(Condition condition, string orderBy, int pageNumber, int pageSize)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try
            {
                IPagingFactory pagingFactory = factory as IPagingFactory;
                if (pagingFactory == null)
                    throw new NotSupportedException(string.Format("The entity factory of {0} does not support paging.", typeof(T).FullName));
                return toArray(pagingFactory.GetEntitiesOnPage<T>(condition, orderBy, pageNumber, pageSize));
            }
            finally { DisposeEntityFactory(factory); }
        }

        private static T[] toArray<T>(IEnumerable<T> entities)
        {
            return entities == null ? new T[0] : entities.ToArray();
        }

        #endregion Reading entities

        #region Creating, saving and removing

        public static T CreateNewEntity<T>()
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { return (T)factory.CreateNewEntity(); }
            finally { DisposeEntityFactory(factory); }
        }

        /// <summary>
        /// A new entity filled with the row's columns as loaded values (nothing modified).
        /// </summary>
        public static T CreateNewEntity<T>(DataRow row)
        {
            T result = CreateNewEntity<T>();
            IEntity entity = result as IEntity;
            if (entity != null && row != null)
            {
                EntityState state = entity.State;
                entity.State = state | EntityState.Loading;
                foreach (DataColumn column in row.Table.Columns)
                    entity[column.ColumnName] = row[column];
                entity.State = (state & ~EntityState.New) | EntityState.Loaded;
            }
            return result;
        }

        public static void SaveEntity(object entity, params string[] updateTestColumns)
        {
            IEntityFactory factory = requireFactory(entity.GetType());
            try
            {
                if (updateTestColumns == null || updateTestColumns.Length == 0)
                    factory.SaveEntity(entity);
                else
                    factory.SaveEntity(entity, updateTestColumns);
            }
            finally { DisposeEntityFactory(factory); }
        }

        /// <summary>
        /// Saves the entity as a new one.
        /// </summary>
        public static void InsertEntity(object entity)
        {
            asEntity(entity).State |= EntityState.New;
            SaveEntity(entity);
        }

        /// <summary>
        /// Saves the entity as an existing one.
        /// </summary>
        public static void UpdateEntity(object entity, params string[] updateTestColumns)
        {
            asEntity(entity).State &= ~EntityState.New;
            SaveEntity(entity, updateTestColumns);
        }

        public static void SaveEntities<T>(IEnumerable<T> entities, params string[] updateTestColumns)
        {
            if (entities == null || !entities.Any())
                return;
            IEntityFactory factory = requireFactory(entityTypeOf(entities));
            try
            {
                if (updateTestColumns == null || updateTestColumns.Length == 0)
                    factory.SaveEntities<T>(entities);
                else
                    factory.SaveEntities<T>(entities, updateTestColumns);
            }
            finally { DisposeEntityFactory(factory); }
        }

        public static void UpdateEntities<T>(IEnumerable<T> entities, params string[] updateTestColumns)
        {
            if (entities == null)
                return;
            foreach (T entity in entities)
                asEntity(entity).State &= ~EntityState.New;
            SaveEntities(entities, updateTestColumns);
        }

        public static void RemoveEntities<T>(Condition condition)
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { factory.RemoveEntities(condition); }
            finally { DisposeEntityFactory(factory); }
        }

        public static void RemoveAllEntities<T>()
        {
            IEntityFactory factory = requireFactory(typeof(T));
            try { factory.RemoveAllEntities(); }
            finally { DisposeEntityFactory(factory); }
        }

        public static bool LockEntity(object entity)
        {
            IEntityFactory factory = requireFactory(entity.GetType());
            try { return factory.LockEntity(entity); }
            finally { DisposeEntityFactory(factory); }
        }

        public static void UnlockEntity(object entity)
        {
            IEntityFactory factory = requireFactory(entity.GetType());
            try { factory.UnlockEntity(entity); }
            finally { DisposeEntityFactory(factory); }
        }

        #endregion Creating, saving and removing

        #region Property mappers

        public static IEntityPropertyMapper GetEntityPropertyMapper<T>()
        {
            return GetEntityPropertyMapper(typeof(T));
        }

        public static IEntityPropertyMapper GetEntityPropertyMapper(Type entityType)
        {
            IEntityPropertyMappingManager manager = services.GetService(typeof(IEntityPropertyMappingManager)) as IEntityPropertyMappingManager;
            return manager == null ? null : manager.GetMapper(entityType, true);
        }

        public static IEntityPropertyMapper GetEntityPropertyMapper(object entity)
        {
            return getMapper(services, asEntity(entity));
        }

        private static IEntityPropertyMapper getMapper(IServiceProvider serviceProvider, IEntity entity)
        {
            IEntityPropertyMappingManager manager = serviceProvider.GetService(typeof(IEntityPropertyMappingManager)) as IEntityPropertyMappingManager;
            return manager == null ? entity as IEntityPropertyMapper : manager.GetMapper(entity, true);
        }

        /// <summary>
        /// The name the factory stores the property under (its column), as the mapper of T says.
        /// </summary>
        public static string GetMappedEntityProperytName<T>(string propertyName)
        {
            IEntityPropertyMapper mapper = GetEntityPropertyMapper<T>();
            string name = mapper != null ? mapper.GetFactoryPropertyName(propertyName) : null;
            return name ?? propertyName;
        }

        /// <summary>
        /// The attribute of an attribute ID "Entity.Attribute" (all after the first dot).
        /// </summary>
        public static string GetAttributeName(string attributeID)
        {
            if (attributeID == null) return null;
            int dot = attributeID.IndexOf('.');
            return dot > -1 ? attributeID.Substring(dot + 1) : attributeID;
        }

        #endregion Property mappers

        #region Entity properties

        // The QI entity interfaces (IQIHelpDeskTicket, IQICountry, ...) do not derive from IEntity,
        // so the entity is taken as object; it must be an IEntity.
        private static IEntity asEntity(object entity)
        {
            IEntity result = entity as IEntity;
            if (result == null)
                throw new ArgumentException(string.Format("{0} is not an entity.", entity == null ? "null" : entity.GetType().FullName), "entity");
            return result;
        }

        public static object GetEntityProperty(this IEntity entity, string propertyName)
        {
            return GetEntityProperty(services, entity, propertyName, false);
        }

        public static object GetEntityProperty(object entity, string propertyName)
        {
            return GetEntityProperty(services, entity, propertyName, false);
        }

        /// <summary>
        /// A property of the entity through its mapper (which may compute it), else as the entity
        /// holds it. With throwIfUnknown a name neither knows throws ArgumentException.
        /// </summary>
        public static object GetEntityProperty(IServiceProvider serviceProvider, object entity, string propertyName, bool throwIfUnknown)
        {
            IEntity e = asEntity(entity);
            IEntityPropertyMapper mapper = getMapper(serviceProvider, e);
            if (mapper != null && mapper.HasProperty(propertyName))
                return mapper.GetProperty(e, propertyName);
            if (throwIfUnknown && !e.HasProperty(propertyName))
                throw new ArgumentException(string.Format("Entity {0} has no property {1}.", e.GetType().Name, propertyName), "propertyName");
            return e[propertyName];
        }

        public static T GetEntityProperty<T>(this IEntity entity, string propertyName)
        {
            return GetEntityProperty<T>((object)entity, propertyName);
        }

        public static T GetEntityProperty<T>(object entity, string propertyName)
        {
            object value = ConvertValue(GetEntityProperty(entity, propertyName), typeof(T));
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// False when neither the mapper nor the entity knows the property.
        /// </summary>
        public static bool TryGetEntityProperty(object entity, string propertyName, out object value)
        {
            if (!HasProperty(entity, propertyName))
            {
                value = null;
                return false;
            }
            value = GetEntityProperty(entity, propertyName);
            return true;
        }

        /// <summary>
        /// The property's value converted to T; false (and default(T)) when the property is unknown.
        /// </summary>
        public static bool TryGetEntityProperty<T>(object entity, string propertyName, out T value)
        {
            object raw;
            bool known = TryGetEntityProperty(entity, propertyName, out raw);
            object converted = known ? ConvertValue(raw, typeof(T)) : null;
            value = converted == null ? default(T) : (T)converted;
            return known;
        }

        public static void SetEntityProperty(this IEntity entity, string propertyName, object value)
        {
            SetEntityProperty((object)entity, propertyName, value);
        }

        public static void SetEntityProperty(object entity, string propertyName, object value)
        {
            IEntity e = asEntity(entity);
            IEntityPropertyMapper mapper = GetEntityPropertyMapper(e);
            if (mapper != null && mapper.HasProperty(propertyName))
                mapper.SetProperty(e, propertyName, value);
            else
                e[propertyName] = value;
        }

        public static bool HasProperty(object entity, string propertyName)
        {
            IEntity e = asEntity(entity);
            IEntityPropertyMapper mapper = GetEntityPropertyMapper(e);
            return (mapper != null && mapper.HasProperty(propertyName)) || e.HasProperty(propertyName);
        }

        public static bool IsPropertyEmpty(object entity, string propertyName)
        {
            object value = GetEntityProperty(entity, propertyName);
            return value == null || value is DBNull;
        }

        public static Type GetEntityPropertyType(object entity, string propertyName)
        {
            IEntity e = asEntity(entity);
            IEntityPropertyMapper mapper = GetEntityPropertyMapper(e);
            Type type = mapper != null ? mapper.GetPropertyType(propertyName) : null;
            if (type == null)
            {
                object value = e[propertyName];
                if (value != null && !(value is DBNull))
                    type = value.GetType();
            }
            return type;
        }

        public static Type GetEntityPropertyType<T>(string propertyName)
        {
            IEntityPropertyMapper mapper = GetEntityPropertyMapper<T>();
            return mapper != null ? mapper.GetPropertyType(propertyName) : null;
        }

        #endregion Entity properties

        #region Values and conditions

        /// <summary>
        /// The value converted to the type: null and DBNull give null, or the default of a value
        /// type; a null type leaves the value as it is.
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            if (type == null)
                return value is DBNull ? null : value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            Type target = underlying ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            return TypeConverter.ChangeType(value, target);
        }

        /// <summary>
        /// The value as text, the way ConvertValue reads it back: binary data in Base64, dates
        /// sortable ("s"), other values in the current culture; null and DBNull give null.
        /// </summary>
        public static string GetStringValue(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            if (value is DateTime) return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The goods group condition (QIGroupCondition) inside the condition, or null. With remove
        /// the group condition is taken out of the condition (the caller puts it elsewhere).
        /// </summary>
        public static Condition FindGroupCondition(Condition condition, bool remove)
        {
            if (condition == null)
                return null;
            if (condition is QIGroupCondition)
            {
                if (!remove)
                    return condition;
                Condition found = condition.Clone();
                condition.Set(new Condition());
                return found;
            }
            return findGroupCondition(condition, remove);
        }

        private static Condition findGroupCondition(Condition parent, bool remove)
        {
            object[] sides = { parent.LeftSide, parent.RightSide };
            for (int i = 0; i < sides.Length; i++)
            {
                Condition side = sides[i] as Condition;
                if (side == null)
                    continue;
                if (side is QIGroupCondition)
                {
                    if (remove)
                        setSide(parent, sides[1 - i]);
                    return side;
                }
                Condition found = findGroupCondition(side, remove);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Replaces the parent by what remains of it once the group condition is out.
        /// </summary>
        private static void setSide(Condition parent, object remaining)
        {
            if (remaining is ConditionExpression)
                parent.Set((ConditionExpression)remaining);
            else if (remaining is Condition)
                parent.Set((Condition)remaining);
            else
                parent.Set(new Condition());
        }

        #endregion Values and conditions
    }
}
