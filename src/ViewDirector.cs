/*
 * Manages a stack of views drawn by its own orthographic camera on its own layer. Initialize
 * builds a child camera that sees only a layer taken from a static counter, adds an NGUI UICamera
 * for input, and fits its viewport to the container's screen area. PushView, PopView, ShowView and
 * ClearViews change the stack and go through the ActiveView setter, which ends and begins modal
 * state, starts the fade animation and notifies listeners. Update realigns the viewport when the
 * container resizes, steps the fade fiber and pops the top view once its IGameView reports
 * Finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

[RequireComponent(typeof (UIContainer))]
public class ViewDirector : MonoBehaviour {
    public event Action<ViewDirector> ActiveViewChanged;

    public GameMenu gameMenu;

    /// <summary>
    /// Static, so each director initialized takes the next layer: the first gets 20 and the second
    /// 21.
    /// </summary>
    static int nextLayerIndex = 20;

    GameObject cameraObject;
    Camera camera;
    UICamera uiCamera;
    UIContainer container;
    Vector2 lastContainerSize;
    Fibers.Fiber fiber;
    int guiClippingLayer;

    Stack<View> viewStack;
    View activeView;
    IGameView activeGameView;
    View currentFadeInView;
    View currentFadeOutView;

    public void SetSize (Vector2 size, float orthographicSize) {
        container.size = size;
        camera.orthographicSize = orthographicSize;
    }

    public UICamera UICamera {
        get {
            return uiCamera;
        }
    }

    public Camera MainCamera {
        get {
            return camera;
        }
    }

    public int LayerIndex {
        get;
        set;
    }

    public void Initialize (bool interactWithGUIClipping) {
        container = GetComponent<UIContainer>();
        // Setup the camera
        cameraObject = new GameObject("Camera " + nextLayerIndex);
        cameraObject.transform.parent = transform;
        camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.nearClipPlane = 1f;
        camera.farClipPlane = 100f;
        camera.transform.localPosition = new Vector3(0, 0, -50);
        camera.clearFlags = CameraClearFlags.Depth;
        camera.orthographicSize = 1f;
        LayerIndex = nextLayerIndex;
        nextLayerIndex++;
        // Depth is set after the increment, so the director on layer 20 gets depth 21 and each
        // later director draws above the earlier ones.
        camera.depth = nextLayerIndex;
        // The camera renders only this director's layer, so layer 20 gives a mask of 1<<20.
        camera.cullingMask = 1 << LayerIndex;

 
        // Add UI camera support
        uiCamera = cameraObject.AddComponent<UICamera>();
        uiCamera.useKeyboard = false;
        uiCamera.useController = false;
        if (interactWithGUIClipping) {
            // When requested, input events also reach objects on the GUIClipping layer as well as
            // this director's layer.
            uiCamera.eventReceiverMask = camera.cullingMask | 1 << LayerMask.NameToLayer("GUIClipping");
        }

        lastContainerSize = container.size;
        AlignCamera();

        fiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);

        viewStack = new Stack<View>();

        // The camera stays off until AnimateViews switches it on for a fade.
        camera.enabled = false;
        guiClippingLayer = LayerMask.NameToLayer("GUIClipping");
    }

    void Update () {
        if (fiber == null) {
            return;
        }
                
        // Realigns only when the container size differs from the last frame.
        if (container != null && lastContainerSize != container.size) {
            lastContainerSize = container.size;
            AlignCamera();
        }
        
        fiber.Step();

        // An active view that implements IGameView is popped automatically once Finished turns
        // true.
        if (activeGameView != null && activeGameView.Finished) {
            PopView();
        }
    }
        
    /// <summary>
    /// Maps the container's corners through the menu camera into viewport space and uses them as
    /// this camera's rect. Corners at (0.25,0.25) and (0.75,0.75) give a rect at 0.25,0.25 with
    /// size 0.5 by 0.5.
    /// </summary>
    void AlignCamera () {
        Vector3 halfSize = new Vector3(container.size.x * 0.5f, container.size.y * 0.5f, 0);
        Vector3 topLeftWorldPos = transform.TransformPoint(-halfSize);
        Vector3 bottomRightWorldPos = transform.TransformPoint(halfSize);
        Vector2 currentViewportPoint = gameMenu.menuCamera.WorldToViewportPoint(topLeftWorldPos);
        Vector2 viewportEnd = gameMenu.menuCamera.WorldToViewportPoint(bottomRightWorldPos);

        Vector2 size = viewportEnd - currentViewportPoint;
        camera.rect = new Rect(currentViewportPoint.x, currentViewportPoint.y, size.x, size.y);
    }
    public T PushView <T>() where T : View {
        View v = gameMenu.FindAvailableView<T>();
        // The view takes the container's size and this director's layer, and sits 50 units in
        // front of the camera, inside its 1 to 100 clip range.
        v.size = container.size;
        SetLayer(v.gameObject, LayerIndex);
        v.transform.position = camera.transform.position + new Vector3(0,0,50);
        
        viewStack.Push(v);
        ActiveView = viewStack.Peek();
        return (T) activeView;
    }

    public void PopView () {
        // Popping an empty stack does nothing.
        if (NoViewShown) {
            return;
        }

        viewStack.Pop();
        ActiveView = NoViewShown ? null : viewStack.Peek();
    }

    public bool NoViewShown {
        get {
            return viewStack.Count == 0;
        }
    }

    public void ClearViews () {
        viewStack.Clear();
        ActiveView = null;
    }

    public T ShowView <T>() where T : View {
        // The whole stack is dropped before the push, so only the new view remains. The old active
        // view still fades out through the ActiveView setter.
        viewStack.Clear();
        return PushView<T>();
    }

    public View ActiveView {
        get {
            return activeView;
        }
        private set {
            // Setting the same view again is ignored, so no fade or event runs.
            if (activeView == value) {
                return;
            }

            View previousView = activeView;

            if (activeView != null) {
                activeView.EndModal();
            }

            activeView = value;

            if (activeView != null) {
                activeView.BeginModal();
            }

            this.activeGameView = activeView as IGameView;

            // The previous view is passed along so it fades out while the new one fades in.
            fiber.Start(AnimateViews(activeView, previousView));

            if (ActiveViewChanged != null) {
                ActiveViewChanged(this);
            }

            // Stabilize the viewport by stepping the fibers
            fiber.Step();
        }
    }

    IEnumerator AnimateViews (View fadeIn, View fadeOut) {
        currentFadeInView = fadeIn;
        currentFadeOutView = fadeOut;
        // Registers cleanup for when this routine exits: it hides the faded-out view and leaves
        // the camera on only if a view faded in.
        yield return new Fiber.OnExit(delegate {
            // Done fading, hide the fade out view
            if (fadeOut != null) {
                fadeOut.gameObject.SetActive(false);
            }
            camera.enabled = fadeIn != null;
            currentFadeInView = null;
            currentFadeOutView = null;
        });

        // The camera stays on during any fade, including a fade out to no view.
        camera.enabled = fadeIn != null || fadeOut != null;

        // Enable the fadein
        if (fadeIn != null) {
            fadeIn.gameObject.SetActive(true);
        }

        // Animate the fading
        if (fadeIn != null && fadeOut != null) {
            yield return FiberHelper.Compound(
                fadeIn.Fade(IViewFadeDirection.In, delegate { }), 
                fadeOut.Fade(IViewFadeDirection.Out, delegate { })
            );
        } else if (fadeIn != null) {
            yield return fadeIn.Fade(IViewFadeDirection.In, delegate { });
        } else if (fadeOut != null) {
            yield return fadeOut.Fade(IViewFadeDirection.Out, delegate { });
        }

        // The view's GameObject name is logged only after its fade in has finished.
        if (fadeIn != null) {
            gameMenu.Game.Director.Analytics.LogViewShown(fadeIn.gameObject.name);
        }
    }

    public float GetDepthAbove () {
        // Half a depth step above this camera, below a director initialized next, whose depth is
        // one higher.
        return camera.depth + 0.5f;
    }

    void SetLayer (GameObject go, int layer) {
        // Objects on the GUIClipping layer keep their layer, and their children are skipped too.
        if (go.layer == guiClippingLayer) {
            return;
        }

        go.layer = layer;

        foreach (Transform transform in go.transform) {
            SetLayer(transform.gameObject, layer);
        }
    }
    public bool IsViewShown (View view) {
        // A view counts as shown while it is active or while it is fading in or out.
        return view == ActiveView || view == currentFadeInView || view == currentFadeOutView;
    }
}
