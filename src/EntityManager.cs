/*
 * Owns the saved list of entities of one kind and tracks the current one, stored as a list index
 * in CurrentID. Initialize must run before Create, because it sets the Database that Create uses
 * to resolve definitions. It also reattaches each loaded entity to its definition by ID and
 * restores Current from the saved index.
 */
using System;
using System.Collections.Generic;

public abstract class EntityManager<D, T> where D : EntityDefinition<D>, new()
														where T : Entity<T, D>, new()
{
	public abstract List<T> Entities { get; set; }

	protected List<T> entities;
	private T current;
	
	public event Action OnCurrentChanged;
	public event Action<EntityManager<D, T>, T> OnEntityCreated;

	public EntityManager()
	{
		Entities = new List<T>();
	}

	public void Initialize(EntityDatabase<D> database)
	{
		Database = database;
		foreach (T entity in entities)
			entity.Definition = database.Get(entity.DefinitionID);
		
		OnInitialize(database);
		int index = 0;
		foreach (T entity in entities)
		{
			if (index == CurrentID)
			{
				this.Current = entity;
				break;
			}

			index++;
		}
	}

	public EntityDatabase<D> Database { get; private set; }

	public T Create(D definition)
	{
		T newEntity = new T();
		
		// The definition is fetched again by ID, so an ID missing from the database resolves to
		// its first entry.
		newEntity.Definition = Database.Get(definition.ID);

		Entities.Add(newEntity);
		EntityCreated(newEntity);
		
		// The first entity created becomes current automatically.
		if (current == null)
			Current = newEntity;

		if (OnEntityCreated != null)
			OnEntityCreated(this, newEntity);

		return newEntity;
	}
	
	public void Clear()
	{
		entities.Clear ();
		Current = null;
	}
	
	public T Current 
	{
		get { return current; }
		set
		{
			T previousEntity = current;
			
			current = value;
			// Kept in step with the list position: null maps to -1, and so does an entity that is
			// not in the list.
			CurrentID = (current == null) ? -1 : entities.IndexOf(current);

			if (previousEntity != current)
			{
				CurrentChanged(current, previousEntity);
				if (OnCurrentChanged != null)
					OnCurrentChanged();
			}
		}
	}

	[JsonSerializable("current")]
	public int CurrentID { get; set; }

	public T GetEntityFromDefinition(D definition)
	{
		foreach (T entity in entities)
			if (entity.Definition == definition)
				return entity;
		return null;
	}

	protected virtual void CurrentChanged(T current, T old) {}
	protected virtual void EntityCreated(T entity) {}
	protected virtual void OnInitialize(EntityDatabase<D> database) { }

	public virtual bool AllEntitiesCreated()
	{
		if (Database == null)
			return false;
		
		return Database.entities.Count == entities.Count;
	}
}
