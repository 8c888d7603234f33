/*
 * Keeps one saved Boost per boost definition, each with an amount and an activation flag, and
 * finds boosts by their definition's shop item type. Initialization adds a Boost for each
 * definition that lacks one. After that, amounts can be read or added to, and an unactivated boost
 * can be picked at random.
 */
using System;
using System.Collections.Generic;
using P31.RestKit;
using UnityEngine;

public class BoostManager : EntityManager<BoostDefinition, Boost>
{
    [JsonSerializable("entities", JsonOption.Container, typeof(Boost))]
    public override List<Boost> Entities { get { return entities; } set { entities = value; } }

    /// <summary>
    /// Only definitions without a Boost get one, so loaded amounts survive and newly added
    /// definitions still get an entry.
    /// </summary>
    protected override void OnInitialize(EntityDatabase<BoostDefinition> database)
    {
        foreach (BoostDefinition definition in database.entities)
            if (GetEntityFromDefinition(definition) == null)
                Create(definition);
    }

    public int GetAmountFromShopItem(ShopItemType shopItemType)
    {
        foreach(Boost boost in Entities)
        {
            if (boost.Definition.shopItemType == shopItemType)
            {
                return boost.Amount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Only the first match changes. A positive total sets IsActivated, and nothing here ever
    /// clears it.
    /// </summary>
    public void AddAmountFromShopItemType(ShopItemType shopItemType, int amount)
    {
        foreach(Boost boost in Entities)
        {
            if (boost.Definition.shopItemType == shopItemType)
            {
                boost.Amount += amount;
                if(boost.Amount > 0)
                    boost.IsActivated = true;
                break;
            }
        }
    }

    public Boost FindUnActivatedRandomBoost()
    {
        List<Boost> boosts = new List<Boost>();

        for(int i = 0; i < entities.Count; i++)
        {
            if (!entities[i].IsActivated)
                boosts.Add(entities[i]);
        }

        if (boosts.Count == 0)
            return null;

        // The int overload of Random.Range excludes its upper bound, so with three candidates it
        // returns index 0, 1 or 2.
        return boosts[UnityEngine.Random.Range(0, boosts.Count)];
    }
}
