/*
 * Maps each SpecialAbility value to a prefab. GetAbilityBoost instantiates the first matching
 * prefab and returns its BoostBehaviour, or null when no entry matches.
 */
using System;
using UnityEngine;
 
public class AbilityDatabase : MonoBehaviour
{
	[Serializable]
	public class Ability
	{
		public GameObject prefab;
		public SpecialAbility specialAbility;
	}
	
	public Ability[] abilities;
	
	public BoostBehaviour GetAbilityBoost(SpecialAbility specialAbility)
	{
		for (int i = 0; i < abilities.Length; i++)
		{
			if (abilities[i].specialAbility == specialAbility)
			{
				// Every call creates a new instance, so each caller gets its own copy.
				GameObject abilityInstance = (GameObject)Instantiate(abilities[i].prefab);
				BoostBehaviour boost = abilityInstance.GetComponent<BoostBehaviour>();
				return boost;
			}
		}
		return null;
	}
}
