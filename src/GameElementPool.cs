/*
 * Recycles instances of one element prefab. The constructor preloads inactive instances.
 * CreateElement pops a pooled instance, or instantiates a new one when the pool is empty, and
 * stamps it as spawned; DestroyElement deactivates an instance and pushes it back. counter tracks
 * live elements, maxObjectsCreated keeps its highest value, and Log writes that value out.
 */
using UnityEngine;

public class GameElementPool
{
    public int maxObjectsCreated;
    public int counter;

    BetterList<GameElementTraits> objects;
    GameObject elementPrefab;
    int initialCount;
    Transform parentObject;
    GameElementTraits trait;

    public GameElementTraits Trait
    {
        get
        {
            return trait;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public bool isCameraLocation;

    public GameElementPool(GameObject elementPrefab, int initialCount, Transform parentObject)
    {
        this.elementPrefab = elementPrefab;
        this.parentObject = parentObject;

        // With no prefab, or a prefab lacking GameElementTraits, the pool keeps no list and no
        // name.
        if (elementPrefab == null)
        {
            return;
        }
        trait = elementPrefab.GetComponent<GameElementTraits>();

		if (trait == null)
        {
			return;
		}

        objects = new BetterList<GameElementTraits>();
        this.Preload(initialCount);

        _name = elementPrefab==null?"(null)":elementPrefab.name;
        isCameraLocation = trait is CameraLocation;
    }

    GameElementTraits Create(bool disable)
    {
        GameElementTraits trait = null;
        GameObject instance = (GameObject)(GameObject.Instantiate(elementPrefab));
        trait = instance.GetComponent<GameElementTraits>();
        if (disable)
        {
            instance.SetActive(false);
        }

        // Awake is called by hand on every UIWidget, inactive ones included, and helpers are
        // gathered before the instance is handed out.
        UIWidget[] widgets = instance.GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].Awake();
        }
        trait.FindHelpers();

        return trait;
    }

    public void Preload(int count)
    {
        for (int i = 0; i < count; i++)
        {
            objects.Push(this.Create(true));
        }
    }

    public GameElementTraits CreateElement()
    {
        GameElementTraits trait=null;

        if (objects.size == 0)
        {
            trait =Create(false);
        }
        else
        {
            trait =objects.Pop();
        }

        // Resets state left over from a previous use and records the spawn frame before the
        // Spawned hook runs.
        trait.WantsToBeDespawned = false;
        trait.SpawnFrameID = Time.frameCount;
        trait.Spawned();

        counter++;
        // High-water mark: spawning 3, returning 1 and then spawning 2 more gives a counter of 4
        // and a maximum of 4.
        if (counter>maxObjectsCreated)
        {
            maxObjectsCreated = counter;
        }
        return trait;
    }

    public void DestroyElement(GameElementTraits gameElement)
    {
        this.objects.Push(gameElement);

        gameElement.gameObject.SetActive(false);
        gameElement.Despawned();

        gameElement.SpawnFrameID = 0;
        counter--;
    }

    /// <summary>
    /// Destroys only the instances currently in the pool; live ones handed out by CreateElement are
    /// left untouched.
    /// </summary>
    public void Destroy()
    {
        foreach (GameElementTraits trait in objects)
        {
            if (trait != null)
            {
                if (trait.gameObject != null)
                {
                    GameObject.Destroy(trait.gameObject);
                }
            }
        }
        objects.Clear();
    }

    public void Log(ref string logText)
    {
        // Appends one line of C# per pool: a name check that returns the high-water mark.
        logText += string.Format("if (name == \"{0}\") return {1};", elementPrefab.name, maxObjectsCreated);
        logText += "\n";
    }

    string _name;

    public void SetActiveAll(bool active)
    {
        for (int i = 0; i < this.objects.size; i++)
        {
            // Each pooled instance is moved to the fixed disabledPosition before its active state
            // changes.
            this.objects[i].transform.position = disabledPosition;
            this.objects[i].gameObject.SetActive(active);
        }
    }

    private static Vector3 disabledPosition = new Vector3(0, 0, 30);
}
