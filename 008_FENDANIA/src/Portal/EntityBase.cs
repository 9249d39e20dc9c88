using System;
using System.Collections.Generic;
using System.ComponentModel;
using TELVINIA.Utils.Collections;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Base of the portal entities: a property bag (values by name) over the names the subclass
    /// lists in propertiesList, with change tracking, the State flags and PropertyChanged.
    /// Property names are matched ignoring case.
    /// </summary>
    public abstract class EntityBase : IEntity
    {
        #region Fields

        /// <summary>
        /// Values of the properties by name.
        /// </summary>
        protected Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names of the declared properties; the constructors of the subclasses fill it.
        /// </summary>
        protected List<string> propertiesList = new List<string>();

        /// <summary>
        /// A read-only entity refuses writes through its indexer.
        /// </summary>
        protected bool readOnly = false;

        private HashSet<string> _modifiedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private EntityState _state = EntityState.Undefined;

        #endregion Fields

        #region Object identification

        /// <summary>
        /// Identifies the entity class; by default derived from its full name (Type.GUID is empty
        /// on Mono).
        /// </summary>
        public virtual Guid ObjectUID
        {
            get
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(GetType().FullName)));
            }
        }

        public virtual string ObjectUniqueName
        {
            get { return GetType().FullName; }
        }

        public virtual ushort ObjectMajorVersion
        {
            get { return (ushort)GetType().Assembly.GetName().Version.Major; }
        }

        public virtual ushort ObjectMinorVersion
        {
            get { return (ushort)GetType().Assembly.GetName().Version.Minor; }
        }

        #endregion Object identification

        #region IEntity

        /// <summary>
        /// Reads or writes a property by name. Names outside propertiesList (e.g. "System.xxx"
        /// runtime values) are kept as dynamic values.
        /// </summary>
        public object this[string propertyName]
        {
            get { return GetPropertyWithNoCheck(propertyName); }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException(string.Format("Entity {0} is read-only.", GetType().Name));
                SetPropertyWithNoCheck(propertyName, value);
            }
        }

        public string[] PropertyNames
        {
            get { return propertiesList.ToArray(); }
        }

        public string[] PersistablePropertyNames
        {
            get
            {
                List<string> list = new List<string>();
                foreach (string name in persistablePropertyNames)
                {
                    if (isPropertyPersistable(name) && !list.Contains(name))
                        list.Add(name);
                }
                return list.ToArray();
            }
        }

        public virtual bool IsReadOnly
        {
            get { return readOnly; }
        }

        /// <summary>
        /// True while the Modified flag is set. Setting false forgets the modified properties.
        /// </summary>
        public bool IsModified
        {
            get { return (State & EntityState.Modified) == EntityState.Modified; }
            set
            {
                if (value)
                    State |= EntityState.Modified;
                else
                    State &= ~EntityState.Modified;
            }
        }

        public virtual object InternalID
        {
            get { return GetPropertyWithNoCheck("InternalID"); }
        }

        /// <summary>
        /// A state without the Modified flag forgets the modified properties, so a state such as
        /// Unchanged leaves nothing to save.
        /// </summary>
        public virtual EntityState State
        {
            get { return _state; }
            set
            {
                _state = value;
                if ((value & EntityState.Modified) != EntityState.Modified)
                    ClearModifiedProperties();
            }
        }

        /// <summary>
        /// Gives the entity a new Guid as InternalID and returns it.
        /// </summary>
        public virtual object CreateNewId()
        {
            Guid id = Guid.NewGuid();
            SetPropertyWithNoCheck("InternalID", id);
            return id;
        }

        public bool HasProperty(string propertyName)
        {
            EntityPropertyOrigin origin;
            return hasProperty(propertyName, out origin);
        }

        /// <summary>
        /// Fills the entity with loaded values: nothing counts as modified afterwards and the state
        /// becomes Loaded.
        /// </summary>
        public virtual void Initialize(NameObjectCollection values)
        {
            EntityState state = State;
            _state = state | EntityState.Loading;
            try
            {
                for (int i = 0; i < values.Keys.Count; i++)
                {
                    string name = values.Keys[i];
                    SetPropertyWithNoCheck(name, values[name]);
                }
            }
            finally
            {
                State = (state & ~(EntityState.New | EntityState.Modified | EntityState.Loading)) | EntityState.Loaded;
            }
        }

        /// <summary>
        /// True when the property holds no value (null or DBNull).
        /// </summary>
        public virtual bool IsPropertyEmpty(string propertyName)
        {
            object value = GetPropertyWithNoCheck(propertyName);
            return value == null || value is DBNull;
        }

        public bool IsPropertyModified(string propertyName)
        {
            return isPropertyModified(propertyName);
        }

        public void MarkAllPropertiesAsModified()
        {
            AddModifiedProperties(persistablePropertyNames);
        }

        public void MarkPropertyAsModified(string propertyName)
        {
            AddModifiedProperties(propertyName);
        }

        /// <summary>
        /// The property no longer counts as modified, so a save leaves its stored value alone.
        /// </summary>
        public void RemoveModifiedProperty(string propertyName)
        {
            _modifiedProperties.Remove(propertyName);
        }

        /// <summary>
        /// A copy of the values by name.
        /// </summary>
        public Dictionary<string, object> GetValues()
        {
            return new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Entities are equal when their InternalIDs are.
        /// </summary>
        public virtual bool Equals(IEntity entity)
        {
            return ReferenceEquals(this, entity) || InternalIDEquals(entity);
        }

        /// <summary>
        /// A new instance of the same class (parameterless constructor) with a copy of the values,
        /// modified properties and state.
        /// </summary>
        public virtual object Clone()
        {
            EntityBase clone = (EntityBase)Activator.CreateInstance(GetType(), true);
            CloneTo(clone);
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion IEntity

        #region Property access for subclasses

        protected virtual object GetPropertyWithNoCheck(string propertyName)
        {
            object value;
            return _values.TryGetValue(propertyName, out value) ? value : null;
        }

        /// <summary>
        /// The value converted to T; null or DBNull give default(T).
        /// </summary>
        protected virtual T GetPropertyWithNoCheck<T>(string propertyName)
        {
            return convertValue<T>(GetPropertyWithNoCheck(propertyName));
        }

        /// <summary>
        /// Stores the value. A changed value marks the property modified (unless the entity is
        /// loading or the name is a "System." runtime value) and raises PropertyChanged.
        /// </summary>
        protected virtual void SetPropertyWithNoCheck(string propertyName, object value)
        {
            object oldValue;
            bool existed = _values.TryGetValue(propertyName, out oldValue);
            if (existed && valuesEqual(oldValue, value) && (State & EntityState.FastCreation) != EntityState.FastCreation)
                return;

            _values[propertyName] = value;

            if ((State & EntityState.Loading) != EntityState.Loading &&
                !propertyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                AddModifiedProperties(propertyName);

            notifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Type of a property: of the value when checkValueTypeFirst and a value is set, else of
        /// the class property with that name, else of the value; null when nothing is known.
        /// </summary>
        protected virtual Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
        {
            // Declared type first: the stored value, not the overridable getter (entities that serve values from their own
            // stores ask for the type inside that getter).
            object value = checkValueTypeFirst ? GetPropertyWithNoCheck(propertyName) : (_values.TryGetValue(propertyName, out object stored) ? stored : null);
            bool hasValue = value != null && !(value is DBNull);
            if (checkValueTypeFirst && hasValue)
                return value.GetType();

            System.Reflection.PropertyInfo pi = GetType().GetProperty(propertyName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (pi != null && pi.GetIndexParameters().Length == 0)
                return pi.PropertyType;

            return hasValue ? value.GetType() : null;
        }

        /// <summary>
        /// Declared properties come from the entity; values stored under other names are dynamic.
        /// </summary>
        protected virtual bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            if (indexOfProperty(propertyName) > -1)
            {
                propertyOrigin = EntityPropertyOrigin.Entity;
                return true;
            }
            if (_values.ContainsKey(propertyName))
            {
                propertyOrigin = EntityPropertyOrigin.Dynamic;
                return true;
            }
            propertyOrigin = EntityPropertyOrigin.Unknown;
            return false;
        }

        /// <summary>
        /// Names the factories may store; all declared properties unless a subclass says otherwise.
        /// </summary>
        protected virtual string[] persistablePropertyNames
        {
            get { return propertiesList.ToArray(); }
        }

        protected virtual bool isPropertyPersistable(string propertyName)
        {
            return !propertyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase) &&
                Array.FindIndex(persistablePropertyNames, n => string.Equals(n, propertyName, StringComparison.OrdinalIgnoreCase)) > -1;
        }

        protected virtual bool isPropertyModified(string propertyName)
        {
            return _modifiedProperties.Contains(propertyName);
        }

        /// <summary>
        /// True for a property the entity declares (in propertiesList).
        /// </summary>
        protected virtual bool HasOwnProperty(string propertyName)
        {
            return indexOfProperty(propertyName) > -1;
        }

        #endregion Property access for subclasses

        #region Helpers

        /// <summary>
        /// Marks the properties as modified and sets the Modified flag.
        /// </summary>
        protected void AddModifiedProperties(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
                _modifiedProperties.Add(name);
            _state |= EntityState.Modified;
        }

        public void ClearModifiedProperties()
        {
            _modifiedProperties.Clear();
        }

        /// <summary>
        /// Copies the declared names, values, modified properties and state to the target.
        /// </summary>
        protected void CloneTo(EntityBase target)
        {
            foreach (string name in propertiesList)
            {
                if (target.indexOfProperty(name) == -1)
                    target.propertiesList.Add(name);
            }
            target._values.Clear();
            foreach (KeyValuePair<string, object> pair in _values)
                target._values[pair.Key] = pair.Value;
            target._modifiedProperties = new HashSet<string>(_modifiedProperties, StringComparer.OrdinalIgnoreCase);
            target._state = _state;
            target.readOnly = readOnly;
        }

        protected bool InternalIDEquals(IEntity entity)
        {
            if (entity == null) return false;
            object id = InternalID;
            return id != null && !(id is DBNull) && id.Equals(entity.InternalID);
        }

        protected object convertValue(object value, Type type)
        {
            return EntityHelper.ConvertValue(value, type);
        }

        protected T convertValue<T>(object value)
        {
            object converted = EntityHelper.ConvertValue(value, typeof(T));
            return converted == null ? default(T) : (T)converted;
        }

        protected void notifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// GetPropertyType for the property mappers of this assembly.
        /// </summary>
        internal Type getPropertyTypeForMapper(string propertyName)
        {
            return GetPropertyType(propertyName, false);
        }

        private int indexOfProperty(string propertyName)
        {
            return propertiesList.FindIndex(n => string.Equals(n, propertyName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool valuesEqual(object a, object b)
        {
            if (a == null || a is DBNull) return b == null || b is DBNull;
            return a.Equals(b);
        }

        #endregion Helpers

        #region object

        public override bool Equals(object obj)
        {
            IEntity entity = obj as IEntity;
            return entity != null && Equals(entity);
        }

        public override int GetHashCode()
        {
            object id = InternalID;
            return id != null && !(id is DBNull) ? id.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        #endregion object
    }
}
