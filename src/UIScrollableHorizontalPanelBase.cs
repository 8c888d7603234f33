/*
 * Scrolls content on one or both axes inside a panel by moving a created ScrollRoot transform
 * whose local position is the scroll offset. OnDrag only detects when a drag starts; Update then
 * follows the pointer each frame, keeps inertia after release, and pulls the content back with a
 * rubber-band effect when it goes past an edge. Content bounds come from CalculateContentSize or
 * the SetTotalContent methods, and these must be set for the edge limits to be correct. After each
 * applied move, cells are switched on or off by whether they overlap the panel, and the appear and
 * disappear callbacks fire.
 */
using UnityEngine;

public class UIScrollableHorizontalPanelBase : UIContainer {

    public Transform ScrollRoot { get; private set; }
    public Vector2 Speed {
        get { return speed; }
        set { speed = value; }
    }

    public System.Action<UIScrollablePanelCell> OnCellAppear;
    public System.Action<UIScrollablePanelCell> OnCellDisappear;

    public Material depthMaskMaterial;

    public enum ScrollAxis
    {
        Horizontal,
        Vertical,
        Both,
    }
    public ScrollAxis scrollAxis;

    /// <summary>
    /// Container-space pointer position from the previous frame while dragging.
    /// </summary>
    Vector2 mLastPosition;
    /// <summary>
    /// Pointer position and offset saved on the last dragging frame that was inside every bound.
    /// Rubber-band motion past an edge is measured from this point.
    /// </summary>
    Vector2 mLastPositionGuarded;
    Vector2 mLastOffsetGuarded;
    Vector3 pressedTouch = Vector3.zero;
    bool dragging = false;

    /// <summary>
    /// Per-frame offset change in container units. It is added each frame after release and
    /// multiplied by damping.
    /// </summary>
    Vector2 speed = Vector2.zero;
    Vector2 totalContentSize;

    /// <summary>
    /// edgeDamping scales speed on each frame the content is past an edge, and edgeSeekSpeed sets
    /// how fast the content returns. edgeElasticity is how much pointer motion carries over past an
    /// edge, where 0.5 means half.
    /// </summary>
    public float edgeDamping = 0.5f;
    public float edgeSeekSpeed = 5.0f;
    public float damping = 0.98f;
    public float edgeElasticity = 0.5f;

    /// <summary>
    /// Optional hook that runs after the built-in motion. It may rewrite the proposed offset before
    /// it is applied.
    /// </summary>
    public delegate void CustomScrollLogicHandler(ref Vector2 scrollOffset, bool isDragging);
    public CustomScrollLogicHandler CustomScrollLogic;

    public System.Action OnUpdated;

    protected override void Awake() {
        if (!Application.isPlaying)
            return;

        ScrollRoot = new GameObject("ScrollRoot").transform;
        ScrollRoot.parent = transform;
        // Putting ScrollRoot at the panel's bottom-left corner means an offset of -size/2 shows
        // content from its left and bottom edges.
        ScrollRoot.localPosition = new Vector3(-size.x * 0.5f, -size.y * 0.5f, 0);

        var scrollRootContainer = ScrollRoot.gameObject.AddComponent<UIContainer>();
        scrollRootContainer.size = new Vector2(0, size.y);
        scrollRootContainer.VerticalAnchor = global::VerticalAnchor.TopAndBottom;
        scrollRootContainer.layoutChildren = true;
    }


    public void MoveChildrenToScrollRoot() {
        var children = new System.Collections.Generic.List<Transform>();
        // Children are collected before reparenting so the transform enumeration is not changed
        // while it is walked.
        foreach (Transform child in transform) {
            if (child == ScrollRoot)
                continue;

            children.Add(child);
        }
        foreach (Transform child in children) {
            child.parent = ScrollRoot;
            if (child.GetComponent<UIContainer>() != null) {
                // Children that have a UIContainer start inactive. The visibility pass in
                // CalculateContentSize switches on only those with UIScrollablePanelCell that
                // overlap the panel.
                child.gameObject.SetActiveRecursively(false);
            }
        }
        CalculateContentSize(false);
    }

    /// <summary>
    /// Measures the bounding box of the UIContainer children, leaving out cells marked
    /// excludeInAutoBounds. It shifts every child so the box's minimum corner sits at ScrollRoot's
    /// origin and then resets the scroll to the start.
    /// </summary>
    public void CalculateContentSize(bool fromTop = false) {
        // Starting from the ±9999 sentinels lets the first counted child set both extents.
        Vector2 minPos = 9999 * Vector2.one;
        Vector2 maxPos = -9999 * Vector2.one;
        foreach (Transform t in ScrollRoot) {
            var c = t.GetComponent<UIContainer>();
            var cell = t.GetComponent<UIScrollablePanelCell>();
            var excluded = cell != null ? cell.excludeInAutoBounds : false;
            if (c != null && !excluded) {
                minPos.x = Mathf.Min(minPos.x, c.transform.localPosition.x - (c.size.x * 0.5f));
                minPos.y = Mathf.Min(minPos.y, c.transform.localPosition.y - (c.size.y * 0.5f));

                maxPos.x = Mathf.Max(maxPos.x, c.transform.localPosition.x + (c.size.x * 0.5f));
                maxPos.y = Mathf.Max(maxPos.y, c.transform.localPosition.y + (c.size.y * 0.5f));
            }
        }

        var adjust = -minPos.x;
        var adjustY = -minPos.y;
        if (fromTop)
            adjustY += Mathf.Max((size.y - (maxPos.y - minPos.y)), 0);

        foreach (Transform t in ScrollRoot) {
            t.localPosition += new Vector3(adjust, adjustY, 0);
        }
        totalContentSize = (maxPos - minPos);

        // This is the same start offset that Awake set, with the content's min corner at the
        // panel's bottom-left.
        actualScrollOffset = -size * 0.5f;

        UpdateCellVisibility();
    }

