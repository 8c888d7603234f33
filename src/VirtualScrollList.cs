/*
 * Shows a long grid of items in a scroll panel while keeping live GameObjects only for the rows
 * near the viewport. Initialize hooks ScrollListUpdated into the panel's update callback and has
 * to run before SetItemsCount, which sizes the scrollable content from the row count. Each update
 * turns the viewport position into an index range, takes missing elements from a reusable pool and
 * returns elements outside that range. ElementCreated and ElementDeleted let the caller fill or
 * release an element for its index.
 */
using UnityEngine;
using System.Collections.Generic;

public class VirtualScrollList {

    private UIScrollableHorizontalPanelBase scrollPanel;
    private GameObject elementPrefab;
    private Vector2 elementSize;

    private int itemsCount;
    private int rows;
    private int Columns=3;
    private Pool elementPool;

    private Dictionary<int, GameObject> activeElements;
    private List<int> elementsToDelete;

    private int prevMinIndex;
    private int prevMaxIndex;

    private Vector2 fullSize;
    private float offsetToTop;

    public delegate void ElementInvokeHandler( GameObject element, int index);
    public ElementInvokeHandler ElementCreated;
    public ElementInvokeHandler ElementDeleted;

	public VirtualScrollList ()
	{
		
	}

    public void Initialize( UIScrollableHorizontalPanelBase scrollPanel, GameObject elementPrefab, int Columns = 3) {
        this.scrollPanel = scrollPanel;
        this.elementPrefab = elementPrefab;
        this.Columns = Columns;
        // Every cell's spacing and placement comes from the prefab's UIContainer size.
        UIContainer container = elementPrefab.GetComponent<UIContainer>();
        elementSize = container.size;
        scrollPanel.OnUpdated = ScrollListUpdated;
        activeElements = new Dictionary<int, GameObject>();
        elementsToDelete = new List<int>();
        elementPool = new Pool(this.elementPrefab);
        prevMinIndex = -1;
        prevMaxIndex = -1;
    }

	public void SetItemsCount(int itemsCount)
	{
		this.itemsCount = itemsCount;
		// Rows round up, so 10 items in 3 columns give 4 rows.
		rows = Mathf.CeilToInt((float)this.itemsCount / (float)Columns);
		fullSize  = new Vector2(scrollPanel.size.x, rows*elementSize.y);

		scrollPanel.SetTotalContentSize( fullSize.x, fullSize.y);

        // When the content is shorter than the panel, this gap is added to every element's y; it
        // is zero once the content fills the panel.
        offsetToTop = Mathf.Max(0f, scrollPanel.size.y - fullSize.y);
	}

    public void ScrollToTop() {
        // The scroll is the negated overflow height, e.g. content 1000 and panel 400 give y =
        // -600.
        scrollPanel.SetScroll(new Vector2(0f, -(fullSize.y - scrollPanel.size.y)));
    }

	public void ScrollToIndex( int index )
	{
        // No scrolling is applied when all content already fits.
        if(scrollPanel.size.y > fullSize.y) {
            return;
        }

		// Index 7 with 3 columns is row 2 by integer division; with 100-high cells and a 400-high
		// panel this gives -(200 - 400) - 200 = 0.
		scrollPanel.SetScroll(new Vector2(0f, -((index/Columns)*elementSize.y-scrollPanel.size.y) - scrollPanel.size.y*0.5f));
	}

    public void Clear() {
        foreach( KeyValuePair<int, GameObject> pair in activeElements ) {
            GameObject element = pair.Value;
            // Elements are detached before going back to the pool.
            element.transform.parent = null;
            elementPool.Delete(element);

            if( ElementDeleted != null ) {
                ElementDeleted(element, pair.Key);
            }
        }

        activeElements.Clear();

        prevMinIndex = -1;
        prevMaxIndex = -1;
    }

	private Vector3 IndexToPosition( int index )
	{
		// Index 7, 3 columns and 100x50 cells give column 1 and row 2, so (100, 100 +
		// offsetToTop).
		return new Vector3(index % Columns*elementSize.x, Mathf.FloorToInt(index/Columns)*elementSize.y + offsetToTop);
	}

