/*
 * Lazily loaded singleton listing powerup prefabs by GUID, name and type, with a small object pool
 * per entry. CreatePools must be called before CreatePowerUp, since each entry's pool is null
 * until CreatePool. Lookups scan the list in order and return the first match, and several fill in
 * an entry's cached Powerup component from its prefab as they pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerupDatabase : MonoBehaviour 
{
	[System.Serializable]
	public class Entry
	{
		public GameObject Prefab;
		public Powerup powerup;
		public string GUID;
		public string Name;
		
		BetterList<Powerup> pool;
		
		/// <summary>
		/// Prewarms three deactivated instances, so the first three requests reuse objects instead
		/// of instantiating.
		/// </summary>
		public void CreatePool()
		{
			pool = new BetterList<Powerup>();

			for (int i=0; i<3; ++i)
			{
				var instance = CreateInstance();
				DestroyInstance(instance);
			}
		}

		public Powerup CreateInstance()
		{
			Powerup instance;
			
			// Reuses a pooled instance if any, otherwise instantiates the prefab; either way it is
			// activated before returning.
			if (pool.size > 0)
			{
				instance = pool.Pop();
			}
			else
			{
				var obj = (GameObject)Object.Instantiate(Prefab);			
				instance = obj.GetComponent<Powerup>();
			}
			
			instance.gameObject.SetActive(true);
			
			return instance;
		}

		public void DestroyInstance(Powerup powerup)
		{
			// Deactivates the instance and keeps it for reuse instead of destroying it.
			powerup.gameObject.SetActive(false);
			pool.Push(powerup);
		}
	}

	private static PowerupDatabase instance;
	
	public List<Entry> powerups = new List<Entry>();
	
	public static PowerupDatabase GetDatabase()
	{
		// Loads the prefab from Resources/Powerups/PowerupDatabase once and caches its component
		// for later calls.
		if (instance == null)
		{
			GameObject res = Resources.Load("Powerups/PowerupDatabase", typeof(GameObject)) as GameObject;
			instance = res.GetComponent<PowerupDatabase>();
		}
		
		return instance;
	}

	public void CreatePools()
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			powerups[i].CreatePool();
		}
	}
	
	Entry FindPowerupPrefab(string guid)
	{		
		for (int i=0; i<powerups.Count; ++i)
		{
			Entry entry = powerups[i];
			
			if (entry.GUID == guid)
			{
				return entry;
			}
		}
		
		return null;
	}
	
	public Powerup CreatePowerUp(string powerupGUID)
	{
		Entry entry = FindPowerupPrefab(powerupGUID);
		if (entry == null)
		{
			return null;
		}

		return entry.CreateInstance();
	}
	
	public Powerup GetPowerupFromID(string powerupGUID)
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			Entry entry = powerups[i];
			
			if (entry.powerup == null)
			{
				// Caches the component for each entry it passes, even ones that do not match.
				entry.powerup = entry.Prefab.GetComponent<Powerup>();
			}
			
			if (entry.GUID == powerupGUID)
			{
				return entry.powerup;
			}
		}
		
		return null;
	}
	
	public string GetNameFromID(string guid)
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			Entry entry = powerups[i];
			
			if (entry.GUID == guid)
			{
				return entry.Name;
			}
		}
		
		return null;
	}
	
	public string GetPowerupGUIDFromType(PowerupType t)
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			Entry entry = powerups[i];
			
			if (entry.powerup == null)
			{
				entry.powerup = entry.Prefab.GetComponent<Powerup>();
			}
			
			// Matching is by the prefab's powerupType; with duplicate types the earliest entry
			// wins.
			if (entry.powerup.powerupType == t)
			{
				return entry.GUID;
			}
		}
		
		return null;
	}

	public Entry GetPowerupEntryFromType(PowerupType t)
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			Entry entry = powerups[i];
			
			if (entry.powerup == null)
			{
				entry.powerup = entry.Prefab.GetComponent<Powerup>();
			}
			
			if (entry.powerup.powerupType == t)
			{
				return entry;
			}
		}
		
		return null;
	}
	
	public string GetRandomPowerup()
	{			
		// The int overload of Random.Range excludes the maximum, so any index from 0 to Count-1
		// can be chosen.
		return powerups[Random.Range(0, powerups.Count)].GUID;
	}
	
	public int GUIDToIndex(string guid)
	{
		for (int i=0; i<powerups.Count; ++i)
		{
			if (powerups[i].GUID == guid)
			{
				return i;
			}
		}
		
		// An unknown GUID maps to 0, the same index as the first entry.
		return 0;
	}
	
	public string IndexToGUID(int index)
	{
		return powerups[index].GUID;
	}	

	public void DestroyPowerup(Powerup powerup)
	{
		// The entry is found by type, so the instance returns to the first entry's pool with that
		// type; unknown types are ignored.
		Entry entry = GetPowerupEntryFromType(powerup.powerupType);

		if (entry != null)
		{
			entry.DestroyInstance(powerup);
		}
	}
}
