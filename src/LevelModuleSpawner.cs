/*
 * Produces an endless module stream for one level. It steps a manually driven fiber over an
 * iterator that first visits every pool in order and then repeats the last nine pools forever.
 * When the level has a nested level, a child spawner supplies every Nth module, with N drawn anew
 * from the level's range after each hand-off. SetLevel must come before SetModuleDatabase, because
 * that call forwards only to a child that already exists.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Level module spawner. Creates a random stream of levels based on a provided level setup.
/// You can reset the spawner for each game.
/// </summary>
public class LevelModuleSpawner
{
	private Level level;	
	private ModuleDatabase moduleDatabase;		
	private Fibers.Fiber fiberLogic;

	private Module currentModule;

	public int MaxModuleCount {get;set;}
	public int ModuleCounter {get;set;}
	
	private System.Random rnd;
	
	private int seed;

	public LevelModuleSpawner()
	{
		this.fiberLogic = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		Reset();
	}

	public Level Level
	{
		get { return this.level; }
	}

	public void SetLevel(Level level)
	{
		this.level = level;	

		if (this.level.additionalLevel != null)
		{
			this.addtionalLevelSpawner = new LevelModuleSpawner();
			this.addtionalLevelSpawner.SetLevel(this.level.additionalLevel);
		}
	}

	public void SetModuleDatabase(ModuleDatabase moduleDatabase)
	{
		this.moduleDatabase = moduleDatabase;

		if (this.addtionalLevelSpawner != null)
			this.addtionalLevelSpawner.SetModuleDatabase(this.moduleDatabase);
	}

	public void SetSeed(int seed)
	{
		this.seed = seed;
	}
	
	public void Reset()
	{
		this.MaxModuleCount = 0;
		this.ModuleCounter = 0;
		
		if (this.addtionalLevelSpawner != null)
			this.addtionalLevelSpawner.Reset();

		// Only the first Reset creates the generator, seeded from Unity's Random.Range in
		// 0..999999; later resets keep drawing from the same sequence.
		if (this.rnd == null)
		{
			this.SetSeed(Random.Range(0, 1000000));
			this.rnd = new System.Random(this.seed);
		}
		
		this.fiberLogic.Start(this.Logic());
	}


	private LevelModuleSpawner addtionalLevelSpawner;
	private int nextAdditionalLevelSpawnEvery;

	public Module GetNextModule()
	{
		if (this.addtionalLevelSpawner != null)
		{
			this.ModuleCounter++;
			// Example: min 3 and max 6 give a threshold of 3, 4 or 5, since System.Random.Next
			// excludes the upper bound; the counter grows only while a child spawner exists.
			if (this.nextAdditionalLevelSpawnEvery == 0)
			{
				this.nextAdditionalLevelSpawnEvery = this.rnd.Next(this.level.additionalModuleEveryMin, this.level.additionalModuleEveryMax);				
			}
			
			if (this.ModuleCounter >= this.nextAdditionalLevelSpawnEvery)
			{
				this.nextAdditionalLevelSpawnEvery = 0;
				this.ModuleCounter = 0;
				return this.addtionalLevelSpawner.GetNextModule();
			}
		}			

		this.fiberLogic.Step();
		return this.currentModule;
	}

	#region Logic	
	private IEnumerator Logic()
	{
		// Pool the setup modules
		for (int i = 0; i < this.level.pools.Count; i++)
		{
			yield return Pool(this.level.pools[i]);				
		}
		
		// Pool the random ones rest of the time
		while (true)
		{
			// If its the last few - play the same modules again
			int startingPoolIndex = Mathf.Max(0, this.level.pools.Count - 1 - 8);
			
			// With 12 pools the start index is 3, so pools 3 to 11 repeat; with 9 or fewer pools,
			// every pool repeats.
			for (int i = startingPoolIndex; i < level.pools.Count; i++)
			{
				yield return Pool(this.level.pools[i]);				
			}
			
			// Don't do long loops
			if (this.currentModule == null)
			{
				yield return null;
			}
		}
	}
	
	private IEnumerator Pool(ModulePool pool)
	{
		int count = pool.Count;
		if (count < 1)
			count = 1;
		
		pool.LastIndex = -1;
		
		for (int x = 0; x < count; x++)
		{
			yield return DoPool(pool);
		}
	}
	
	private IEnumerator DoPool(ModulePool pool)
	{
		if (pool.modules == null || pool.modules.Count == 0)
			yield break;
		
		// Draws at most five times to avoid the previous index, so with two modules a repeat still
		// happens with chance 1/32; the first draw of a pool visit has no previous index.
		int iterationsLeft  = 5;
		int newIndex;
		do
		{
			newIndex = this.rnd.Next(pool.modules.Count);
			iterationsLeft--;
		} while ((pool.modules.Count > 1 && (newIndex == pool.LastIndex) && iterationsLeft > 0));
		
		pool.LastIndex = newIndex;
		
		yield return PoolItem(pool.modules[newIndex]);
	}
	
	private IEnumerator PoolItem(ModulePoolItem item)
	{
		this.currentModule = this.moduleDatabase.GetModuleFromID(item.module);
		
		if (this.currentModule == null)
		{
			yield break;
		}
		
		yield return null;
	}	
	#endregion	
}
