/*
 * Combines several property mappers for one entity type behind a single mapper. Each property
 * request goes to the first inner mapper, in insertion order, that reports the property.
 * getPropertyMapper also tries the entity instance created by SetMappedEntityType, and requests no
 * mapper claims fall through to the base class. SetMappedEntityType stores and instantiates the
 * type and passes it to inner mappers; mappers added later get the same type in AddMapper or
 * AddMappers. Property name lists are merged from the base class and every inner mapper, then
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	#region EntityCompositePropertyMapper

	public class EntityCompositePropertyMapper : EntityPropertyMapperBase, IGenericEntityPropertyMapper, ITemplateBasedEntityPropertyMapper
	{
		/// <summary>
		/// Order matters: when several mappers report the same property, the earliest one wins.
		/// </summary>
		private List<IEntityPropertyMapper> _innerMappers = new List<IEntityPropertyMapper>();
		private Type _entityType = null;
		/// <summary>
		/// Built on the first getPropertiesList call made while inner mappers exist, and reused
		/// afterwards.
		/// </summary>
		private string[] _propsList = null;
		private string[] _persistablePropsList = null;

		#region Public methods

		public void AddMapper(IEntityPropertyMapper mapper)
		{
			// A mapper is accepted when its MappedEntity is null or assignable to the first inner
			// mapper's MappedEntity; the first mapper added is always accepted.
			if (!checkMapedEntities(new IEntityPropertyMapper[] { mapper }))
				throw new ArgumentException("Entity mapper is not of the same type as previous mapper.", "mapper");
			if (_entityType != null && mapper is IGenericEntityPropertyMapper)
				(mapper as IGenericEntityPropertyMapper).SetMappedEntityType(_entityType);
			_innerMappers.Add(mapper);
		}

		public void AddMappers(IEnumerable<IEntityPropertyMapper> mappers)
		{
			// While the list is still empty, the new mappers are not compared with each other.
			if (!checkMapedEntities(mappers))
				throw new ArgumentException("Entity mapper are not of the same type.", "mappers");
			if (_entityType != null)
			{
				foreach (IEntityPropertyMapper iepm in mappers)
				{
					if (iepm is IGenericEntityPropertyMapper)
						(iepm as IGenericEntityPropertyMapper).SetMappedEntityType(_entityType);
				}
			}
			_innerMappers.AddRange(mappers);
		}

		#endregion Public methods

		#region Protected methods

		/// <summary>
		/// Compares only against the first mapper's type: with a first mapper for a base entity, a
		/// mapper for a derived entity passes, but one for an unrelated type fails.
		/// </summary>
		private bool checkMapedEntities(IEnumerable<IEntityPropertyMapper> mappers)
		{
			if (_innerMappers.Count == 0) return true;
			Type mappedEntity = _innerMappers[0].MappedEntity;
			foreach (IEntityPropertyMapper mapper in mappers)
			{
				if (mapper.MappedEntity == null) continue;
				if (!mappedEntity.IsAssignableFrom(mapper.MappedEntity))
					return false;
			}
			return true;
		}

		protected IEntityPropertyMapper getPropertyMapper(string propertyName)
		{
			if (_innerMappers.Count > 0)
			{
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					IEntityPropertyMapper mapper = _innerMappers[i];
					if (mapper.HasProperty(propertyName)) return mapper;
				}
			}
			// The entity instance serves as a fallback only when it also implements
			// IEntityPropertyMapper.
			IEntityPropertyMapper epmb = entityInstance as IEntityPropertyMapper;
			if (epmb != null && epmb.HasProperty(propertyName))
				return epmb;
			return null;
		}

		/// <summary>
		/// Collects every inner mapper that reports the property, in order, with the entity
		/// instance last.
		/// </summary>
		protected IEntityPropertyMapper[] getAllPropertyMappers(string propertyName)
		{
			List<IEntityPropertyMapper> mappers = new List<IEntityPropertyMapper>();
			if (_innerMappers.Count > 0)
			{
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					IEntityPropertyMapper mapper = _innerMappers[i];
					if (mapper.HasProperty(propertyName)) mappers.Add(mapper);
				}
			}
			IEntityPropertyMapper epmb = entityInstance as IEntityPropertyMapper;
			if (epmb != null && epmb.HasProperty(propertyName))
				mappers.Add(epmb);
			return mappers.ToArray();
		}

		protected override object getProperty(IEntity entity, string propertyName)
		{
			return GetProperty(entity, propertyName, null);
		}
		public object GetProperty(IEntity entity, string propertyName, TokenInfo tokenInfo)
		{
			IEntityPropertyMapper epm = getPropertyMapper(propertyName);
			if (epm != null)
			{
				// With token info, a template-aware mapper handles the request itself; otherwise
				// tokenInfo is marked handled and the plain value is returned.
				if (tokenInfo != null)
				{
					if (epm is ITemplateBasedEntityPropertyMapper)
						return (epm as ITemplateBasedEntityPropertyMapper).GetProperty(entity, propertyName, tokenInfo);
					else
						tokenInfo.Handled = true;
				}
				return epm.GetProperty(entity, propertyName);
			}
			return base.getProperty(entity, propertyName);
		}

		protected override void setProperty(IEntity entity, string propertyName, object value)
		{
			IEntityPropertyMapper epm = getPropertyMapper(propertyName);
			if (epm != null)
				epm.SetProperty(entity, propertyName, value);
			else
				base.setProperty(entity, propertyName, value);
		}

		protected override bool hasProperty(string propertyName)
		{
			EntityPropertyOrigin po;
			return HasProperty(propertyName, out po);
		}

		protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
		{
			// Defaults to Entity; the first mapper that reports the property sets the origin,
			// otherwise the base call sets it.
			propertyOrigin = EntityPropertyOrigin.Entity;
			if (_innerMappers.Count > 0)
			{
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					IEntityPropertyMapper mapper = _innerMappers[i];
					if (mapper.HasProperty(propertyName, out propertyOrigin)) return true;
				}
			}
			return base.hasProperty(propertyName, out propertyOrigin);
		}

		/// <summary>
		/// Only inner mappers are consulted here before the base class; the entity instance is not.
		/// </summary>
		protected override string getFactoryPropertyName(string propertyName)
		{
			if (_innerMappers.Count > 0)
			{
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					IEntityPropertyMapper mapper = _innerMappers[i];
					if (mapper.HasProperty(propertyName))
						return mapper.GetFactoryPropertyName(propertyName);
				}
			}
			return base.getFactoryPropertyName(propertyName);
		}

		protected override bool isPropertyPersistable(string propertyName)
		{
			IEntityPropertyMapper epm = getPropertyMapper(propertyName);
			if (epm != null)
				return epm.IsPropertyPersistable(propertyName);
			return base.isPropertyPersistable(propertyName);
		}
		protected override Type getPropertyType(string propertyName)
		{
			IEntityPropertyMapper epm = getPropertyMapper(propertyName);
			if (epm != null)
				return epm.GetPropertyType(propertyName);
			return base.getPropertyType(propertyName);
		}

		protected override Type mappedEntity
		{
			get { return _entityType; }
		}

		protected override string[] getPropertiesList()
		{
			if (_innerMappers.Count == 0) return base.getPropertiesList();
			// Base names come first, then each mapper's names in mapper order, skipping
			// duplicates: base [A,B] plus a mapper giving [B,C] yields [A,B,C].
			if (_propsList == null)
			{
				List<string> props = new List<string>();
				string[] basePropList = base.getPropertiesList();
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(basePropList))
					props.AddRange(basePropList);
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					string[] moreProps = _innerMappers[i].GetPropertiesList();
					for (int j = 0; j < moreProps.Length; j++)
					{
						string s = moreProps[j];
						if (props.IndexOf(s) == -1)
							props.Add(s);
					}
				}
				_propsList = props.ToArray();
			}
			return _propsList;
		}

		protected override string[] getPersistablePropertiesList()
		{
			if (_innerMappers.Count == 0) return base.getPersistablePropertiesList();
			// Merged the same way as getPropertiesList, over persistable names only.
			if (_persistablePropsList == null)
			{
				List<string> props = new List<string>();
				string[] basePropList = base.getPersistablePropertiesList();
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(basePropList))
					props.AddRange(basePropList);
				for (int i = 0; i < _innerMappers.Count; i++)
				{
					string[] moreProps = _innerMappers[i].GetPersistablePropertiesList();
					for (int j = 0; j < moreProps.Length; j++)
					{
						string s = moreProps[j];
						if (props.IndexOf(s) == -1)
							props.Add(s);
					}
				}
				_persistablePropsList = props.ToArray();
			}
			return _persistablePropsList;
		}

		#endregion Protected methods

		#region IGenericEntityPropertyMapper Members

		public void SetMappedEntityType(Type entityType)
		{
			_entityType = entityType;
			if (_entityType != null)
			{
				// Only a type with a public parameterless constructor gets a new entity instance;
				// otherwise entityInstance keeps its previous value.
				ConstructorInfo constr = _entityType.GetConstructor(Type.EmptyTypes);
				if (constr != null)
				{
					entityInstance = constr.Invoke(null) as IEntity;
				}
			}
			// Passes the type, even null, to every inner mapper that implements
			// IGenericEntityPropertyMapper.
			for (int i = 0; i < _innerMappers.Count; i++)
			{
				if (_innerMappers[i] is IGenericEntityPropertyMapper)
					(_innerMappers[i] as IGenericEntityPropertyMapper).SetMappedEntityType(entityType);
			}
		}

		public IEntityPropertyMapper[] GetAllMappers()
		{
			// Returns a copy, so changes to the array do not affect the composite's list.
			return _innerMappers.ToArray();
		}

		#endregion
	}
	#endregion	//EntityCompositePropertyMapper

}
