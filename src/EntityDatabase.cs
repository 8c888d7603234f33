/*
 * Scene component listing the definitions of one entity kind, with lookup by ID and one-time
 * configuration wiring.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EntityDatabase<T> : MonoBehaviour where T : EntityDefinition<T> 
{
	public List<T> entities = new List<T>();
	
	public T Get(string id)
	{
		foreach (T entity in entities)
			if (entity.ID == id)
				return entity;
		// An unknown ID falls back to the first definition; only an empty list gives null.
		return entities.Count == 0 ? null : entities[0];
	}
	
	public void Initialize(ConfigurationManager configurationManager)
	{
		for (int i = 0; i < entities.Count; i++)
			entities[i].Initialize(configurationManager);
		// The subclass hook runs after every definition has its configuration manager.
		OnInitialize(configurationManager);
	}
	
	protected virtual void OnInitialize(ConfigurationManager configurationManager) {}
}
