/*
 * Lays out a row of slot objects cloned from a prefab under this transform and shows an integer
 * progress value by switching each slot's On or Off child. Update polls SlotCount and Progress
 * every frame, in edit mode too, and compares them with cached copies. A count change rebuilds the
 * slots through Initialize, which recycles existing children through the nested Pool, then
 * positions them and applies progress. A progress change alone only re-toggles the existing slots,
 * calling the optional SlotBehaviour for each one.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class SlotProgressBar : MonoBehaviour
{
    /// <summary>
    /// Called once per slot on each progress pass with the slot, whether it is lit and its
    /// zero-based index.
    /// </summary>
    public delegate void SlotBehaviourHandler(SlotProgressBarSlot slot, bool active, int index);


    public UIContainer Size;
    public GameObject SlotPrefab;
    public int Progress;
    public int SlotsAcross;

    public bool ScaleSlots;

    public SlotBehaviourHandler SlotBehaviour;

    public int SlotCount = 4;

    /// <summary>
    /// Values from the last check; Update compares against them so rebuilding and re-toggling run
    /// only on change.
    /// </summary>
    int oldSlotCount;
    int oldProgress;

    List<SlotProgressBarSlot> slots;
    Pool pool;

    public List<SlotProgressBarSlot> Slots
    {
        get { return slots; }
    }

    private void Awake()
    {
        pool = new Pool(SlotPrefab);
    }

    private void OnDestroy()
    {
        if (pool != null) pool.Destroy();
    }

    private void Update()
    {
        // No prefab, return out.
        if (SlotPrefab == null) return;
        if (Size == null) return;

        if (pool == null) pool = new Pool(SlotPrefab);
        // Keeps the pool cloning the current prefab if it is swapped; objects already queued stay
        // copies of the old one.
        if (pool.source != SlotPrefab) pool.source = SlotPrefab;

        if (SlotCount != oldSlotCount || slots == null)
        {
            oldSlotCount = SlotCount;
            Initialize();
        }

        if (Progress != oldProgress)
        {
            oldProgress = Progress;
            UpdateProgress();
        }
    }

    public void Initialize()
    {
        // Hides the template itself; Pool.Get activates each clone.
        SlotPrefab.gameObject.SetActive(false);

        List<Transform> children = new List<Transform>();

        for (int i = 0; i < transform.childCount; ++i)
        {
            children.Add(transform.GetChild(i));
        }

        // Children are gathered first because unparenting while indexing would shift childCount.
        // Each is parked in the pool, so it may come back below as a slot.
        for (int i = 0; i < children.Count; ++i)
        {
            pool.Delete(children[i].gameObject);
            children[i].parent = null;
        }

        slots = new List<SlotProgressBarSlot>();

        for (int i = 0; i < SlotCount; ++i)
        {
            GameObject duplicate = pool.Get();
            NGUITools.SetLayer(duplicate, gameObject.layer);
            duplicate.transform.parent = transform;
            duplicate.transform.localScale = pool.source.transform.localScale;
            slots.Add(duplicate.GetComponent<SlotProgressBarSlot>());
        }

        ArrangeSlots();
        UpdateProgress();
    }

    void ArrangeSlots()
    {
        // If too few
        int ca = Mathf.Max(SlotsAcross, slots.Count);

        if (ScaleSlots)
        {
            // Example: width 100 and ca 4 give slotWidth 25, and slot 0 is centered at -50 + 0 +
            // 12.5 = -37.5.
            float slotWidth = Size.size.x / ca;

            for (int i = 0; i < slots.Count; ++i)
            {
                UIContainer container = slots[i].GetComponent<UIContainer>();

                if (container != null)
                {
                    container.size = new Vector2(slotWidth, container.size.y);
                }

                slots[i].transform.localPosition = new Vector3((-Size.size.x*0.5f) + (i*slotWidth) + (slotWidth*0.5f), 0, 0);
            }
        }
        else
        {
            for (int i = 0; i < slots.Count; ++i)
            {
                if (slots[i] == null) continue;

                // Without scaling, ca + 1 equal gaps are used: width 100 and ca 4 put slot 0 at 20
                // - 50 = -30 and slot 3 at 30.
                slots[i].transform.localPosition = new Vector3((Size.size.x/(ca + 1))*(i + 1) - Size.size.x*0.5f, 0, 0);
            }
        }
    }

    void UpdateProgress()
    {
        if (slots == null) Initialize();

        for (int i = 0; i < slots.Count; ++i)
        {
            SlotProgressBarSlot slot = slots[i];
            if (slot == null) continue;

            // Progress counts lit slots from index 0: Progress 2 lights slots 0 and 1, zero or
            // negative lights none, and values above the count light all.
            bool isOn = Progress > i;

            slot.On.SetActive(isOn);
            slot.Off.SetActive(!isOn);

            if (SlotBehaviour != null)
            {
                SlotBehaviour(slot, isOn, i);
            }
        }
    }

    /// <summary>
    /// Returns null for any index outside the current slot list.
    /// </summary>
    public SlotProgressBarSlot GetSlot(int index)
    {
        if (index < 0) return null;
        if (index >= slots.Count) return null;

        return slots[index];
    }

    public class Pool
    {
        public GameObject source;

        Queue<GameObject> items;

        public Pool(GameObject source)
        {
            this.source = source;
            items = new Queue<GameObject>();
        }

        public GameObject Get()
        {
            GameObject go;

            if (items.Count == 0)
            {
                go = (GameObject) GameObject.Instantiate(source);
            }
            else
            {
                go = items.Dequeue();
            }

            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Pooled objects are only hidden, not destroyed, until Destroy runs.
        /// </summary>
        public void Delete(GameObject item)
        {
            item.SetActive(false);
            items.Enqueue(item);
        }

        /// <summary>
        /// Only objects still in the queue are destroyed; clones handed out by Get stay in the
        /// scene.
        /// </summary>
        public void Destroy()
        {
            foreach (GameObject go in items)
            {
                GameObject.Destroy(go);
            }
        }
    }

}
