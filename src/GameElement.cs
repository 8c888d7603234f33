/*
 * Editor placeholder that resolves its stored type id to a prefab through the element database and
 * wires the traits of the created instance. GetPrefab returns null for an empty or unknown id.
 * PrefabInstanceCreated caches the instance's GameElementTraits and runs PrefabCreated and then
 * RefreshHelpers. The gizmo callbacks forward to that cached component.
 */
using UnityEngine;

public class GameElement : Instantiator2
{
    [SerializeField, HideInInspector]
    protected string typeId;

    private GameElementTraits gameElementTraits;

    protected override GameObject GetPrefab()
    {
        if (string.IsNullOrEmpty(typeId))
        {
            return null;
        }
        GameElementDatabase.GameElementType type = GameElementDatabase.GetDatabase().GetElementType(typeId);
        if (type == null)
        {
            return null;
        }
        // Stores the database's own ID and renames this object after the prefab, so both the id
        // and the name follow the resolved type.
        typeId = type.ID;
        if (this.gameObject != null)
        {
            this.gameObject.name = type.Prefab.name;
        }
        return type.Prefab;
    }

    protected override void PrefabInstanceCreated(GameObject instance)
    {
        gameElementTraits = instance.GetComponent<GameElementTraits>();
        if (gameElementTraits != null)
        {
            gameElementTraits.PrefabCreated();
            gameElementTraits.RefreshHelpers();
        }
    }

    void OnDrawGizmos()
    {
        if (gameElementTraits != null)
        {
            gameElementTraits.HandleDrawGizmo();
        }
    }

    void OnDrawGizmosSelected()
    {
        if (gameElementTraits != null)
        {
            gameElementTraits.HandleDrawGizmoSelected();
        }
    }

    public string TypeId
    {
        get
        {
            return typeId;
        }
        set
        {
            typeId = value;
        }
    }

    public GameElementTraits GameElementTraits
    {
        get
        {
            return gameElementTraits;
        }
    }

    public GameObject Instance
    {
        get
        {
            return GetInstance();
        }
    }
}
