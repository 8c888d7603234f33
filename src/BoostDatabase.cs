/*
 * Looks up boost definitions by the shop item type that grants them; each definition also names a
 * prefab.
 */
using System;
using UnityEngine;

public class BoostDatabase : EntityDatabase<BoostDefinition>
{
    /// <summary>
    /// Linear scan that returns the first definition whose shopItemType matches, or null when none
    /// does.
    /// </summary>
    public BoostDefinition GetDefinitionFromShopItemType(ShopItemType shopItemType)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i].shopItemType == shopItemType)
            {
                return entities[i];
            }
        }
        return null;
    }
}

[Serializable]
public class BoostDefinition : EntityDefinition<BoostDefinition>
{
    public ShopItemType shopItemType;
    public GameObject Prefab;
}
