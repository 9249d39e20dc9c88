/*
 * Maps an entity type's extended properties onto the database columns whose names begin with ext_,
 * reading the table schema once on first use. The table name comes from the factory for the type
 * set through SetMappedEntityType, so that call must come before any lookup. Each public lookup
 * accepts a name with or without the prefix and adds the prefix when it is missing, then indexes
 * the entity or the cached schema rows. Values are read and written through the entity's indexer,
 * and non-null written values are converted to the column's schema data type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    //implements IGenericEntityPropertyMapper
    public class QISQLBasedPropertyMapper : IGenericEntityPropertyMapper
    {
        public event UnknownPropertyEventHandler UnknownProperty;

        /// <summary>
        /// A name counts as already prefixed whatever its case; an unprefixed name gets this
        /// lowercase prefix added, so "Color" becomes "ext_Color".
        /// </summary>
        protected static readonly string extPrefix = "ext_";

        bool _initialized = false;
        Type _entityType = null;
        /// <summary>
        /// Schema rows keyed by column name, one per ext_ column; GetPropertyType reads the
        /// DataType cell from these rows.
        /// </summary>
        Dictionary<string, DataRow> _rows = new Dictionary<string, DataRow>();
        /// <summary>
        /// Copy of the _rows keys, filled once by initialize and returned as the same array by
        /// GetPropertiesList on every call.
        /// </summary>
        string[] _propNames = null;


        /// <summary>
        /// Double-checked loading: the unlocked check skips the lock once loading is done, and the
        /// check inside the lock stops a waiting thread from loading a second time. _initialized is
        /// set last, so it is true only after _propNames is filled.
        /// </summary>
        private void initialize()
        {
            if (_initialized)
                return;
            lock (this)
            {
                if (_initialized)
                    return;

                IEntityFactory entityFactory = EntityHelper.GetEntityFactory(_entityType);
                string tableName = entityFactory.TableName;

                using (SqlHelper db = new SqlHelper(PortalController.Settings.ConnectionString))
                {
                    DataTable tblSchema = db.GetSqlTableSchema(tableName);
                    // Walks backwards so that RemoveAt(i) never shifts rows that are still to be
                    // visited; with 3 rows, removing index 2 leaves indices 0 and 1 in place.
                    for (int i = tblSchema.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow dr = tblSchema.Rows[i];
                        string name = dr["ColumnName"].ToString();
                        if (!name.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                            tblSchema.Rows.RemoveAt(i);
                        else
                        {
                            // Dictionary.Add throws if the schema returns the same column name
                            // twice.
                            _rows.Add(name, dr);
                        }
                    }
                }

                _propNames = new string[_rows.Count];
                _rows.Keys.CopyTo(_propNames, 0);

                _initialized = true;
            }
        }

        #region IGenericEntityPropertyMapper Members

        public string[] GetPropertiesList()
        {
            initialize();
            return _propNames;
        }

        public string[] GetPersistablePropertiesList()
        {
            return GetPropertiesList();
        }

        /// <summary>
        /// Returns whatever the entity indexer holds under the prefixed name; "Color" reads
        /// entity["ext_Color"]. The column's existence is not checked here.
        /// </summary>
        public virtual object GetProperty(IEntity entity, string propertyName)
        {
            initialize();
            string pn;
            if (propertyName.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                pn = propertyName;
            else
                pn = extPrefix + propertyName;
            return entity[pn];
        }

        public virtual T GetProperty<T>(IEntity entity, string propertyName)
        {
            // Direct cast: a null or DBNull result cast to a value type T throws.
            return (T)GetProperty(entity, propertyName);
        }

        /// <summary>
        /// Returns null when the name is not a known ext_ column; otherwise it returns the prefixed
        /// name.
        /// </summary>
        public string GetFactoryPropertyName(string propertyName)
        {
            string pn = null;
            if (HasProperty(propertyName))
            {
                if (propertyName.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                    pn = propertyName;
                else
                    pn = extPrefix + propertyName;
            }
            return pn;
        }

        public void SetProperty(IEntity entity, string propertyName, object value)
        {
            initialize();
            string pn;
            if (propertyName.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                pn = propertyName;
            else
                pn = extPrefix + propertyName;

            // Entities in fast creation are written even when the new value is the same object as
            // the current one.
            bool force = ((entity.State & EntityState.FastCreation) == EntityState.FastCreation);
            // The current value is read so that a write is skipped when both the old and the new
            // value are null or DBNull.
            object curValue = GetProperty(entity, pn);

            if ((curValue == null || curValue == DBNull.Value) &&
                (value == null || value == DBNull.Value))
            {
                //neni zmena, obe jsou null
            } //POZOR priorita: !(a == b) | c !!!
            else if (!object.ReferenceEquals(curValue, value) || force) //test na shodu, osetruje vyjimku pri unboxingu
            {
                // null and DBNull are stored without conversion; any other value is converted with
                // EntityHelper.ConvertValue to the type that GetPropertyType reports for the
                // column.
                if (value != null && value != DBNull.Value)
                {
                    Type propType = GetPropertyType(propertyName);
                    value = EntityHelper.ConvertValue(value, propType);
                }
                entity[pn] = value;
            }
        }

        public bool HasProperty(string propertyName)
        {
            EntityPropertyOrigin origin;
            return HasProperty(propertyName, out origin);
        }

        public bool HasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            initialize();
            // The origin is reported as PersistentSource whether or not the property is found.
            propertyOrigin = EntityPropertyOrigin.PersistentSource;
            // Array.IndexOf uses ordinal string equality, so after prefixing the name must match
            // the column's casing exactly.
            if (propertyName.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                return Array.IndexOf(_propNames, propertyName) > -1;
            else
                return Array.IndexOf(_propNames, extPrefix + propertyName) > -1;
        }


        public bool IsPropertyPersistable(string propertyName)
        {
            return isPropertyPersistable(propertyName);
        }

        protected virtual bool isPropertyPersistable(string propertyName)
        {
            if (HasProperty(propertyName))
                return true;

            return false;
        }

        public bool IsPropertyVisible(string propertyName)
        {
            return isPropertyVisible(propertyName);
        }

        protected virtual bool isPropertyVisible(string propertyName)
        {
            if (HasProperty(propertyName))
                return true;

            return false;
        }

        public bool IsPropertyEmpty(IEntity entity, string propertyName)
        {
            return isPropertyEmpty(entity, propertyName);
        }

        /// <summary>
        /// Unknown properties count as empty; known ones are empty when the entity holds null or
        /// DBNull.
        /// </summary>
        protected virtual bool isPropertyEmpty(IEntity entity, string propertyName)
        {
            if (HasProperty(propertyName))
            {
                object value = GetProperty(entity, propertyName);
                return value == null || value is DBNull;
            }
            else
                return true;
        }

        public Type GetPropertyType(string propertyName)
        {
            if (!HasProperty(propertyName))
                return null;

            string pn;
            if (propertyName.StartsWith(extPrefix, StringComparison.InvariantCultureIgnoreCase))
                pn = propertyName;
            else
                pn = extPrefix + propertyName;

            // HasProperty above has already run initialize and found the prefixed name, so the key
            // is present in _rows.
            DataRow dr = _rows[pn];
            // The schema's DataType cell normally holds a Type; any other object yields its own
            // runtime type.
            object dt = dr["DataType"];
            if (dt is Type)
                return dt as Type;
            else
                return dt.GetType();
        }
        #endregion

        #region IEntityPropertyMapper Members

        public Type MappedEntity
        {
            get { return _entityType; }
        }

        /// <summary>
        /// Must be called before the first lookup, because initialize reads the table name from
        /// this type's factory and keeps the result for the life of the mapper.
        /// </summary>
        public void SetMappedEntityType(Type entityType)
        {
            _entityType = entityType;
        }
        #endregion
    }
}
