using UnityEngine;

/// <summary>
/// A static class that holds all the SpawnPool references.
/// </summary>
public static class PoolManager
{
	// Properties /////////////////////
	/// <summary>
	/// A special Dictionary subclass, SpawnPoolsDict, to store the SpawnPool
	/// references.
	/// </summary>
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}
