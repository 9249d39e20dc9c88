/*
 * Event payloads for entity saves, in four types: before-save and saved, each in a non-generic and
 * a generic form. Each keeps the entities as an array plus a flag for temporary-table saves. The
 * single-entity constructors wrap the entity in a one-element array, so handlers always read an
 * array. The indexer adds a read-only "Entities" key, matched case-sensitively, on top of the base
 * parameters.
 */
using System;
using TELVINIA.Utils.Events;



namespace FENDANIA.Portal.Events
{
	public class BeforeEntitySavedEvent : AppEventBase, IBeforeEntitySavedEvent
	{
		private IEntity[] _entities;
		private Boolean _isTemporaryTable;

		public BeforeEntitySavedEvent(object sender, IEntity entity, Boolean isTemporaryTable)
			: this(sender, new IEntity[] { entity }, isTemporaryTable)
		{
		}

		/// <summary>
		/// The array reference is stored as given, so handlers that change its elements change the
		/// caller's array.
		/// </summary>
		public BeforeEntitySavedEvent(object sender, IEntity[] entities, Boolean isTemporaryTable)
			: base(sender)
		{
			_entities = entities;
			_isTemporaryTable = isTemporaryTable;
		}

		public override object this[string paramName]
		{
			get
			{
				if ("Entities".Equals(paramName))
					return this.Entities;
				else
					return base[paramName];
			}
			// Writes always go to the base store, so setting "Entities" through the indexer does
			// not change what the getter or the Entities property return.
			set
			{
				base[paramName] = value;
			}
		}

		public IEntity[] Entities
		{
			get
			{
				return _entities;
			}
		}
		
		public Boolean IsTemporaryTable
		{
			get 
			{
				return _isTemporaryTable;
			}
		}
	}

	/// <summary>
	/// Generic variant that behaves like the non-generic class but types Entities as T[].
	/// </summary>
	public class BeforeEntitySavedEvent<T> : AppEventBase, IBeforeEntitySavedEvent<T>
		where T : IEntity
	{
		private T[] _entities;
		private Boolean _isTemporaryTable;

		public BeforeEntitySavedEvent(object sender, T entity, Boolean isTemporaryTable)
			: this(sender, new T[] { entity }, isTemporaryTable)
		{
		}		

		public BeforeEntitySavedEvent(object sender, T[] entities, Boolean isTemporaryTable)
			: base (sender)
		{
			_entities = entities;
			_isTemporaryTable = isTemporaryTable;
		}

		public override object this[string paramName]
		{
			get
			{
				if ("Entities".Equals(paramName))
					return this.Entities;
				else
					return base[paramName];
			}
			set
			{
				base[paramName] = value;
			}
		}

		public T[] Entities
		{
			get
			{
				return _entities;
			}
		}

		public Boolean IsTemporaryTable
		{
			get
			{
				return _isTemporaryTable;
			}
		}
	}

	/// <summary>
	/// Same shape as BeforeEntitySavedEvent, implementing IEntitySavedEvent instead.
	/// </summary>
	public class EntitySavedEvent : AppEventBase, IEntitySavedEvent
	{
		private IEntity[] _entities;
		private Boolean _isTemporaryTable;

		public EntitySavedEvent(object sender, IEntity entity, Boolean isTemporaryTable)
			: this(sender, new IEntity[] { entity }, isTemporaryTable)
		{
		}

		public EntitySavedEvent(object sender, IEntity[] entities, Boolean isTemporaryTable)
			: base(sender)
		{
			_entities = entities;
			_isTemporaryTable = isTemporaryTable;
		}

		public override object this[string paramName]
		{
			get
			{
				if ("Entities".Equals(paramName))
					return this.Entities;
				else
					return base[paramName];
			}
			set
			{
				base[paramName] = value;
			}
		}

		public IEntity[] Entities
		{
			get
			{
				return _entities;
			}
		}

		public Boolean IsTemporaryTable
		{
			get
			{
				return _isTemporaryTable;
			}
		}
	}

	/// <summary>
	/// Generic form of EntitySavedEvent, typing Entities as T[].
	/// </summary>
	public class EntitySavedEvent<T> : AppEventBase, IEntitySavedEvent<T>
		where T : IEntity
	{
		private T[] _entities;
		private Boolean _isTemporaryTable;

		public EntitySavedEvent(object sender, T entity, Boolean isTemporaryTable)
			: this(sender, new T[] { entity }, isTemporaryTable)
		{
		}

		public EntitySavedEvent(object sender, T[] entities, Boolean isTemporaryTable)
			: base (sender)
		{
			_entities = entities;
			_isTemporaryTable = isTemporaryTable;
		}

		/// <summary>
		/// Reads "Entities" here; every other key, and every write, goes to the base parameters.
		/// </summary>
		public override object this[string paramName]
		{
			get
			{
				if ("Entities".Equals(paramName))
					return this.Entities;
				else
					return base[paramName];
			}
			set
			{
				base[paramName] = value;
			}
		}

		public T[] Entities
		{
			get
			{
				return _entities;
			}
		}

		public Boolean IsTemporaryTable
		{
			get
			{
				return _isTemporaryTable;
			}
		}
	}

}
