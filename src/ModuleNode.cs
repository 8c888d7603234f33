/*
 * Tree node with a name, prefab file, hierarchy path and children, searched depth-first by prefab
 * file.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModuleNode
{
	public string name;
	public string prefabFile; 
	
	// path where the gameobject lives in the hierarchy
	public string path;

	// parent node
	public ModuleNode parent;

	public List<ModuleNode> children;
	public List<string> filesInHierarchy;
	public bool containFiles;

	public delegate bool ShouldBeDrawnDelegate(ModuleNode node);
	public ShouldBeDrawnDelegate ShouldBeDrawn;
	
	public ModuleNode()
	{
		this.children = new List<ModuleNode>();
		this.filesInHierarchy = new List<string>();
	}
	
	public ModuleNode FindNode(string path)
	{
		// Compares prefabFile, not path; each node is checked before its children, so the first
		// pre-order match wins, and null comes back when none matches.
		if (this.prefabFile == path)
			return this;
		
		for (int i=0;i<this.children.Count;i++)
		{
			ModuleNode node = this.children[i].FindNode(path);
			if (node != null)
				return node;
		}
		
		return null;
	}
}
