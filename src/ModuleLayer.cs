/*
 * Per-layer view state: selected node, fold-outs keyed by node path, scroll position and click
 * flags, with conversion to and from PersistedLayer.
 */
using UnityEngine;
using System.Collections.Generic;


public class ModuleLayer
{
	public string name;
	public	GameObject prefab;	
	public ModuleNode selectedModule;
	public ModuleNode previousSelectedModule;
	public Dictionary<string,bool> foldOuts = new Dictionary<string, bool>();
	public Vector2 scrollPosition;
	public string matchPattern;
	
	public ModuleNode clickedNode;
	public bool applyClicked;
	public bool prefabIsChanged;

	public void SetUnfolded(ModuleNode node, bool unfolded)
	{
		this.foldOuts[node.path] = unfolded;
	}
	
	public bool IsUnfolded(ModuleNode node)
	{
		// Paths never set count as folded.
		if (!foldOuts.ContainsKey(node.path))
			return false;
		
		return foldOuts[node.path];
	}
	
	public PersistedLayer ToPersisted(int index)
	{
		PersistedLayer	res = new PersistedLayer();
		res.index = index;
		
		// The selection is stored by prefab file, or as an empty string when there is none, which
		// ModuleNode.FindNode matches on restore.
		res.selectedModule = selectedModule != null ? selectedModule.prefabFile : string.Empty;
		res.foldOuts = new Dictionary<string, int>();
		
		foreach (KeyValuePair<string ,bool> kvp in foldOuts)
		{
			// Only open fold-outs are kept, with value 1; closed ones are dropped, since
			// IsUnfolded treats missing paths as closed anyway.
			if (kvp.Value)
			{
				res.foldOuts.Add(kvp.Key , 1);
			}
		}
		
		res.scrollX = scrollPosition.x;
		res.scrollY = scrollPosition.y;
		
		return res;
	}
	
	public void Apply(PersistedLayer layer , ModuleNode root )
	{
		// An empty stored selection keeps the current one; FindNode can still return null when no
		// node has that file.
		if (!string.IsNullOrEmpty(layer.selectedModule))
		{
			this.selectedModule = root.FindNode(layer.selectedModule);					
		}
		
		this.scrollPosition = new Vector2(layer.scrollX , layer.scrollY);
		
		this.foldOuts.Clear();
		foreach (KeyValuePair<string, int> parmKVP in layer.foldOuts)
		{
			this.foldOuts[parmKVP.Key] =true;
		}	
	}
}
