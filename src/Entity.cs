/*
 * Base for owned items that point at a shared definition and save only its ID.
 */
using System;

[System.Serializable]
public abstract class Entity<T, D> where D : EntityDefinition<D> 
{
	private D definition;

	public D Definition
	{
		get { return definition; }
		// Also copies the definition's ID, so the value must not be null.
		set
		{
			definition = value;
			DefinitionID = definition.ID; 
		}
	}

	[JsonSerializable("id")]
	public string DefinitionID { get; set; }
}
