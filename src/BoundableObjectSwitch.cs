/*
 * Shows one group of alternative objects and, inside that group, enables only the objects whose
 * width range contains the x size of the attached Boundable's bounds. The group is chosen by the
 * stored index, or at random when that index is negative. Setting SelectedSwitch runs Refresh
 * again, but Load only stores the index, so Refresh must be called afterwards for a loaded value
 * to show. Awake takes the Boundable from the same GameObject when none is assigned, then sets its
 * MovePivot flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BoundableObjectSwitch : MonoBehaviour,  IGameElementHelper
{
    [System.Serializable]
    public class Switch
    {
        public float minWidth;
        public float maxWidth;
        public GameObject gameObject;
    }

    [System.Serializable]
    public class PivotSwitch
    {
        public string name;
        public Switch[] switches;

        public void SetActive(bool active, float width)
        {
            if (!active)
            {
                for (int i = 0; i < switches.Length; ++i)
                {
                    switches[i].gameObject.SetActive(false);
                }
            }
            else
            {
                for (int i = 0; i < switches.Length; ++i)
                {
                    // The range is half-open. With minWidth 2 and maxWidth 4, a width of 2 enables
                    // the object and a width of 4 does not, so ranges that share an endpoint never
                    // both match.
                    switches[i].gameObject.SetActive(width >= switches[i].minWidth && width < switches[i].maxWidth);
                }
            }
        }
    }

    public PivotSwitch[] pivots;

    /// <summary>
    /// A negative value picks a random group on every Refresh, and a value past the end is clamped
    /// to the last group.
    /// </summary>
    private int selectedSwitch;
    public Boundable boundable;

    //
    // Exposed properties
    //
    [ShowInPrefab(false)]
    public int SelectedSwitch
    {
        get { return selectedSwitch; }
        set
        {
            if (value != selectedSwitch)
            {
                selectedSwitch = value;
                Refresh();
            }
        }
    }

    public void Save(SerializerHelper serializer)
    {
        serializer.Save(selectedSwitch);
    }

    public void Load(SerializerHelper serializer)
    {
        selectedSwitch = serializer.LoadInt();
    }

    //-------------------------------------------
    // Set active
    //-------------------------------------------
    public void Refresh()
    {
        if (pivots == null)
        {
            return;
        }

        float width = boundable.Bounds.size.x;

        // Random.Range with int arguments excludes the upper bound, so with 3 pivots this returns
        // 0, 1 or 2.
        int showSwitch = selectedSwitch < 0 ? Random.Range(0, pivots.Length) : selectedSwitch;
        if (showSwitch >= pivots.Length)
        {
            showSwitch = pivots.Length - 1;
        }

        for (int i = 0; i < pivots.Length; ++i)
        {
            pivots[i].SetActive(i == showSwitch, width);
        }
    }

    void Awake()
    {
        if (boundable == null)
        {
            boundable = GetComponent<Boundable>();
        }

        if (boundable != null)
        {
            boundable.MovePivot = true;
        }
    }
}
