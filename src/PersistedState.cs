/*
 * JSON-serialized state: layers identified by their own index, plus embedded filter settings.
 */
using System.Collections.Generic;

public class PersistedState
{		

	[JsonSerializable("layers", JsonOption.Container, typeof(PersistedLayer))]
	public List<PersistedLayer> layers{get;set;}
	
	public PersistedLayer GetLayer(int index)
	{
		// Matches the stored index field, not the list position, and returns null when no layer
		// has it; layers must be set.
		for (int i=0;i<this.layers.Count;i++)
		{
			if (this.layers[i].index == index)
				return this.layers[i];
		}
		
		return null;
	}
	
	[JsonSerializable("state", JsonOption.Embedded)]
	public WindowModuleState state{get;set;}
}

public class WindowModuleState
{

	[JsonSerializable("filterGameElement")]
	public string filterGameElement {get;set;}
	
	[JsonSerializable("filterFoldOut")]
	public bool filterFoldOut {get;set;}
}

public class PersistedLayer
{
	[JsonSerializable("index")]
	public int index {get;set;}
	
	[JsonSerializable("selectedModule")]
	public string selectedModule {get;set;}
	
	/// <summary>
	/// Holds only open fold-out paths, each with value 1.
	/// </summary>
	[JsonSerializable("foldOuts", JsonOption.Container, typeof(int))]
	public Dictionary<string,int> foldOuts {get;set;}
	
	[JsonSerializable("scrollX")]
	public float scrollX {get;set;}

	[JsonSerializable("scrollY")]
	public float scrollY {get;set;}

}
