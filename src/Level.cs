/*
 * Level setup asset: module pools in order, plus an optional nested level whose modules are
 * slotted in at random intervals.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level : ScriptableObject
{
	public string ID;

	public int additionalModuleEveryMin;
	public int additionalModuleEveryMax;
	public Level additionalLevel;
	
	public List<ModulePool> pools = new List<ModulePool>();	

	public string FilePath {get;set;}
}
