/*
 * Pages content horizontally inside a panel. Awake moves the existing children under a new inner
 * container, and only that container moves. Drags shift it sideways and keep a smoothed speed. On
 * release, a fast enough swipe changes the page, and a press that never became a drag is sent on
 * as a click. Update eases the container toward the current page's position and keeps the optional
 * page-dot display in step with the page count and active page.
 */
using UnityEngine;

public class UIPagedPanel : UIContainer {

    private float pageWidth	{
        get{ return size.x; }
    }
    public int numPages;
    public Material depthMaskMaterial;
    public Instantiator PanelDots;

    /// <summary>
    /// Sum of the container-space drag deltas since the last press. It only decides when a drag
    /// begins.
    /// </summary>
    private Vector2 totalDelta = Vector2.zero;
    private PanelDots pageDots;
    private bool dragging;
    /// <summary>
    /// Running average of horizontal drag deltas in container units. Each new delta halves the old
    /// value: from 0, two deltas of -30 give -15, then -22.5.
    /// </summary>
    private float speed;
    private int currentPage = 0;

    private UIContainer innerPanel;

    private float SNAP_SPEED = 10;
    private float SWIPE_THRESHOLD = 10;
    private float TAP_THRESHOLD = 20;

    protected override void Awake() {
        base.Awake();

        if(!Application.isPlaying)
            return;

        // Children are copied to a list first, because reparenting them while enumerating the
        // transform would change the collection being walked.
        System.Collections.Generic.List<Transform> children = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in transform) {
            children.Add(child);
        }

        if(!Application.isPlaying)
            return;
        innerPanel = new GameObject("innerPanel", new System.Type[] { typeof(UIContainer) }).GetComponent<UIContainer>();
        innerPanel.transform.parent = transform;
        innerPanel.transform.localPosition = Vector3.zero;

        foreach (Transform child in children) {
            child.parent = innerPanel.transform;
        }

        // The world-space size of one screen pixel turns the pixel thresholds into container
        // units. For example, if a pixel spans 0.01 units, SWIPE_THRESHOLD becomes 0.1.
        Vector2 screenScaler = ScreenToContainerDelta(Vector2.one);
        SWIPE_THRESHOLD *= screenScaler.x;
        TAP_THRESHOLD *= screenScaler.x;
    }
    /// <summary>
    /// Converts a screen-space delta to world units by projecting it and the screen origin through
    /// the top camera and subtracting the two points.
    /// </summary>
    Vector2 ScreenToContainerDelta(Vector2 screenDelta) {
        var cam = Director.ViewManager.TopCamera;
        var worldOrigin = cam.ScreenToWorldPoint(Vector2.zero);
        var worldPoint = cam.ScreenToWorldPoint(screenDelta);
        return worldPoint - worldOrigin;
    }

    public int Page
    {
        get
        {
            return currentPage;
        }
        set
        {
            if (currentPage != value)
            {
                // The value is clamped into 0..numPages-1, so callers such as OnReleaseAtPos may
                // step past either end.
                currentPage = Mathf.Clamp(value, 0, numPages - 1);

                if (pageDots != null)
                    pageDots.ActivePage = currentPage;
            }
        }
    }

    /// <summary>
    /// Puts the content at page currentPage straight away, skipping the easing that Update does.
    /// </summary>
    public void SnapPageScroll() {
        Vector3 tmpLocalPos = innerPanel.transform.localPosition;
        tmpLocalPos.x = currentPage * -pageWidth;
        innerPanel.transform.localPosition = tmpLocalPos;
    }

    void OnPress(bool pressed) {
        if (pressed) {
            totalDelta = Vector2.zero;
        }
    }

    void OnDrag(Vector2 delta) {
        delta = ScreenToContainerDelta(delta);
        totalDelta += delta;

        if (!dragging) {
            // The frame that crosses the 0.1 threshold only starts the drag and does not move the
            // content.
            if (totalDelta.magnitude > 0.1f) {
                dragging = true;
            }
        } else {
            innerPanel.transform.localPosition += new Vector3(delta.x, 0, 0);
            speed = (speed + delta.x) * 0.5f;
        }
    }

    void OnReleaseAtPos(Vector2 pos) {
        var oldPage = currentPage;

        // A negative speed means a leftward swipe. The nearest page is taken, and if that is still
        // the old page the panel steps forward one page so a short swipe still turns it.
        if (speed < -SWIPE_THRESHOLD) {
            Page = SnapToPage(innerPanel.transform.localPosition.x);
            if (oldPage == Page) ++Page;
        }
        else if (speed > SWIPE_THRESHOLD) {
            Page = SnapToPage(innerPanel.transform.localPosition.x);
            if (oldPage == Page) --Page;
        }
        else if (!dragging) {
            var camera = UICamera.FindCameraForLayer(gameObject.layer);
            var ray = camera.camera.ScreenPointToRay(pos);
            RaycastHit hit;
            if (camera.RaycastPastObject(ray, gameObject, out hit)) {
                hit.collider.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            }
        }
        dragging = false;
    }

    float Snap(float x) {
        var width = pageWidth;
        var t = Mathf.RoundToInt(x / width);
        t = Mathf.Clamp(t, numPages, 0);
        return width * t;
    }
    /// <summary>
    /// Page index nearest to an inner-panel x. With pageWidth 100 and x -130, round(1.3) gives page
    /// 1.
    /// </summary>
    int SnapToPage(float x) {
        var t = Mathf.RoundToInt(x / -pageWidth);
        return Mathf.Clamp(t, 0, numPages);
    }

    void Update() {
        if(!Application.isPlaying)
            return;

        // lazy loads the dots!
        if(PanelDots != null) {
            if(pageDots == null && PanelDots != null && PanelDots.GetInstance() != null) {
                pageDots = PanelDots.GetInstance().GetComponent<PanelDots>();
            }
        }

        if (pageDots != null) {
            if (pageDots.NumberOfPages != numPages)
                pageDots.NumberOfPages = numPages;
            if (pageDots.ActivePage != currentPage)
                pageDots.ActivePage = currentPage;
        }

        if (!dragging) {
            Vector3 tmpLocalPos = innerPanel.transform.localPosition;
            float desiredPos = currentPage * -pageWidth;
            // Closes a fixed fraction of the remaining gap each frame. At 60 fps, 10 * 0.0167
            // moves about 17% of the distance.
            tmpLocalPos.x += (desiredPos - tmpLocalPos.x) * Time.deltaTime * SNAP_SPEED;
            innerPanel.transform.localPosition = tmpLocalPos;
        }

        // Speed is only cleared outside a drag, so it still holds the last drag speed when
        // OnReleaseAtPos reads it.
        if (!dragging) {
            speed = 0;
        }
    }
    public void AddChild(GameObject obj) {
        obj.transform.parent = innerPanel.transform;
    }
}
