// Stand-in for PoolManager (PathologicalGames) SpawnPool, PrefabPool and SpawnPoolsDict: pools of prefab instances re-used through SetActive.
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoolsDict : Dictionary<string, SpawnPool>
{
}

public class PrefabPool
{
	public Transform prefab;
	public int preloadAmount = 1;
	public bool preloadTime;
	public bool cullDespawned;
	public bool limitInstances;
	public int limitAmount = 100;
	public bool limitFIFO;

	internal readonly List<Transform> spawned = new List<Transform>();
	internal readonly List<Transform> despawned = new List<Transform>();
	internal SpawnPool spawnPool;

	public PrefabPool(Transform prefab)
	{
		this.prefab = prefab;
	}

	internal Transform Spawn(Vector3 position, Quaternion rotation)
	{
		Transform instance;
		if (despawned.Count > 0)
		{
			instance = despawned[0];
			despawned.RemoveAt(0);
		}
		else if (limitInstances && spawned.Count >= limitAmount)
		{
			if (!limitFIFO || spawned.Count == 0)
			{
				return null;
			}
			instance = spawned[0];
			spawned.RemoveAt(0);
			PoolManagerUtils.SetActive(instance.gameObject, false);
		}
		else
		{
			instance = NewInstance();
		}
		spawned.Add(instance);
		instance.position = position;
		instance.rotation = rotation;
		PoolManagerUtils.SetActive(instance.gameObject, true);
		return instance;
	}

	internal bool Despawn(Transform instance)
	{
		if (!spawned.Remove(instance))
		{
			return false;
		}
		despawned.Add(instance);
		PoolManagerUtils.SetActive(instance.gameObject, false);
		return true;
	}

	/// <summary>
	/// This makes every instance at once and ignores preloadTime and cullDespawned. PoolManager can
	/// spread preloading over frames and destroy surplus despawned instances.
	/// </summary>
	internal void Preload()
	{
		while (spawned.Count + despawned.Count < preloadAmount)
		{
			var instance = NewInstance();
			PoolManagerUtils.SetActive(instance.gameObject, false);
			despawned.Add(instance);
		}
	}

	Transform NewInstance()
	{
		var go = (GameObject)Object.Instantiate(prefab.gameObject, prefab.position, prefab.rotation);
		go.name = prefab.gameObject.name + (spawned.Count + despawned.Count + 1).ToString("000");
		go.transform.parent = spawnPool.transform;
		return go.transform;
	}
}

public class SpawnPool : MonoBehaviour
{
	public string poolName = "";

	readonly List<PrefabPool> prefabPools = new List<PrefabPool>();

	void Awake()
	{
		if (poolName.Length == 0)
		{
			poolName = gameObject.name.Replace("Pool", "").Replace("(Clone)", "");
		}
		PoolManager.Pools[poolName] = this;
	}

	void OnDestroy()
	{
		SpawnPool registered;
		if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this)
		{
			PoolManager.Pools.Remove(poolName);
		}
	}

	public void CreatePrefabPool(PrefabPool prefabPool)
	{
		prefabPool.spawnPool = this;
		prefabPools.Add(prefabPool);
		prefabPool.Preload();
	}

	public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
	{
		PrefabPool pool = null;
		foreach (PrefabPool p in prefabPools)
		{
			if (p.prefab == prefab)
			{
				pool = p;
			}
		}
		if (pool == null)
		{
			pool = new PrefabPool(prefab);
			CreatePrefabPool(pool);
		}
		return pool.Spawn(position, rotation);
	}

	/// <summary>
	/// An instance that no pool holds is ignored without a message. PoolManager logs an error for
	/// it.
	/// </summary>
	public void Despawn(Transform instance)
	{
		foreach (PrefabPool p in prefabPools)
		{
			if (p.Despawn(instance))
			{
				return;
			}
		}
	}
}
