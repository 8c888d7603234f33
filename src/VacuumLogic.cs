/*
 * Captures spawned super-skate letters and powerup items within range of a point in the x-y plane
 * and lerps them from their capture positions to a sucking point. FindObjects adds items, and Suck
 * validates entries, advances each item's interpolation and reports whether all have arrived.
 * Entries are keyed by element and dropped when the element's SpawnFrameID changes after capture.
 */
using UnityEngine;
using System.Collections.Generic;

public class VacuumLogic
{
    private class VacuumedObject
    {
        public GameElementTraits Trait;
        /// <summary>
        /// SpawnFrameID at capture; ValidateCoins removes the entry once it no longer matches.
        /// </summary>
        public int sessionID;
        public Vector3 position;
        public float interpolation;
    }

    Game game;

    Dictionary<GameElementTraits, VacuumedObject> vacuumedObjects;

    float range;
    /// <summary>
    /// Squared range compared with squared distances; the Range setter keeps both in step.
    /// </summary>
    float rangeSquared;

    List<GameElementTraits> invalidElements;

    public VacuumLogic(Game game, float range)
    {
        this.game = game;
        vacuumedObjects = new Dictionary<GameElementTraits, VacuumedObject>();
        Range = range;
        invalidElements = new List<GameElementTraits>();
    }

    public float Range
    {
        get
        {
            return range;
        }
        set
        {
            range = value;
            rangeSquared = range * range;
        }
    }

    public void FindObjects(Vector3 point)
    {
        var elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;

        for (int i = 0; i < elements.size; ++i)
        {
            var elem = elements[i];

            if (vacuumedObjects.ContainsKey(elem))
                continue;

            // Only SuperSkateLetter and PowerupItem elements are captured; coins and others are
            // skipped.
            if (!(elem is SuperSkateLetter) && !(elem is PowerupItem))
                continue;

            // Distance ignores z; with range 3, an item 1 right and 2 up (sqMag 5 < 9) is
            // captured.
            Vector3 dir = elem.transform.position - point;
            dir.z = 0;
            float sqMag = dir.sqrMagnitude;

            if (sqMag < rangeSquared)
            {
                vacuumedObjects.Add(
                    elem,
                    new VacuumedObject {
                        Trait = elem,
                        sessionID = elem.SpawnFrameID,
                        position = elem.transform.position
                    });
            }
        }
    }

    /// <summary>
    /// Collects stale keys before removing them, since a Dictionary cannot be changed during
    /// foreach.
    /// </summary>
    void ValidateCoins()
    {
        foreach (var kv in vacuumedObjects)
        {
            if (kv.Key.SpawnFrameID != kv.Value.sessionID)
            {
                invalidElements.Add(kv.Key);
            }
        }

        for (int i = 0; i < invalidElements.Count; ++i)
        {
            var elem = invalidElements[i];
            vacuumedObjects.Remove(elem);
        }

        invalidElements.Clear();
    }

    public bool Suck(Vector3 suckingPoint, float speed)
    {
        ValidateCoins();
        
        bool allPickedup = true;

        foreach(var kv in vacuumedObjects)
        {
            var elem = kv.Key;
            var vacuumedObject = kv.Value;

            // Speed is the fraction covered per second; speed 5 brings an item to the point in 0.2
            // s, then it is held there.
            vacuumedObject.interpolation += Time.deltaTime * speed;
            if (vacuumedObject.interpolation > 1.0f)
            {
                vacuumedObject.interpolation = 1.0f;
            }
            
            // Arrival, not pickup, decides the result; an empty dictionary returns true.
            if (vacuumedObject.interpolation < 1.0f)
            {
                allPickedup = false;
            }

            elem.transform.position = Vector3.Lerp(vacuumedObject.position, suckingPoint, vacuumedObject.interpolation);
        }

        return allPickedup;
    }
}
