/*
 * Ensures PoolManager holds a spawn pool under CacheID, made as a child of this object when
 * missing or null, and gives the coin pickup effect's prefab its own pool there; without both an
 * effect and its prefab, nothing coin-related is pooled or played.
 */
using UnityEngine;

/// <summary>
/// Holds the shared spawn pool "PrefabCache" that the particle effects spawn from, and the coin
/// pickup effect.
/// </summary>
public class PrefabCache : MonoBehaviour
{
	public const string CacheID = "PrefabCache";

	public ParticleEffectsDatabase.ParticleEffectDefinition pickupCoinEffect;

	public void Initialize()
	{
		SpawnPool pool;
		if (!PoolManager.Pools.TryGetValue(CacheID, out pool) || pool == null)
		{
			GameObject poolObject = new GameObject(CacheID);
			poolObject.transform.parent = transform;
			pool = poolObject.AddComponent<SpawnPool>();
			pool.poolName = CacheID;
			PoolManager.Pools[CacheID] = pool;
		}

		if (HasCoinEffect)
		{
			PrefabPool coinPool = new PrefabPool(pickupCoinEffect.particleEffectPrefab.transform);
			// Five instances are made up front and at most five live at once; limitFIFO reuses the
			// oldest when a sixth spawns.
			coinPool.preloadAmount = 5;
			coinPool.limitInstances = true;
			coinPool.limitAmount = 5;
			coinPool.limitFIFO = true;
			pool.CreatePrefabPool(coinPool);
		}
	}

	public void SpawnPickupCoinEffect(Vector3 position)
	{
		if (HasCoinEffect)
		{
			pickupCoinEffect.Play(position);
		}
	}

	bool HasCoinEffect
	{
		get { return pickupCoinEffect != null && pickupCoinEffect.particleEffectPrefab != null; }
	}
}
