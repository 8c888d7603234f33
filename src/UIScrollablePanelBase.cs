/*
 * Scrolls content vertically by moving the y of a created ScrollRoot, following the pointer while
 * dragging, coasting afterwards, and pulling back with a rubber-band effect past either end. A
 * press that has not become a drag is forwarded to the object under the pointer: OnPress(true) on
 * press, OnClick then OnPress(false) on a tap, and OnPress(false) when a drag begins. The content
 * height must be set through SetTotalContentHeight for the lower limit to be correct. Optional
 * quads using depthMaskMaterial are placed just above and below the panel.
 */
using UnityEngine;

public class UIScrollablePanelBase : UIContainer {

    public Transform ScrollRoot { get; private set; }

    public Material depthMaskMaterial;

    /// <summary>
    /// Object that last received the forwarded OnPress(true), so it can later be sent
    /// OnPress(false).
    /// </summary>
    GameObject sentPressTo;

    Vector2 mLastPosition;
    Vector2 mLastPositionGuarded;
    float mLastOffsetGuarded;
    Vector3 pressedTouch;
    bool dragging;
    float speed;

    protected override void Awake() {
        if (!Application.isPlaying)
            return;
        ScrollRoot = new GameObject("ScrollRoot").transform;
        ScrollRoot.parent = transform;
        // ScrollRoot starts at the panel's top edge, so content laid out at negative y hangs
        // downward from the top.
        ScrollRoot.localPosition = new Vector3(0, size.y * 0.5f, 0);

        var scrollRootContainer = ScrollRoot.gameObject.AddComponent<UIContainer>();
        scrollRootContainer.size = new Vector2(size.x, 0);
        scrollRootContainer.HorizontalAnchor = global::HorizontalAnchor.LeftAndRight;
        scrollRootContainer.layoutChildren = true;

        if (depthMaskMaterial != null) {
            maskTop = new GameObject("MaskTop", new System.Type[] { typeof(TextureQuad) }).GetComponent<TextureQuad>();
            maskTop.renderer.material = depthMaskMaterial;
            maskTop.transform.parent = transform;
            maskTop.transform.localScale = new Vector3(size.x, 10, 1);
            // The quad sits just outside the top edge, 10 units tall, at z -1 in front of the
            // content, and on the panel's layer.
            maskTop.transform.localPosition = new Vector3(0, maskTop.transform.localScale.y * 0.5f + size.y * 0.5f, -1);
            maskTop.gameObject.layer = gameObject.layer;


            maskBottom = new GameObject("MaskBottom", new System.Type[] { typeof(TextureQuad) }).GetComponent<TextureQuad>();
            maskBottom.renderer.material = depthMaskMaterial;
            maskBottom.transform.parent = transform;

            maskBottom.transform.localScale = new Vector3(size.x, 10, 1);
            maskBottom.transform.localPosition = new Vector3(0, -(maskBottom.transform.localScale.y * 0.5f + size.y * 0.5f), -1);
            maskBottom.gameObject.layer = gameObject.layer;
        }
    }

    void OnReleaseAtPos(Vector2 pos) {
        if (!dragging) {
            var camera = UICamera.FindCameraForLayer(gameObject.layer);
            var ray = camera.camera.ScreenPointToRay(pos);
            RaycastHit hit;
            if(camera.RaycastPastObject(ray, gameObject, out hit)) {
                hit.collider.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                if (sentPressTo != null) {
                    sentPressTo.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        dragging = false;
    }
    void OnPressAtPos(Vector2 pos) {
        if (!dragging) {
            var camera = UICamera.FindCameraForLayer(gameObject.layer);
            var ray = camera.camera.ScreenPointToRay(pos);
            RaycastHit hit;
            if (camera.RaycastPastObject(ray, gameObject, out hit)) {
                hit.collider.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                sentPressTo = hit.collider.gameObject;
            }
        }
        dragging = false;
    }

    void OnPress(bool pressed) {
        if (pressed) {
            pressedTouch = Input.mousePosition;
            if (!dragging) {
                speed = 0;
            }
        }
    }
    void OnDrag(Vector2 delta) {
        var sensitivity = 0.04f * Screen.width;
        if (!dragging) {
            var distError = (Input.mousePosition - pressedTouch).magnitude;
            if (distError > sensitivity) {
                // started dragging
                dragging = true;
                speed = 0;
                mLastPosition = ScreenToContainerCoords(Input.mousePosition);
                mLastPositionGuarded = mLastPosition;
                // A single float offset is used here because this panel only scrolls on y.
                mLastOffsetGuarded = actualScrollOffset;

                if (sentPressTo != null) {
                    sentPressTo.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
    void Update() {
        if (!Application.isPlaying)
            return;
        UpdateScrolling();
    }

    void UpdateScrolling() {
        // maxY is the lower bound of the offset and minY the upper one. With a height of 400 and
        // content of 1000, offsets from 200 to 800 are allowed.
        float minY = Mathf.Max(totalContentHeight, size.y) - size.y * 0.5f;
        float maxY = size.y * 0.5f;

        // update position pullback

        float? push = null;
        if (actualScrollOffset < maxY)
            push = maxY;
        else if (actualScrollOffset > minY)
            push = minY;

        if (push != null) {
            actualScrollOffset += (push.Value - actualScrollOffset) * Time.deltaTime * 5;
            speed = speed * 0.75f;
        }

        if (dragging) {


            Vector2 newPos = ScreenToContainerCoords(Input.mousePosition);
            // While a touch is present, the first touch replaces the mouse position.
            if (Input.touchCount > 0)
            {
                newPos = ScreenToContainerCoords(Input.GetTouch(0).position);
            }
            
            float diff = newPos.y - mLastPosition.y;
            mLastPosition = newPos;

            speed = Mathf.Lerp(speed, diff, 0.5f);

            actualScrollOffset += diff;
            if (push != null) {
                float screenDiff = newPos.y - mLastPositionGuarded.y;
                // Past an end, the offset is the last in-bounds offset plus half the pointer
                // travel since then. This gives the rubber-band effect.
                actualScrollOffset = mLastOffsetGuarded + screenDiff * 0.5f;
            } else {
                mLastOffsetGuarded = actualScrollOffset;
                mLastPositionGuarded = newPos;
            }
        } else {
            actualScrollOffset += speed;
            speed *= 0.98f;
        }

        if (Mathf.Abs(speed) > 0) {
            Scrolling();
        }
    }

    protected virtual void Scrolling() {
        // do nothing. don't delete this, needed when we derive to do calculation checks as we scroll!
    }

    /// <summary>
    /// y = 0 shows the top of the content, and increasing y scrolls further down. Speed is cleared
    /// so no inertia carries on.
    /// </summary>
    public void SetScroll(float y) {
        speed = 0;
        actualScrollOffset = y + size.y * 0.5f;
    }

    protected float actualScrollOffset {
        get { return ScrollRoot.localPosition.y; }
        set {
            if (ScrollRoot == null)
                return;
            Vector3 v = ScrollRoot.localPosition;
            v.y = value;
            ScrollRoot.localPosition = v;
        }
    }
    float totalContentHeight;

    protected void SetTotalContentHeight(float height) {
        totalContentHeight = height;
    }
    protected void DestroyObjectsOnScrollRoot() {
        while (ScrollRoot.childCount > 0)
            Object.DestroyObject(ScrollRoot.GetChild(0).gameObject);
    }
    private TextureQuad maskTop, maskBottom;
}
