/*
 * Defines a data-access factory for one table and entity type. It runs transactions and reads
 * entities by ID, by property values, by a Condition or by SelectQueryArgs. It creates, saves,
 * locks, counts and removes entities, maps property names between factory and entity, and manages
 * extended columns and indexes. Most operations appear in three forms: object-typed, generic per
 * call, and on IEntityFactory<T> typed by the factory. IEntityFactory<T> redeclares members with
 * the same parameters but a different return type. Those members hide the base ones, so an
 * implementing class must supply both, one of them explicitly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    public interface IEntityFactory
    {
        string TableName { get; }
        string FullTableName { get; }

        /// <summary>
        /// UseTemporaryTable and Distinct are settable state on the factory, not arguments of each
        /// call, so a value set by one caller stays on that instance for anyone else using it.
        /// </summary>
        bool UseTemporaryTable { get; set; }

        string SourceTypeName { get; }
        Type EntityType { get; }

        bool Distinct { get; set; }

        /// <summary>
        /// Begin, commit and rollback are separate calls, so the caller pairs them itself; in the
        /// named overload, transactionName defaults to null.
        /// </summary>
        void BeginTransaction();
        void BeginTransaction(IsolationLevel isolationLevel, string transactionName = null);
        void CommitTransaction();
        void RollbackTransaction();

        /// <summary>
        /// The Id is typed object, so the type of the key is left to the implementation.
        /// </summary>
        object GetEntityById(object Id);
        IEnumerable<object> GetAllEntities();
        IEnumerable<object> GetEntities(int maxCount);
        IEnumerable<object> GetEntities(string property, object value);
        IEnumerable<object> GetEntities(string property, object value, string orderBy, int maxCount);
        /// <summary>
        /// Property names and their values are passed as two parallel arrays, one string[] and one
        /// object[].
        /// </summary>
        IEnumerable<object> GetEntities(string[] properties, object[] values);
        IEnumerable<object> GetEntities(string[] properties, object[] values, string orderBy, int maxCount);
        IEnumerable<object> GetEntities(Condition condition, string orderBy, int maxCount);
        IEnumerable<object> GetEntities(SelectQueryArgs queryArgs);

        object CreateNewEntity();

        bool LockEntity(object entity);
        void UnlockEntity(object entity);
        bool IsEntityLocked(object entity);

        void SaveEntity(object entity);
        void SaveEntity(object entity, string[] updateTestColumns);
        void SaveEntity(object entity, Condition updateCondition);

        void SaveEntities(IEnumerable<object> entities);
        void SaveEntities(IEnumerable<object> entities, string[] updateTestColumns);

        void RemoveEntity(object entity);
        void RemoveEntities(Condition condition);
        void RemoveAllEntities();

        int GetEntitiesCount(string property, object value);
        int GetEntitiesCount(string[] properties, object[] values);
        int GetEntitiesCount(Condition condition);
        bool[] EntitiesExist(object[] IDList);

        /// <summary>
        /// The generic overloads let the caller choose T at each call, independent of the factory's
        /// own entity type.
        /// </summary>
        T GetEntityById<T>(object Id);
        IEnumerable<T> GetAllEntities<T>();
        IEnumerable<T> GetEntities<T>(int maxCount);
        IEnumerable<T> GetEntities<T>(string property, object value);
        IEnumerable<T> GetEntities<T>(string property, object value, string orderBy, int maxCount);
        IEnumerable<T> GetEntities<T>(string[] properties, object[] values);
        IEnumerable<T> GetEntities<T>(string[] properties, object[] values, string orderBy, int maxCount);
        IEnumerable<T> GetEntities<T>(Condition condition, string orderBy, int maxCount);
        IEnumerable<T> GetEntities<T>(SelectQueryArgs queryArgs);

        void SaveEntity<T>(T entity);
        void SaveEntity<T>(T entity, string[] updateTestColumns);
        void SaveEntity<T>(T entity, Condition updateCondition);

        void SaveEntities<T>(IEnumerable<T> entities);
        void SaveEntities<T>(IEnumerable<T> entities, string[] updateTestColumns);

        void RemoveEntity<T>(T entity);

        /// <summary>
        /// These convert factory property names to entity property names and back, either one name
        /// at a time or as a list.
        /// </summary>
        IList<string> MapFactoryToEntityProperty(IList<string> factoryPropertyNames);
        string MapFactoryToEntityProperty(string factoryProperty);

        IList<string> MapEntityToFactoryProperty(IList<string> entityPropertyNames);
        string MapEntityToFactoryProperty(string entityPropertyName);

        /// <summary>
        /// SupportsExtendedColumns lets a caller check the factory before using the extended-column
        /// methods that follow.
        /// </summary>
        bool SupportsExtendedColumns { get; }
        ExtendedColumnInfo[] GetExtendedColumnsInfo();
        void CreateExtendedColumn(ExtendedColumnInfo columnInfo);
        void RemoveExtendedColumn(string name);

        /// <summary>
        /// Indexes are identified by their attribute-name arrays, so RemoveIndex and IndexExists
        /// take the same kind of array that CreateIndex is given.
        /// </summary>
        void CreateIndex(string[] attributeNames, bool clustered, int fillFactor, bool padIndex);
        void RemoveIndex(string[] attributeNames);
        bool IndexExists(string[] attributeNames);

        bool HasColumn(string columnName);
        IDictionary<string, bool> GetColumnFlags(string columnName);

        /// <summary>
        /// UserParams has only a getter, so callers can change the dictionary's entries but cannot
        /// replace the dictionary.
        /// </summary>
        IDictionary<string, object> UserParams { get; }
    }

    /// <summary>
    /// Adds EntityExists checks and typed versions of the read, create, save, remove and lock
    /// methods.
    /// </summary>
    public interface IEntityFactory<T> : IEntityFactory
    {
        /// <summary>
        /// These hide the IEntityFactory members with matching parameters, so a call through an
        /// IEntityFactory&lt;T&gt; reference binds here and returns T.
        /// </summary>
        T GetEntityById(object Id);
        IEnumerable<T> GetAllEntities();
        IEnumerable<T> GetEntities(int maxCount);
        IEnumerable<T> GetEntities(string attributeName, object value);
        IEnumerable<T> GetEntities(string attributeName, object value, string orderBy, int maxCount);
        IEnumerable<T> GetEntities(string[] attributeNames, object[] values);
        IEnumerable<T> GetEntities(string[] attributeNames, object[] values, string orderBy, int maxCount);
        IEnumerable<T> GetEntities(Condition condition, string orderBy, int maxCount);
        IEnumerable<T> GetEntities(SelectQueryArgs queryArgs);

        T CreateNewEntity();

        bool EntityExists(string attributeName, object value);
        bool EntityExists(string[] attributeNames, object[] values);

        void SaveEntity(T entity);
        void SaveEntity(T entity, string[] updateTestColumns);
        void SaveEntity(T entity, Condition updateCondition);

        void SaveEntities(IEnumerable<T> entities);
        void SaveEntities(IEnumerable<T> entities, string[] updateTestColumns);

        void RemoveEntity(T entity);

        bool LockEntity(T entity);
        void UnlockEntity(T entity);
        bool IsEntityLocked(T entity);
    }
}
