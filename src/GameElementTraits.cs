/*
 * Base component for spawnable game elements, offering overridable hooks for creation, spawn,
 * despawn, game entry and updates. It caches every IGameElementHelper found on its object and on
 * all descendants. It rebuilds itself from a SerializedGameElement by loading its own data, then
 * each helper's data, and then rerunning PrefabCreated and the helper refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameElementTraits : MonoBehaviour
{
    public delegate void EventHandler(GameElementTraits trait, Game game);

    public event EventHandler OnEnterGame;

    [NonSerialized]
    public GameElementPool Pool;

    [NonSerialized]
    public float bottom = 0;
    [NonSerialized]
    public float offsetToBoundsCenter = 0;

    List<IGameElementHelper> helpers;

    [NonSerialized]
    public Transform _transform; // its faster to use a field than a property

    public void FindHelpers()
    {
        // Helpers are collected once per instance; later calls reuse the list, so helpers added
        // afterwards are not seen.
        if (helpers != null)
        {
            return;
        }
        helpers = new List<IGameElementHelper>();
        GetComponentsRecursively(transform);
        _transform = transform;
    }

    void GetComponentsRecursively(Transform t)
    {
        // Walks depth first over the whole hierarchy; GetChild includes inactive children.
        MonoBehaviour[] scripts = t.gameObject.GetComponents<MonoBehaviour>();
        for (int i = 0; i < scripts.Length; i++)
        {
            IGameElementHelper helper = scripts[i] as IGameElementHelper;
            if (helper != null)
            {
                helpers.Add(helper);
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            GetComponentsRecursively(t.GetChild(i));
        }
    }

    public virtual void HandleDrawGizmo()
    {
    }

    public virtual void HandleDrawGizmoSelected()
    {
    }

    public virtual void PrefabCreated()
    {

    }

    public virtual void Spawned()
    {

    }

    public virtual void Despawned()
    {

    }

    public void EnterGame(Game game, int moduleIndex)
    {
        // Subscribers are told first, and then the subclass's GameEntered runs.
        if (OnEnterGame != null)
        {
            OnEnterGame(this, game);
        }
        GameEntered(game, moduleIndex);

    }
    protected virtual void GameEntered(Game game, int moduleIndex)
    {

    }

    public virtual void GameExited(Game game)
    {
    }

    public virtual void GameUpdated()
    {
    }

    /// <summary>
    /// minMax.x is the despawn edge and minMax.y the spawn edge: with (10, 50), position 40 spawns
    /// and position 5 despawns.
    /// </summary>
    public virtual bool ShouldSpawn(ref Vector2 minMax, float position)
    {
        return position < minMax.y;
    }

    public virtual bool ShouldDespawn(ref Vector2 minMax, float position)
    {
        return position < minMax.x;
    }

    public int SpawnFrameID
    {
        get;
        set;
    }

    public bool WantsToBeDespawned
    {
        get;
        set;
    }

    public virtual void Load(SerializerHelper serializer)
    {
    }

    public void RefreshHelpers()
    {
        FindHelpers();
        for (int i = 0; i < helpers.Count; i++)
        {
            helpers[i].Refresh();
        }
    }

    public void UpdatePositionAndRotation(SerializedGameElement serializedGameElement, ref Vector3 offset)
    {
        // Relies on _transform, which FindHelpers sets; the serialized rotation is treated as
        // Euler angles in degrees.
        _transform.position = serializedGameElement.position + offset;
        _transform.rotation = Quaternion.Euler(serializedGameElement.rotation);
        _transform.localScale = serializedGameElement.scale;
    }

    public void UpdateFromSerializedGameElement(SerializedGameElement serializedGameElement, SerializerHelper serializer)
    {
        // The element's own Load runs before each helper's Load, all on the same serializer after
        // BeginLoad. PrefabCreated and RefreshHelpers then rebuild from the loaded values.
        serializer.SetLists(serializedGameElement.floats);
        serializer.BeginLoad();

        this.Load(serializer);

        FindHelpers();
        for (int i = 0; i < helpers.Count; i++)
        {
            helpers[i].Load(serializer);
        }

        this.PrefabCreated();
        RefreshHelpers();
    }
}
