using System;
using System.Collections.Generic;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Base of the entity property mappers: reads and writes the properties of a sample entity
	/// type (entityInstance); subclasses add computed properties by overriding the protected
	/// members. A read of a name the mapper does not know raises UnknownProperty first.
	/// </summary>
	public abstract class EntityPropertyMapperBase : IEntityPropertyMapper
	{
		/// <summary>
		/// Sample instance of the mapped entity; it gives the property names and types.
		/// </summary>
		protected IEntity entityInstance = null;

		public event UnknownPropertyEventHandler UnknownProperty;

		#region IEntityPropertyMapper Members

		public string[] GetPropertiesList()
		{
			return getPropertiesList();
		}

		public string[] GetPersistablePropertiesList()
		{
			return getPersistablePropertiesList();
		}

		/// <summary>
		/// Value of the property; for a name the mapper does not know, the value a handler of
		/// UnknownProperty gives, else what the entity holds under that name.
		/// </summary>
		public object GetProperty(IEntity entity, string propertyName)
		{
			if (!hasProperty(propertyName))
			{
				UnknownPropertyEventHandler handler = UnknownProperty;
				if (handler != null)
				{
					UnknownPropertyEventArgs args = new UnknownPropertyEventArgs(null, propertyName, null, false);
					args.Entity = entity;
					handler(args);
					if (args.Handled)
						return args.Result;
				}
			}
			return getProperty(entity, propertyName);
		}

		public T GetProperty<T>(IEntity entity, string propertyName)
		{
			object value = EntityHelper.ConvertValue(GetProperty(entity, propertyName), typeof(T));
			return value == null ? default(T) : (T)value;
		}

		public string GetFactoryPropertyName(string propertyName)
		{
			return getFactoryPropertyName(propertyName);
		}

		public void SetProperty(IEntity entity, string propertyName, object value)
		{
			setProperty(entity, propertyName, value);
		}

		public bool HasProperty(string propertyName)
		{
			return hasProperty(propertyName);
		}

		public bool HasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
		{
			return hasProperty(propertyName, out propertyOrigin);
		}

		public bool IsPropertyPersistable(string propertyName)
		{
			return isPropertyPersistable(propertyName);
		}

		public bool IsPropertyVisible(string propertyName)
		{
			return hasProperty(propertyName);
		}

		public bool IsPropertyEmpty(IEntity entity, string propertyName)
		{
			object value = GetProperty(entity, propertyName);
			return value == null || value is DBNull;
		}

		public Type GetPropertyType(string propertyName)
		{
			return getPropertyType(propertyName);
		}

		public Type MappedEntity
		{
			get { return mappedEntity; }
		}

		#endregion

		#region Overridables

		protected virtual Type mappedEntity
		{
			get { return entityInstance != null ? entityInstance.GetType() : null; }
		}

		protected virtual object getProperty(IEntity entity, string propertyName)
		{
			return entity[propertyName];
		}

		/// <summary>
		/// Stores the value converted to the type of the property (null and DBNull as they are).
		/// </summary>
		protected virtual void setProperty(IEntity entity, string propertyName, object value)
		{
			if (value != null && !(value is DBNull))
			{
				Type type = getPropertyType(propertyName);
				if (type != null)
					value = EntityHelper.ConvertValue(value, type);
			}
			entity[propertyName] = value;
		}

		protected virtual bool hasProperty(string propertyName)
		{
			EntityPropertyOrigin origin;
			return hasProperty(propertyName, out origin);
		}

		protected virtual bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
		{
			if (entityInstance != null && entityInstance.HasProperty(propertyName))
			{
				propertyOrigin = EntityPropertyOrigin.Entity;
				return true;
			}
			propertyOrigin = EntityPropertyOrigin.Unknown;
			return false;
		}

		protected virtual string[] getPropertiesList()
		{
			return entityInstance != null ? entityInstance.PropertyNames : new string[0];
		}

		protected virtual string[] getPersistablePropertiesList()
		{
			return entityInstance != null ? entityInstance.PersistablePropertyNames : new string[0];
		}

		protected virtual bool isPropertyPersistable(string propertyName)
		{
			return Array.FindIndex(getPersistablePropertiesList(), n => string.Equals(n, propertyName, StringComparison.OrdinalIgnoreCase)) > -1;
		}

		/// <summary>
		/// Type of the property as the sample entity declares it, else of the public property of
		/// the mapped type; null when unknown.
		/// </summary>
		protected virtual Type getPropertyType(string propertyName)
		{
			EntityBase entity = entityInstance as EntityBase;
			if (entity != null)
				return entity.getPropertyTypeForMapper(propertyName);
			Type type = mappedEntity;
			if (type == null) return null;
			System.Reflection.PropertyInfo pi = type.GetProperty(propertyName);
			return pi != null ? pi.PropertyType : null;
		}

		/// <summary>
		/// The factories store a persistable property under its own name; other names have none.
		/// </summary>
		protected virtual string getFactoryPropertyName(string propertyName)
		{
			return isPropertyPersistable(propertyName) ? propertyName : null;
		}

		#endregion
	}
}