    private void ScrollListUpdated() {
        if(activeElements == null) {
            return;
        }
        if(itemsCount <= 0 ) {
            return;
        }
        // Maps the panel's lower-left corner, pushed down by one element height, into ScrollRoot
        // space to find the current scroll offset.
        Vector3 scrollPos = scrollPanel.ScrollRoot.transform.InverseTransformPoint(scrollPanel.transform.TransformPoint(new Vector3(-scrollPanel.size.x * 0.5f, -scrollPanel.size.y * 0.5f - elementSize.y)));
        // Two extra rows on each side let elements exist before they scroll into view.
        int minVisibleRow = Mathf.FloorToInt(scrollPos.y / elementSize.y) - 2;
        int maxVisibleRow = Mathf.FloorToInt((scrollPos.y + scrollPanel.size.y + elementSize.y * 2) / elementSize.y) + 2;


        int minIndex = minVisibleRow * Columns;
        // Extends the range to the last column of the bottom row.
        int maxIndex = maxVisibleRow * Columns + Columns-1;

        minIndex = Mathf.Clamp(minIndex, 0, itemsCount-1);
        maxIndex = Mathf.Clamp(maxIndex, 0, itemsCount-1);

        // An unchanged range means no elements need to be created or returned.
        if( minIndex == prevMinIndex && maxIndex == prevMaxIndex ) {
            return;
        }

        prevMinIndex = minIndex;
        prevMaxIndex = maxIndex;

        for(int i=minIndex; i<=maxIndex; ++i) {
            if(!activeElements.ContainsKey(i)) {
                GameObject element = elementPool.Get();
                element.transform.parent = scrollPanel.ScrollRoot;
                element.transform.localScale = Vector3.one;
                // Half a cell is added so the element's centre sits in its cell.
                element.transform.localPosition = IndexToPosition(i) + new Vector3( elementSize.x*0.5f, elementSize.y*0.5f, 0f);

                if( ElementCreated != null ) {
                    ElementCreated(element,i);
                }

                activeElements.Add(i, element);
            }
        }

        // Keys are gathered first because the dictionary cannot be changed while it is enumerated.
        foreach( KeyValuePair<int, GameObject> pair in activeElements ) {
            bool isVisibleNow = pair.Key >= minIndex && pair.Key <= maxIndex;
            if(!isVisibleNow) {
                if( ElementDeleted != null ) {
                    ElementDeleted(pair.Value, pair.Key);
                }

                elementsToDelete.Add(pair.Key);
            }
        }

        for(int i=0; i<elementsToDelete.Count; ++i) {
            int key = elementsToDelete[i];
            GameObject element = activeElements[key];
            // Returned elements stay under the panel's transform, whereas Clear detaches them.
            element.transform.parent = scrollPanel.transform;
            elementPool.Delete(element);
            activeElements.Remove(key);
        }

        elementsToDelete.Clear();
    }

	public void RefreshItems()
	{
		foreach(KeyValuePair<int, GameObject> pair in activeElements)
		{
			if( ElementCreated != null ) {
				ElementCreated(pair.Value,pair.Key);
			}
		}
	}
	
    /// <summary>
    /// Keeps inactive instances in a FIFO queue; Get creates a new copy of source only when the
    /// queue is empty.
    /// </summary>
    public class Pool {
        public GameObject source;
        private Queue<GameObject> items;

        public Pool(GameObject source) {
            this.source = source;
            items = new Queue<GameObject>();

        }

        public GameObject Get() {
            GameObject instance;
            if(items.Count == 0) {
                instance = (GameObject)GameObject.Instantiate(source);
            }
            else {
                instance = items.Dequeue();
            }

            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Delete(GameObject item) {
            item.SetActive(false);
            items.Enqueue(item);
        }

        /// <summary>
        /// Only queued instances are destroyed, and elements currently handed out are left alone.
        /// </summary>
        public void Destroy() {

            foreach( GameObject item in items ) {
                GameObject.Destroy(item);
            }
        }
    }
}
