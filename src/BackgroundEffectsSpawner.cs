/*
 * Spawns and recycles background objects as this spawner moves along x, using its x as the
 * distance for every Effect on each unpaused frame. Initialize must run first: it fills each
 * Effect's pool and subscribes to the game's pause event, and until then Update does nothing.
 * Normal effects spawn in timed bursts inside repeating active bands, while Sequence effects keep
 * one object per evenly spaced slot around the spawner. Objects are not destroyed but hidden in a
 * per-effect pool and reused, with Fibers coroutines deciding when timed Normal spawns go back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BackgroundEffectsSpawner : MonoBehaviour
{
    public Effect[] effects;

    private Transform _transform;
    private Game game;

    public void Initialize(Game game)
    {
        this.game = game;

        for (int i = 0; i < effects.Length; i++)
            effects[i].Initialize();

        _transform = transform;  

        // Pause changes reach the effects through this event, while Update separately skips
        // spawning while paused.
        this.game.PausedChanged += HandlePausedChanged;
    }

    private void HandlePausedChanged(Game obj)
    {
        for (int i = 0; i < effects.Length; i++)
            effects[i].SetPause(game.Paused);
    }

    void Update()
    {
        if (game == null)
        {
            return;
        }

        if (game.Paused)
        {
            return;
        }

        for (int i = 0; i < effects.Length; i++)
            effects[i].Update(_transform.position.x, this);
    }

    public void SetPosition(float position, float yPos)
    {
        _transform.position = new Vector3(position, yPos, 0.0f);
    }

    /// <summary>
    /// Yields each frame until this object's x reaches position, and stops waiting early if the
    /// spawner's GameObject is deactivated; the callback runs in both cases.
    /// </summary>
    private IEnumerator WaitForPosition(float position, Action callback)
    {
        while (_transform.position.x < position)
        {
            if (!gameObject.activeSelf)
                break;
            yield return null;
        }
        callback.Invoke();
    }
 
    [Serializable]
    public class Effect
    {
        public enum SpawnBehavior
        {
            Normal,
            Sequence,
        }

        public GameObject prefab;
        public float ActiveOffset;
        public float ActiveEvery;
        public float ActiveRange;
        public float SpawnFequency = 1;
        public int SpawnQuantity = 1;
        public Vector2 spawnRange;
        public float SpawnZPosition;
        public int poolSize = 1;   
        public SpawnBehavior spawnBehavior;
        
        /// <summary>
        /// Seconds since the last Normal burst.
        /// </summary>
        private float timer;
        private List<BackgroundEffect> pool;
        private List<BackgroundEffect> activeEffects;
        /// <summary>
        /// Slot range from the previous Sequence update, used to skip frames where the window has
        /// not changed.
        /// </summary>
        private int previousStartSlot;
        private int previousEndSlot;

        /// <summary>
        /// Wraps distance into one ActiveEvery period and tests whether it falls in the first
        /// ActiveRange units; with ActiveEvery 100 and ActiveRange 20, 110 is active, while 250 and
        /// -30 (wrapped to 70) are not. ActiveEvery must be positive or a negative distance never
        /// leaves the loop.
        /// </summary>
        public bool IsActive(float distance)
        {
            while (distance < 0.0f)
                distance += ActiveEvery;
            distance = distance % ActiveEvery;

            return distance < ActiveRange;
        }

        public void Update(float distance, BackgroundEffectsSpawner spawner)
        {
            switch (spawnBehavior)
            {
                case SpawnBehavior.Normal:
                    UpdateNormal(distance, spawner);
                    break;
                case SpawnBehavior.Sequence:
                    UpdateSequence(distance, spawner);
                    break;
            }
        }

        public void UpdateNormal(float distance, BackgroundEffectsSpawner spawner)
        {
            float originalDistance = distance;
            distance += ActiveOffset;
            if (!IsActive(distance))
            {
                // Priming the timer at SpawnFequency makes the first active frame spawn at once,
                // since any positive deltaTime pushes it past the threshold.
                timer = SpawnFequency;
                return;
            }

            timer += Time.deltaTime;

            if (timer > SpawnFequency)
            {
                timer = 0.0f;
                for (int i = 0; i < SpawnQuantity; i++)
                {

                    BackgroundEffect effect = Create();
                    effect.transform.parent = null;
                    // x is the offset distance plus a random point between spawnRange.x and
                    // spawnRange.y; y is always 0.
                    effect.transform.position = new Vector3(distance + Mathf.Lerp(spawnRange.x, spawnRange.y, UnityEngine.Random.value), 0, SpawnZPosition);
                    if (effect.LifeTime > 0) // Then destroy them following a timer
                    {
                        FiberCtrl.Pool.Run(Waiter(spawner, effect, effect.LifeTime), false);
                    }
                    else
                    {                      
                        // With no lifetime the object is recycled once the spawner is 30 units
                        // past its own x at spawn time, measured without ActiveOffset.
                        FiberCtrl.Pool.Run( spawner.WaitForPosition( originalDistance + 30, () => Destroy( effect ) ), false );
                    }
                }
            }
        }

        private bool DoesEffectExistsWithSlotIndex(int slot)
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i].SlotIndex == slot)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps one object per slot, slot i placed at i * ActiveEvery, for slots covering 10 units
        /// behind to 20 ahead of distance; with ActiveEvery 10 and distance 35 the window 25..55
        /// gives slots 2 through 6, and slots below 1 are raised to 1.
        /// </summary>
        public void UpdateSequence(float distance, BackgroundEffectsSpawner spawner)
        {
            float startDistance = distance - 10;
            float endDistance = distance + 20;

            int startSlot = Mathf.FloorToInt((startDistance) / ActiveEvery);
            int endSlot = Mathf.CeilToInt((endDistance) / ActiveEvery);

            if (endSlot < 1)
                endSlot = 1;

            if (startSlot < 1)
                startSlot = 1;
            
            if (startSlot == previousStartSlot && endSlot == previousEndSlot)
                return;

            previousStartSlot = startSlot;
            previousEndSlot = endSlot;

            for (int i = startSlot; i <= endSlot; i++)
            {
                if (!DoesEffectExistsWithSlotIndex(i))
                {
                    BackgroundEffect effect = Create();
                    effect.transform.parent = null;
                    effect.transform.position = new Vector3(i * ActiveEvery, 0f, SpawnZPosition);
                    effect.SlotIndex = i;
                }
            }

            for (int i = 0; i < activeEffects.Count; i++)
            {
                BackgroundEffect effect = activeEffects[i];
                if (effect.SlotIndex < startSlot || effect.SlotIndex > endSlot)
                {
                    Destroy(effect);
                    // Destroy removes the entry from activeEffects, shifting the next one into
                    // index i, so i steps back to check it.
                    i--;
                }
            }
        }

        #region Internal Methods

        /// <summary>
        /// Counts down only on unpaused frames, so pausing lengthens the object's life.
        /// </summary>
        private IEnumerator Waiter(BackgroundEffectsSpawner spawner, BackgroundEffect effect, float timer)
        {
            while (timer > 0.0f)
            {
                if (!spawner.game.Paused)
                    timer -= Time.deltaTime;
                yield return null;
            }
            Destroy( effect );
        }

        public void Initialize()
        {
            activeEffects = new List<BackgroundEffect>();
            pool = new List<BackgroundEffect>();
            // Destroy resolves to this class's own method, so each pre-built instance is
            // deactivated and pushed into the pool.
            for (int i = 0; i < poolSize; i++)
            {
                GameObject instance = (GameObject)GameObject.Instantiate(prefab);
                Destroy(instance.GetComponent<BackgroundEffect>());
            }
        }

        /// <summary>
        /// Reuses the last pooled object when there is one, otherwise instantiates the prefab;
        /// either way it is tracked as active and switched on.
        /// </summary>
        private BackgroundEffect Create()
        {
            BackgroundEffect effect;
            if (pool.Count == 0)
            {
                GameObject instance = (GameObject) GameObject.Instantiate(prefab);
                effect = instance.GetComponent<BackgroundEffect>();
            }
            else
            {
                effect = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }

            activeEffects.Add(effect);
            effect.gameObject.SetActive(true);

            return effect;
        }

        /// <summary>
        /// Recycles instead of destroying: the object is hidden, put back in the pool and no longer
        /// tracked.
        /// </summary>
        private void Destroy(BackgroundEffect effect)
        {
            effect.gameObject.SetActive(false);
            pool.Add(effect);
            activeEffects.Remove(effect);
        }

        /// <summary>
        /// Only objects currently out of the pool are affected.
        /// </summary>
        public void SetPause(bool pause)
        {
            for( int j = 0; j < activeEffects.Count; j++ )
            {
                activeEffects[j].SetPause( pause );
            }
        }

        #endregion
    }
}