    void OnEnable() {
        if (!Application.isPlaying)
            return;
        // All cells are switched off first so that every visible cell fires its appear callback
        // again after being re-enabled.
        DisableAllCells();
        UpdateCellVisibility();
    }

    void OnDisable() {
        if (!Application.isPlaying)
            return;
        DisableAllCells();
    }

    void OnReleaseAtPos(Vector2 pos) {
        if (!dragging) {
            var camera = UICamera.FindCameraForLayer(gameObject.layer);
            var ray = camera.camera.ScreenPointToRay(pos);
            RaycastHit hit;
            if(camera.RaycastPastObject(ray, gameObject, out hit)) {
                hit.collider.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            }
        }
        dragging = false;
    }

    void OnPress(bool pressed) {
        if (pressed) {
            // Pixel position of the press. OnDrag compares against it to tell a drag from a tap,
            // and the zeroed speed lets a touch stop the inertia.
            pressedTouch = Input.mousePosition;
            if (!dragging) {
                speed = Vector2.zero;
            }
        }
    }
    void OnDrag(Vector2 delta) {
        // The drag threshold is 4% of the screen width in pixels, which is 43.2 px on a 1080 px
        // wide screen. The delta argument is not used; Update reads the pointer itself.
        var sensitivity = 0.04f * Screen.width;
        if (!dragging) {
            var distError = (Input.mousePosition - pressedTouch).magnitude;
            if (distError > sensitivity) {
                // started dragging
                dragging = true;
                speed = Vector2.zero;
                mLastPosition = ScreenToContainerCoords(Input.mousePosition);
                mLastPositionGuarded = mLastPosition;
                mLastOffsetGuarded = actualScrollOffset;
            }
        }
    }


    void Update() {
        if (!Application.isPlaying)
            return;
        UpdateScrolling();
    }

    void UpdateScrolling() {
        var cachedScrollOffset = actualScrollOffset;

        // update position pullback
        float? yPush = null;
       // The edge checks use the offset from the previous frame, before this frame's drag movement
       // is added.
       if( scrollAxis != ScrollAxis.Horizontal ) 
        {
            float minY = -size.y * 0.5f;
            // minY is the upper bound of the offset and maxY the lower one. For example, a height
            // of 400 with content of 1000 allows offsets from -800 to -200.
            float maxY = -Mathf.Max(0, totalContentSize.y - size.y) - size.y * 0.5f;

            if (actualScrollOffset.y < maxY)
                yPush = maxY;
            else if (actualScrollOffset.y > minY)
                yPush = minY;

            if (yPush.HasValue) {
                // Moves a fixed share of the way back to the edge each frame. With edgeSeekSpeed 5
                // at 50 fps, that is 10% of the gap per frame.
                cachedScrollOffset.y += (yPush.Value - cachedScrollOffset.y) * Time.deltaTime * edgeSeekSpeed;
                speed.y = speed.y * edgeDamping;
            }
        }

        float? xPush = null;
        if( scrollAxis != ScrollAxis.Vertical ) 
        {
            float minX = -size.x * 0.5f;
            float maxX = -Mathf.Max(0, totalContentSize.x - size.x) - size.x * 0.5f;

            if (actualScrollOffset.x < maxX)
                xPush = maxX;
            else if (actualScrollOffset.x > minX)
                xPush = minX;

            if (xPush.HasValue) {
                cachedScrollOffset.x += (xPush.Value - cachedScrollOffset.x) * Time.deltaTime * edgeSeekSpeed;
                speed.x = speed.x * edgeDamping;
            }
        }


        if (dragging) {
            var newPos = ScreenToContainerCoords(Input.mousePosition);

            var movement = newPos - mLastPosition;
            mLastPosition = newPos;

            if( scrollAxis == ScrollAxis.Horizontal ) 
            {
                movement.y = 0;
            }
            if( scrollAxis == ScrollAxis.Vertical ) 
            {
                movement.x = 0;
            }

            speed = Vector2.Lerp(speed, movement, 0.5f);
            cachedScrollOffset += movement;

            if (yPush.HasValue) {
                // Past an edge, the offset follows the pointer's motion since the last in-bounds
                // frame, scaled by edgeElasticity, instead of the raw movement. This gives the
                // rubber-band feel.
                cachedScrollOffset.y = mLastOffsetGuarded.y + (newPos.y - mLastPositionGuarded.y) * edgeElasticity;
            }


            if (xPush.HasValue) {
                cachedScrollOffset.x = mLastOffsetGuarded.x + (newPos.x - mLastPositionGuarded.x) * edgeElasticity;
            }

            // The guard point only advances while the content is within both bounds, so the
            // stretch is always measured from the last in-bounds state.
            if (!yPush.HasValue && !xPush.HasValue) {
                mLastOffsetGuarded = cachedScrollOffset;
                mLastPositionGuarded = newPos;
            }
        } else {
            // Inertia after release. At 0.98 per frame, speed halves in about 34 frames.
            cachedScrollOffset += speed;
            speed *= damping;
        }

        if (CustomScrollLogic != null) {
            CustomScrollLogic(ref cachedScrollOffset, dragging);
        }

        // Offset and visibility are applied while speed is nonzero or the content is past an edge,
        // so the edge pullback still runs after a press zeroes speed.
        if (speed.sqrMagnitude > 0 || yPush.HasValue || xPush.HasValue) {
            actualScrollOffset = cachedScrollOffset;
            UpdateCellVisibility();
        
            Scrolling();
        }

        if (OnUpdated != null) {
            OnUpdated();
        }
    }

