/*
 * Holds the pet definitions: name, description, coin and diamond prices, and prefab.
 */
using System;
using UnityEngine;

public class PetDatabase : EntityDatabase<PetDefinition>
{
    
}

[Serializable]
public class PetDefinition : EntityDefinition<PetDefinition>
{
    public string Name;

    public string Description;
    public int CoinPrice;
    public int DiamondPrice;

    public GameObject Prefab;
}
