/*
 * Explodes every enemy whose x is less than a given point's x. Each exploded element is remembered
 * with the SpawnFrameID it had, so later calls skip it until that ID changes.
 */
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class ExplodeEnemiesLogic
{
    private Game game;
    private Dictionary<GameElementTraits, int> destroyedEnemies;
    private List<GameElementTraits> invalidElements;

    public ExplodeEnemiesLogic(Game game)
    {
        this.game = game;
        destroyedEnemies = new Dictionary<GameElementTraits, int>();
        invalidElements = new List<GameElementTraits>();
    }

    public void ExplodeEnemies(Vector3 position)
    {
        // Entries whose element now reports a different SpawnFrameID are dropped so that element
        // can explode again. Removal goes through a reused list because a dictionary can't change
        // while it is being enumerated.
        foreach(var d in destroyedEnemies)
        {
            if(d.Value != d.Key.SpawnFrameID)
            {
                invalidElements.Add(d.Key);
            }
        }
        for(int i = 0; i < invalidElements.Count; i++)
        {
            destroyedEnemies.Remove(invalidElements[i]);
        }
        invalidElements.Clear();

        var elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;
        for(int i = 0; i < elements.size; i++)
        {            
            var element = elements[i];
            if (destroyedEnemies.ContainsKey(element))
            {
                continue;
            }
            var enemy = element as IEnemy;
            if(enemy == null)
            {
                continue;
            }            
            if(element.transform.position.x < position.x)
            {
                // Explode!
                enemy.Explode();
                destroyedEnemies.Add(element, element.SpawnFrameID);
            }
        }
    }
}
