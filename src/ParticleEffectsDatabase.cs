/*
 * Plays pooled particle effects from the single spawn pool named by PrefabCache.CacheID.
 * Initialize must run before any Play call: it registers a size-limited pool with limitFIFO set
 * for each of the five prefabs. Play spawns and starts an effect and, by default, despawns it
 * after its duration plus start lifetime, using a coroutine run on FiberCtrl.Pool. Before an
 * instance returns to the pool, it is moved back under the prefab's parent.
 */
using System.Collections;
using UnityEngine;

public class ParticleEffectsDatabase : MonoBehaviour
{
	[System.Serializable]
	public class ParticleEffectDefinition
	{
		public GameObject particleEffectPrefab;

		public ParticleSystem Play(Vector3 position, bool autoDestroy = true)
		{	
			var spawnPool = PoolManager.Pools[CacheID];
			var particle  = spawnPool.Spawn(particleEffectPrefab.transform, position, particleEffectPrefab.transform.rotation);
			
			if (particle == null)
			{
				return null;
			}
			
			var particleSystem = particle.gameObject.GetComponent<ParticleSystem>();
			
			if (particleSystem == null)
			{
				return null;
			}
			
			particleSystem.Play();
			
			if (autoDestroy)
			{
				// For example, a duration of 2 and a start lifetime of 1.5 despawn the effect
				// about 3.5 seconds after it spawns.
				FiberCtrl.Pool.Run(WaitAndDespawn(particle, particleSystem.duration + particleSystem.startLifetime), false);
			}
			
			return particleSystem;
		}

		/// <summary>
		/// Counts down by frame time, yielding once per frame, so the wait ends on the first frame
		/// where the elapsed time reaches the requested seconds.
		/// </summary>
		private IEnumerator WaitAndDespawn(Transform t, float seconds)
		{
			while (seconds > 0)
			{
				seconds -= Time.deltaTime;
				
				yield return null;
			}
			
			t.parent = particleEffectPrefab.transform.parent;
			PoolManager.Pools[CacheID].Despawn(t);
		}

		public void Despawn(ParticleSystem particleSystem, float delay = 0.0f)
		{
			// A zero or negative delay despawns at once; a positive delay defers the despawn
			// through the same coroutine.
			if (delay <= 0)
			{
				particleSystem.transform.parent = particleEffectPrefab.transform.parent;
				
				var spawnPool = PoolManager.Pools[CacheID];
				spawnPool.Despawn(particleSystem.transform);
			}
			else
			{
				FiberCtrl.Pool.Run(WaitAndDespawn(particleSystem.transform, delay), false);
			}
		}
	}

	private SpawnPool spawnPool;

	public ParticleEffectDefinition enemiesPuff;
	public ParticleEffectDefinition rocketExaust;
	public ParticleEffectDefinition shockwave;
	public ParticleEffectDefinition shockwaveShield;
	public ParticleEffectDefinition superSkateSpeedField;

	private static string CacheID = PrefabCache.CacheID;

	public void Initialize(PrefabCache prefabCache)
	{
		spawnPool = PoolManager.Pools[CacheID];

		Preload(enemiesPuff.particleEffectPrefab.transform, 5, true);
		Preload(rocketExaust.particleEffectPrefab.transform, 5, true);
		Preload(shockwave.particleEffectPrefab.transform, 5, true);
		Preload(shockwaveShield.particleEffectPrefab.transform, 5, true);
		// The speed field keeps at most one instance; the other effects allow five.
		Preload(superSkateSpeedField.particleEffectPrefab.transform, 1, true);
	}
	
	private void Preload(Transform prefab, int amount, bool limitInstances = false)
	{
		PrefabPool pool  = new PrefabPool(prefab);
		pool.preloadAmount = amount;
		pool.preloadTime   = false;
		pool.cullDespawned = false;		
		
		if (limitInstances)
		{
			pool.limitInstances = true;
			pool.limitAmount = amount;
			pool.limitFIFO = true;
		}
		
		spawnPool.CreatePrefabPool(pool);
	}
}
