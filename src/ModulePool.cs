/*
 * Serializable pool setup: how many draws to make, the module IDs to draw from, and the last index
 * drawn at runtime.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ModulePool
{	
	public int Count;
	public List<ModulePoolItem> modules;
	
	public int LastIndex {get;set;}
}

[Serializable]
public class ModulePoolItem
{
	public string module;
}