    protected virtual void Scrolling() {
        // do nothing. don't delete this, needed when we derive to do calculation checks as we scroll!
    }

    /// <summary>
    /// Shows or hides each UIScrollablePanelCell by whether its rectangle overlaps the panel
    /// rectangle centred on the panel. For example, in a 200-wide panel a 50-wide cell at x 120 has
    /// its left edge at 95 and stays on, while at x 130 its left edge is 105 and it turns off. The
    /// cell hooks run before the active state changes, and the panel callbacks run after.
    /// </summary>
    public void UpdateCellVisibility() {
        foreach (Transform t in ScrollRoot) {
            var c = t.GetComponent<UIScrollablePanelCell>();
            if (c == null)
                continue;

            var relPos = c.transform.position - transform.position;
            var left = relPos.x - (c.size.x * 0.5f);
            var right = relPos.x + (c.size.x * 0.5f);
            var top = relPos.y + (c.size.y * 0.5f);
            var bottom = relPos.y - (c.size.y * 0.5f);

            var passVisibility = left < size.x * 0.5f && right > -size.x * 0.5f && top > -size.y * 0.5f && bottom < size.y * 0.5f;
            if (!passVisibility && c.gameObject.active) {

                var panelCell = c.GetComponent<UIScrollablePanelCell>();
                if (panelCell != null) {
                    panelCell.DisappearFromPanel();
                }

                c.gameObject.active = false;
                if (OnCellDisappear != null)
                    OnCellDisappear(c);

            }
            else if (passVisibility && !c.gameObject.active) {
                var panelCell = c.GetComponent<UIScrollablePanelCell>();
                if (panelCell != null) {
                    panelCell.AppearInPanel();
                }

                c.gameObject.active = true;

                if (OnCellAppear != null)
                    OnCellAppear(c);
            }
        }
    }
    /// <summary>
    /// s is a scroll position in which 0 shows the start of the content. With a width of 200 and
    /// content of 500, s.x = -150 gives an offset of -250, and s.x = 100 is clamped to -100.
    /// </summary>
    public void SetScroll(Vector2 s) {
        speed = Vector2.zero;

        var v = s - size * 0.5f;
        var min = new Vector2(-size.x * 0.5f, -size.y * 0.5f);
        var max = new Vector2(-Mathf.Max(0, totalContentSize.x - size.x) - size.x * 0.5f, -Mathf.Max(0, totalContentSize.y - size.y) - size.y * 0.5f);

        actualScrollOffset = Vector2.Max(Vector2.Min(v, min), max);

        UpdateCellVisibility();
    }

    /// <summary>
    /// Reads ScrollRoot's local position as a Vector2 and writes it back with z set to 0. Writes
    /// are ignored before Awake has created ScrollRoot.
    /// </summary>
    protected Vector2 actualScrollOffset {
        get { return ScrollRoot.localPosition; }
        set {
            if (ScrollRoot == null)
                return;
            ScrollRoot.localPosition = value;
        }
    }

    public void SetTotalContentWidth(float width) {
        totalContentSize.x = width;
        // Setting the content height to the panel height makes both vertical bounds -size.y/2, so
        // there is no vertical scroll range.
        totalContentSize.y = size.y;

        UpdateCellVisibility();
    }

    public void SetTotalContentSize(float width, float height) {
        totalContentSize.x = width;
        totalContentSize.y = height;

        UpdateCellVisibility();
    }

    /// <summary>
    /// Only the OnCellDisappear callback runs here, not the cell's DisappearFromPanel.
    /// </summary>
    void DisableAllCells() {
        if (ScrollRoot == null)
            return;
        foreach (Transform t in ScrollRoot) {
            var c = t.GetComponent<UIScrollablePanelCell>();
            if (c == null)
                continue;
            if (c.gameObject.active) {
                c.gameObject.active = false;
                if (OnCellDisappear != null)
                    OnCellDisappear(c);
            }
        }
    }
}
