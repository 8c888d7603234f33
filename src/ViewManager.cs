/*
 * Manages a stack of UI views, giving each its own orthographic camera on a dedicated layer, plus
 * a separate slide-in notification layer. Update measures real elapsed time, capped at 0.1 s, and
 * lays out every stacked view again whenever screen size, reserved height or alignment changes.
 * ShowModalOverlayCr runs a modal's whole life: it waits on the shared flags, pushes the view and
 * fades it in against the previous top. It then waits until the view leaves modal state, fades it
 * out, invokes the callback and pops it. The animatingOverlay and BlockAllViews flags keep these
 * coroutines from overlapping, and a dimming background quad follows the top entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ViewManager : MonoBehaviour
{
	#region Public Enum
	public enum AspectAdjustMode
	{
		AdjustHeight,
		AdjustWidthOrHeightByReferenceSize
	}

	public enum TransitionMode
	{
		Scale,
		InFromTop,
		InFromBottom,
		InFromLeft,
		InFromRight
	}

	public enum TransitionType
	{
		ViewWillAppear,
		ViewDidAppear,
		ViewWillDisappear,
		ViewDidDisappear
	}

	public enum FadeInOutType
	{
		ViewWillFade,
		ViewDidFade
	}

	/// <summary>
	/// Pairs a view with the root object CreateEntry builds for it; the root carries the Camera and
	/// UICamera for that view's layer, and the view is parented under it, so destroying the root
	/// also removes the view.
	/// </summary>
	public class StackEntry
	{
		public GameObject rootObject;
		public View view;
	}

	/// <summary>
	/// Receives overlay.ModalResult after the modal has faded out, while its entry is still on the
	/// stack.
	/// </summary>
	public delegate void ModalEvent(object modalResult);

	#region Public - Event Hanlder
	public delegate void ViewTransitionEvent(ViewManager viewManager, TransitionType transitionType, View view);
	
	public delegate void ViewFadedEvent(ViewManager viewManager, FadeInOutType fadeInOutType, View fadeIn, View fadeOut);

	public event ViewTransitionEvent OnViewTransitioned;
	public event ViewFadedEvent OnViewFaded;

	/// <summary>
	/// Event:
	/// Occurs when Top View Changed
	/// Time:
	///   View Stack Update
	/// </summary>
	public delegate void ViewManagerEvent(ViewManager viewManager);
	/// <summary>
	/// Raised after every push, every successful pop and every full clear of the overlay stack.
	/// </summary>
	public event ViewManagerEvent TopViewChanged;
	#endregion
	#endregion

	#region Constants
	private const float SLIDE_TIME = 0.3f;
	
	/// <summary>
	/// Entry n gets camera depth 10 + n, so later entries draw over earlier ones; the notification
	/// layer uses layer number 8, giving depth 18.
	/// </summary>
	private const int OVERLAY_CAM_START_DEPTH = 10;
	private const int CAMERA_FAR_PLANE = 100;
	/// <summary>
	/// Views sit 20 units in front of their camera, inside the 0 to 100 clip range set by
	/// CAMERA_FAR_PLANE.
	/// </summary>
	private const int VIEW_Z_POS = 20;
	
	#endregion
	
	#region Public Field
	public float overlayTransitionTime = SLIDE_TIME;
	public float overlayBackgroundAlpha = 0.4f;
	
	/// <summary>
	/// When true, FadeViews also switches the root of the bottom entry (Stack[0]) on and off;
	/// otherwise that root keeps its active state.
	/// </summary>
	public bool HideShowTopOverlay = false;
	/// <summary>
	/// The background shows only if this is true, at least two entries are stacked and the top view
	/// is not click-through.
	/// </summary>
	public bool EnableBackgroundOnModal = true;

	/// <summary>
	/// Per-axis lower bound applied to LogicalSize after each screen change.
	/// </summary>
	public Vector2 minimumViewSize = Vector2.zero;

	/// <summary>
	/// Setting the mode recomputes the logical size and resizes every stacked view and camera
	/// immediately.
	/// </summary>
	public AspectAdjustMode AspectViewAdjusting
	{
		get {
			return aspectViewAdjusting;
		}
		set {
			aspectViewAdjusting = value;
			OnScreenSizeChanged(new Vector2(Screen.width, Screen.height));
		}
	}

	/// <summary>
	/// View-space size derived from REFERENCE_VIEW_SIZE, the screen aspect and ViewHeightAdjust;
	/// cameras of Resize views show half its height as orthographic size.
	/// </summary>
	public Vector2 LogicalSize
	{
		get ;
		private set ;
	}
	#endregion

	#region Read-Only Field
	private readonly Vector2 REFERENCE_VIEW_SIZE = new Vector2(3.2f, 4.8f);
	private readonly float DIPFADE_DURATION = 0.2f;
	
	/// <summary>
	/// Entry n renders on layer 21 + n, so entry 0 uses layer 21 and entry 3 uses layer 24.
	/// </summary>
	private readonly int FIRST_OVERLAY_LAYER = 21;
	#endregion

	#region Private Field
	private AspectAdjustMode aspectViewAdjusting;
	private List<StackEntry> overlayStack = new List<StackEntry>();

	private Transform overlayBackground;
	
	/// <summary>
	/// Real time is used so fades and slides advance regardless of Time.timeScale.
	/// </summary>
	private float lastRealTimePassed;
	private float cachedDeltaRealTime;

	/// <summary>
	/// Stored height is already reduced by ViewHeightAdjust, matching the comparison in
	/// CheckForScreenChange.
	/// </summary>
	private int lastScreenWidth;
	private int lastScreenHeight;
	private bool lastAlignTopWhenAdjusted;

	private float slideTimeRemaining;
	/// <summary>
	/// True while a modal fades in or out; ShowModalOverlayCr and SetViewAdjustHeightCr wait on it,
	/// so only one modal transition animates at a time.
	/// </summary>
	private bool animatingOverlay = false;
	
	/// <summary>
	/// Non-null while a notification is shown; further ShowNotificationCr calls wait until it is
	/// cleared.
	/// </summary>
	private StackEntry notificationLayer = null;
	#endregion

	#region Protected Field
	/// <summary>
	/// Prefabs searched by GetViewPrefab.
	/// </summary>
	[HideInInspector, SerializeField]
	public List<View> views;
	#endregion

	#region Leagacy Method
	/// <summary>
	/// Sets an initial LogicalSize and builds the shared background quad; Start then hides the quad
	/// until MoveOverlayBackground decides to show it.
	/// </summary>
	void Awake()
	{
		CalculateLogicalSize();
		CreateOverlayBackground();
	}
	#endregion
	
	void Start()
	{
		overlayBackground.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// The reference is 3.2 by 4.8, a 0.667 ratio. A 1536x2048 screen (0.75) is wider, so the width
	/// is adjusted. A 640x1136 screen (0.563) is narrower, so the height is adjusted. AdjustHeight
	/// mode always adjusts the height.
	/// </summary>
	void CalculateLogicalSize()
	{
		if(aspectViewAdjusting == AspectAdjustMode.AdjustWidthOrHeightByReferenceSize)
		{
			float screenRatio = (float)Screen.width / (float)Screen.height;
			float viewRatio = REFERENCE_VIEW_SIZE.x / REFERENCE_VIEW_SIZE.y;
			
			if(screenRatio > viewRatio)
			{
				LogicalSize = UIUtility.AdjustWidthForScreenAspect(REFERENCE_VIEW_SIZE, ViewHeightAdjust);
			}
			else
			{
				LogicalSize = UIUtility.AdjustHeightForScreenAspect(REFERENCE_VIEW_SIZE, ViewHeightAdjust);
			}
		}
		else
		{
			LogicalSize = UIUtility.AdjustHeightForScreenAspect(REFERENCE_VIEW_SIZE, ViewHeightAdjust);
		}
	}
	
	/// <summary>
	/// A 1x1 white texture tinted black at overlayBackgroundAlpha gives a translucent dimming quad.
	/// It starts on layer 21, and MoveOverlayBackground later moves it to the top entry's layer so
	/// only that camera draws it.
	/// </summary>
	void CreateOverlayBackground()
	{
		Texture2D tex = new Texture2D(1, 1);
		tex.SetPixel(0, 0, Color.white);
		tex.Apply();

		overlayBackground = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
		overlayBackground.name = "OverlayBackground";
		overlayBackground.renderer.material = new Material(Shader.Find("Transparent/Diffuse"));
		overlayBackground.renderer.material.mainTexture = tex;
		overlayBackground.renderer.material.color = new Color(0, 0, 0, overlayBackgroundAlpha);
		overlayBackground.parent = transform;
		overlayBackground.localPosition = Vector3.zero;
		
		overlayBackground.gameObject.layer = FIRST_OVERLAY_LAYER;
	}
	
	/// <summary>
	/// Compares against the values stored after the last change, so layout runs once per change of
	/// width, effective height or alignment rather than every frame.
	/// </summary>
	void CheckForScreenChange()
	{
		if(lastScreenWidth == Screen.width &&
		   lastScreenHeight == Screen.height - ViewHeightAdjust &&
		   lastAlignTopWhenAdjusted == ViewAlignTopWhenAdjusted)
			return;

		OnScreenSizeChanged(new Vector2(Screen.width, Screen.height - ViewHeightAdjust));
		
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height - ViewHeightAdjust;
		lastAlignTopWhenAdjusted = ViewAlignTopWhenAdjusted;
	}
	
	/// <summary>
	/// Resizes every stacked camera and view, then scales the background to fill the top camera:
	/// height = 2 * orthographicSize and width = height * aspect. For example, size 2.4 on a
	/// 640x960 screen gives a 3.2 by 4.8 quad.
	/// </summary>
	void OnScreenSizeChanged(Vector2 newSize)
	{
		CalculateLogicalSize();
		LogicalSize = new Vector2(Mathf.Max(minimumViewSize.x, LogicalSize.x), Mathf.Max(minimumViewSize.y, LogicalSize.y));
		
		foreach(StackEntry overlay in overlayStack)
			AdjustViewAndCamSize(overlay);

		if(overlayStack.Count > 0)
		{
			StackEntry top = overlayStack[overlayStack.Count - 1];

			Camera cam = top.rootObject.GetComponent<Camera>();
			float screenRatio = newSize.x / newSize.y;
			overlayBackground.localScale = new Vector3(cam.orthographicSize * screenRatio * 2, cam.orthographicSize * 2, 1);
		}
	}
	
	float DeltaTime
	{
		get { return cachedDeltaRealTime; }
	}
	
	/// <summary>
	/// Clamped to 0.1 s, so after a stall a fade advances at most 0.1 s in one frame instead of
	/// finishing at once.
	/// </summary>
	void UpdateDeltaRealTime()
	{
		float curr = Time.realtimeSinceStartup;
		cachedDeltaRealTime = Mathf.Min(curr - lastRealTimePassed, 0.1f);
		lastRealTimePassed = curr;
	}
	
	void Update()
	{
		UpdateDeltaRealTime();
		
		CheckForScreenChange();
		
		if(slideTimeRemaining <= 0.0f)
			return;
		
		slideTimeRemaining -= DeltaTime;
	}
	
	/// <summary>
	/// Sends ViewWillDisappear and removes the view's entry, which destroys its root and updates
	/// the background and listeners. DestroyView then sends ViewDisappear and destroys the view.
	/// </summary>
	public void PopAndDestroyImmediately(View v)
	{
		if(v != null)
			v.SendMessage("ViewWillDisappear", SendMessageOptions.DontRequireReceiver);
		RemoveFromOverlayStack(v);
		DestroyView(v);
	}
	
	void DestroyView(View v)
	{
		if(v != null)
		{
			v.SendMessage("ViewDisappear", SendMessageOptions.DontRequireReceiver);
			v.Manager = null;
			DestroyObject(v.gameObject);
		}
	}
	
	/// <summary>
	/// Forwards each step of FadeVignetteToCr so callers can yield this coroutine directly.
	/// </summary>
	public IEnumerator FadeInVignetteCr()
	{
		IEnumerator fade = FadeVignetteToCr(1.0f);
		while(fade.MoveNext())
			yield return fade.Current;
	}
	
	public IEnumerator FadeOutVignetteCr()
	{
		IEnumerator fade = FadeVignetteToCr(0.0f);
		while(fade.MoveNext())
			yield return fade.Current;
	}
	
	/// <summary>
	/// Lerps UICamera.FadeAmount from its current value to amount over 0.2 s of capped real time;
	/// going from 0 to 1, it reads 0.25 after 0.05 s. The do-while runs at least one frame, and the
	/// final assignment lands exactly on amount.
	/// </summary>
	public IEnumerator FadeVignetteToCr(float amount)
	{
		float sourceFader = UICamera.FadeAmount;
		float dipFadeTimer = 0.0f;
		
		do
		{
			dipFadeTimer += DeltaTime;
			UICamera.FadeAmount = Mathf.Lerp(sourceFader, amount, Mathf.Min(1.0f, dipFadeTimer/DIPFADE_DURATION));
			yield return null;
		}
		while(dipFadeTimer < DIPFADE_DURATION);
		
		UICamera.FadeAmount = amount;
	}

	/// <summary>
	/// The pixel rect leaves ViewHeightAdjust pixels free; with alignTop false it starts at y =
	/// ViewHeightAdjust, so the gap is at the bottom, since Unity's pixelRect origin is
	/// bottom-left.
	/// </summary>
	void AdjustViewAndCamSize(StackEntry overlay)
	{
		overlay.rootObject.camera.pixelRect = new Rect(
			0,
			ViewAlignTopWhenAdjusted ? 0 : ViewHeightAdjust,
			Screen.width,
			Screen.height - ViewHeightAdjust);

		if(overlay.view.screenAdjustMode == View.ScreenAdjustMode.Resize)
		{
			overlay.view.SetSizeAndDoLayout(LogicalSize);
			overlay.rootObject.camera.orthographicSize = LogicalSize.y * 0.5f;
		}
		else if(overlay.view.screenAdjustMode == View.ScreenAdjustMode.Fixed)
		{
			overlay.rootObject.camera.orthographicSize = overlay.view.size.y * 0.5f;
		}
		else
		{
			// Compares view aspect to screen aspect and enlarges the camera only when the view is
			// relatively wider. A 4x2 view on a 640x960 screen gives 2 / 0.667 = 3, so the size is
			// 1 * 3 = 3 and the full width of 4 fits.
			float screenRatio = overlay.view.size.x / overlay.view.size.y / ((float)Screen.width / (float)Screen.height);

			if(screenRatio <= 1)
			{
				overlay.rootObject.camera.orthographicSize = overlay.view.size.y * 0.5f;
			}
			else
			{
				overlay.rootObject.camera.orthographicSize = overlay.view.size.y * 0.5f * screenRatio;
			}
		}
	}

	public bool HasOverlay()
	{
		return overlayStack.Count > 0;
	}
	
	/// <summary>
	/// layerNumber fixes the entry's layer, camera depth and x offset; entry 0 sits at x -10 and
	/// entry 1 at x 0.
	/// </summary>
	StackEntry CreateEntry(View v, int layerNumber, bool isMainView)
	{
		StackEntry entry = new StackEntry();
		
		// set up the overlay object
		entry.rootObject = new GameObject("Overlay_" + layerNumber, typeof(Camera), typeof(UICamera));
		entry.rootObject.transform.parent = transform;
		
		// set up the overlay
		entry.view = v;
		entry.view.transform.parent = entry.rootObject.transform;
		entry.view.transform.localPosition = Vector3.forward * VIEW_Z_POS;

		int layer = FIRST_OVERLAY_LAYER + layerNumber;
		// The mask limits camera rendering, light culling and UICamera events to this entry's
		// layer.
		int mask = 1 << layer;

		UIUtility.SetGameObjectLayerRecursively(entry.view.transform, layer);
		UIUtility.SetLightsCullingMaskRecursively(entry.view.transform, mask);
		
		// set up the camera to view it
		Camera cam = entry.rootObject.GetComponent<Camera>();
		cam.orthographic = true;
		cam.near = 0;
		cam.far = CAMERA_FAR_PLANE;
		cam.cullingMask = mask;
		// Clears only depth, so the cameras of lower entries stay visible underneath.
		cam.clearFlags = CameraClearFlags.Depth;
		cam.backgroundColor = v.backgroundColor;
		cam.depth = OVERLAY_CAM_START_DEPTH + layerNumber;
		cam.transparencySortMode = TransparencySortMode.Orthographic;

		var uiCamera = entry.rootObject.GetComponent<UICamera>();
		uiCamera.eventReceiverMask = mask;
		uiCamera.useKeyboard = false;
		uiCamera.useController = false;
		uiCamera.isMainViewCamera = isMainView;
		
		// Called after the new UICamera exists, so its depth is included in UICamera's ordering.
		UICamera.SortCamerasByDepth();
		
		Vector3 pos = Vector3.right * (layerNumber - 1.0f) * 10.0f;
		entry.rootObject.transform.localPosition = pos;
		
		UIContainer container = entry.rootObject.AddComponent<UIContainer>();
		container.layoutChildren = true;

		return entry;
	}
	
	/// <summary>
	/// Sizes the entry before it joins the stack, so MoveOverlayBackground and TopViewChanged
	/// listeners already see the new top.
	/// </summary>
	public StackEntry AddToOverlayStack(View v)
	{
		StackEntry entry = CreateEntry(v, overlayStack.Count, true);
		
		AdjustViewAndCamSize(entry);
		
		overlayStack.Add(entry);
		
		MoveOverlayBackground();

		EmitTopViewChanged();
		
		return entry;
	}
	
	void RemoveFromOverlayStack(View v)
	{
		int idx = IndexOfOverlayInStack(v);
		if(idx < 0)
			return;
		
		DestroyObject(overlayStack[idx].rootObject);
		overlayStack.RemoveAt(idx);
		
		MoveOverlayBackground();

		EmitTopViewChanged();
	}

	/// <summary>
	/// Destroys each root object, and with it the view parented under it, then notifies listeners
	/// once.
	/// </summary>
	public void RemoveAllFromOverlayStack()
	{
		while(overlayStack.Count > 0)
		{
			DestroyObject(overlayStack[0].rootObject);
			overlayStack.RemoveAt(0);
		}
		
		EmitTopViewChanged();
	}
	
	/// <summary>
	/// Compares view references and returns the first match, or -1.
	/// </summary>
	int IndexOfOverlayInStack(View v)
	{
		for(int idx = 0; idx < overlayStack.Count; idx++)
		{
			if(overlayStack[idx].view == v)
				return idx;
		}
		
		return -1;
	}

	/// <summary>
	/// The quad moves to the top entry's layer, 100 units further along z than that entry's root,
	/// and is scaled to 1.1 times LogicalSize, so 3.2 by 4.8 becomes 3.52 by 5.28.
	/// </summary>
	private void MoveOverlayBackground()
	{
		if(overlayStack.Count > 0)
		{
			overlayBackground.gameObject.layer = FIRST_OVERLAY_LAYER + (overlayStack.Count - 1);
			overlayBackground.position = overlayStack[overlayStack.Count - 1].rootObject.transform.position + new Vector3(0, 0, 100);
			overlayBackground.localScale = new Vector3(LogicalSize.x, LogicalSize.y, 0.1f) * 1.1f;
		}
		
		overlayBackground.gameObject.SetActiveRecursively(EnableBackgroundOnModal && overlayStack.Count > 1 && TopView != null && !TopView.CanClickThrough);
	}
	#region Show Overlay/Notification

	#region Show ModalOverlay
	/// <summary>
	/// These overloads default to the Scale mode and a null callback; the string overloads load the
	/// view through View.Load with this manager.
	/// </summary>
	public IEnumerator ShowModalOverlayCr(View view) {
		IEnumerator modal = ShowModalOverlayCr(view, TransitionMode.Scale, null);
		while(modal.MoveNext())
			yield return null;
	}

	public IEnumerator ShowModalOverlayCr(View view, ModalEvent callback) {
		IEnumerator modal = ShowModalOverlayCr(view, TransitionMode.Scale, callback);
		while(modal.MoveNext())
			yield return null;
	}
	
	public IEnumerator ShowModalOverlayCr(string viewName) {
		IEnumerator modal = ShowModalOverlayCr(viewName, null, null);
		while(modal.MoveNext())
			yield return null;
	}
	
	public IEnumerator ShowModalOverlayCr(string viewName, object initializeParameter, ModalEvent callback) {
		IEnumerator modal = ShowModalOverlayCr(View.Load(viewName, initializeParameter, this), TransitionMode.Scale, callback);
		while(modal.MoveNext())
			yield return null;
	}
	
	public IEnumerator ShowModalOverlayCr(string viewName, object initializeParameter, TransitionMode transitionMode, ModalEvent callback) {
		IEnumerator modal = ShowModalOverlayCr(View.Load(viewName, initializeParameter, this), transitionMode, callback);
		while(modal.MoveNext())
			yield return null;
	}

	/// <summary>
	/// Decides which of the two views actually fade, runs those fades, and toggles the entry roots
	/// before and after. Listeners always receive the views as originally passed in.
	/// </summary>
	IEnumerator FadeViews(View fadeOut, View fadeIn, View.FirstFrameEvent firstFrameEvent, bool isBeingKilled)
	{
		if(fadeOut == null &&
		   fadeIn == null)
		{
			yield break;
		}

		View fadeInStore = fadeIn;
		View fadeOutStore = fadeOut;

		// An incoming pop-up leaves the outgoing view in place unless that view is being killed.
		// An outgoing pop-up leaves the incoming view unfaded. The DisableFadeIn and
		// DisableFadeOut flags drop their side.
		if(fadeIn != null &&
		   fadeIn.IsPopUp &&
		   !isBeingKilled)
		   fadeOut = null;
		
		if(fadeOut != null &&
		   fadeOut.IsPopUp)
		   fadeIn = null;

		if(fadeIn != null &&
		   fadeIn.DisableFadeIn)
		   fadeIn = null;

		if(fadeOut != null &&
		   fadeOut.DisableFadeOut)
		   fadeOut = null;

		// Reactivates the incoming view's root before fading, skipping the bottom entry unless
		// HideShowTopOverlay is set.
		if(fadeIn != null)
		foreach(var entry in Stack)
		{
			if(entry.view == fadeIn &&
				(entry != Stack[0] || HideShowTopOverlay))
			{
				entry.rootObject.active = true;
				break;
			}
		}

		if(OnViewFaded != null) OnViewFaded(this, FadeInOutType.ViewWillFade, fadeInStore, fadeOutStore);
		
		// When nothing fades, firstFrameEvent still runs, so a new overlay is moved into view.
		if(fadeIn == null &&
		   fadeOut == null)
		{
			if(firstFrameEvent != null)
				firstFrameEvent();
		}
		else if(fadeOut == null)
			yield return fadeIn.Fade(IViewFadeDirection.In, firstFrameEvent);
		else if(fadeIn == null)
			yield return fadeOut.Fade(IViewFadeDirection.Out, firstFrameEvent);
		else
		{
			// The incoming fade, preceded by a wait when DelayBeforeNextViewFadeIn is positive,
			// and the outgoing fade are passed together to FiberHelper.Compound.
			yield return FiberHelper.Compound(
				new[]
				{
					fadeOut.DelayBeforeNextViewFadeIn > 0 ? FiberHelper.Combine(
							new[]{
								FiberHelper.Wait(fadeOut.DelayBeforeNextViewFadeIn), 
								fadeIn.Fade(IViewFadeDirection.In, firstFrameEvent)
							}) : fadeIn.Fade(IViewFadeDirection.In, firstFrameEvent),
					fadeOut.Fade(IViewFadeDirection.Out, firstFrameEvent)
				});
		}

		// After the fades, deactivates the outgoing view's root under the same bottom-entry rule.
		if(fadeOut != null)
		foreach(var entry in Stack)
		{
			if(entry.view == fadeOut &&
				(entry != Stack[0] || HideShowTopOverlay))
			{
				entry.rootObject.active = false;
				break;
			}
		}

		if(OnViewFaded != null) OnViewFaded(this, FadeInOutType.ViewDidFade, fadeInStore, fadeOutStore);
	}

	public IEnumerator ShowModalOverlayCr(View overlay, TransitionMode transitionMode, ModalEvent callback)
	{
		// Waits while another modal blocks all views, then takes the block if this overlay
		// requests it; the block is released after removal.
		while(BlockAllViews)
			yield return null;

		BlockAllViews = overlay.BlockAllViews;

		overlay.transform.parent = transform;
		
		overlay.BeginModal();
		
		// Captured before the push, so this is the previous top view or null.
		View oldTop = overlayStack.Count == 0 ? null : overlayStack[overlayStack.Count - 1].view;
		
		AddToOverlayStack(overlay);

		
		// Parked at x 10000 until FadeViews' first-frame callback places it at (0, 0, 20).
		overlay.transform.localPosition = new Vector3(10000, 0, 0);

		while(animatingOverlay)
			yield return null;
		animatingOverlay = true;
		
		if(OnViewTransitioned != null) OnViewTransitioned(this, TransitionType.ViewWillAppear, overlay);
		overlay.gameObject.SendMessage("ViewWillAppear", SendMessageOptions.DontRequireReceiver);
		
		if(oldTop != null) oldTop.gameObject.SendMessage("ViewWillBeOverlaid", SendMessageOptions.DontRequireReceiver);
		var fiber = new Fibers.Fiber(
			FadeViews(
				oldTop,
				overlay,
				new View.FirstFrameEvent(() =>{overlay.transform.localPosition = new Vector3(0, 0, VIEW_Z_POS);}),
				false),
			Fibers.FiberBucket.Manual);
		while(fiber.Step())
			yield return null;
		
		animatingOverlay = false;
		
		if(OnViewTransitioned != null) OnViewTransitioned(this, TransitionType.ViewDidAppear, overlay);
		overlay.gameObject.SendMessage("ViewAppear", SendMessageOptions.DontRequireReceiver);
		if(oldTop != null) oldTop.gameObject.SendMessage("ViewIsOverlaid", SendMessageOptions.DontRequireReceiver);
		
		// Waits until the view ends its modal state and no other transition is animating.
		while(overlay.IsModal || animatingOverlay)
			yield return null;
		
		animatingOverlay = true;
		
		if(OnViewTransitioned != null) OnViewTransitioned(this, TransitionType.ViewWillDisappear, overlay);
		overlay.gameObject.SendMessage("ViewWillDisappear", SendMessageOptions.DontRequireReceiver);
		if(oldTop != null) oldTop.gameObject.SendMessage("ViewWillBeTop", SendMessageOptions.DontRequireReceiver);

		// Fades out toward the entry just below the top; isBeingKilled is true so an incoming
		// pop-up does not cancel this fade-out.
		fiber = new Fibers.Fiber(
			FadeViews(
				overlay,
				overlayStack.Count > 1 ? overlayStack[overlayStack.Count - 2].view : null,
				new View.FirstFrameEvent(() =>{}),
				true),
			Fibers.FiberBucket.Manual);
		while(fiber.Step())
			yield return null;
		
		// The callback runs before the entry is removed, while the view still exists.
		if(callback != null)
			callback(overlay.ModalResult);
		
		if(OnViewTransitioned != null) OnViewTransitioned(this, TransitionType.ViewDidDisappear, overlay);
		overlay.gameObject.SendMessage("ViewDisappear", SendMessageOptions.DontRequireReceiver);
		RemoveFromOverlayStack(overlay);
		
		if(overlay.BlockAllViews)
			BlockAllViews = false;

		if(oldTop != null) oldTop.gameObject.SendMessage("ViewIsTop", SendMessageOptions.DontRequireReceiver);
		animatingOverlay = false;
	}
	#endregion

	#region Show Notification View
	/// <summary>
	/// Hidden while waiting, and shown one at a time. It uses layer 29 and depth 18, and it stays
	/// out of overlayStack, so TopView and the background are unaffected.
	/// </summary>
	public IEnumerator ShowNotificationCr(View view)
	{
		view.gameObject.SetActiveRecursively(false);
		while(notificationLayer != null)
			yield return null;
		
		const float NOTIFICATION_SLIDE_TIME = 0.2f;
		
		notificationLayer = CreateEntry(view, OVERLAY_CAM_START_DEPTH - 2, false);
		
		// adjust view size to fit width to viewport width
		view.gameObject.SetActiveRecursively(true);
		// Matches the view width to the logical width and keeps its own height.
		Vector2 newViewSize = new Vector2(LogicalSize.x, view.size.y);
		view.SetSizeAndDoLayout(newViewSize);
		notificationLayer.rootObject.camera.orthographicSize = LogicalSize.y * 0.5f;
		notificationLayer.rootObject.camera.pixelRect = new Rect(
			0,
			ViewAlignTopWhenAdjusted ? 0 : ViewHeightAdjust,
			Screen.width,
			Screen.height - ViewHeightAdjust
		);
		
		// set up amounts for sliding in and out
		Vector3 shownPos = new Vector3(0, (LogicalSize.y - view.size.y) * 0.5f, VIEW_Z_POS);
		// With LogicalSize.y 4.8 and a view height of 1, shown y is 1.9, with the top edge
		// touching the camera's top, and hidden y is 2.9, just above it.
		Vector3 hiddenPos = new Vector3(0, (LogicalSize.y + view.size.y) * 0.5f, VIEW_Z_POS);
		
		// show the view
		notificationLayer.view.gameObject.SendMessage("ViewWillAppear", SendMessageOptions.DontRequireReceiver);
		float timer = 0.0f;
		while(timer < NOTIFICATION_SLIDE_TIME)
		{
			timer += DeltaTime;

			float t = timer / NOTIFICATION_SLIDE_TIME;
			// Quadratic ease-out: t = 0.5 gives 0.75. Vector3.Lerp clamps t, so overshooting on
			// the last frame ends exactly at the target.
			t = 1 - Mathf.Pow(1 - t, 2);
			view.transform.localPosition = Vector3.Lerp(hiddenPos, shownPos, t);
			
			yield return null;
		}
		notificationLayer.view.gameObject.SendMessage("ViewAppear", SendMessageOptions.DontRequireReceiver);
		
		// wait until modal is done
		notificationLayer.view.BeginModal();
		// Stays shown until the view ends its modal state.
		while(notificationLayer.view.IsModal)
			yield return null;
		
		// slide back out
		notificationLayer.view.gameObject.SendMessage("ViewWillDisappear", SendMessageOptions.DontRequireReceiver);
		timer = 0.0f;
		while(timer < NOTIFICATION_SLIDE_TIME)
		{
			timer += DeltaTime;
			
			float t = timer / NOTIFICATION_SLIDE_TIME;
			t = 1 - Mathf.Pow(1 - t, 2);
			view.transform.localPosition = Vector3.Lerp(shownPos, hiddenPos, t);
			
			yield return null;
		}
		
		// destroy everything up
		notificationLayer.view.gameObject.SendMessage("ViewDisappear", SendMessageOptions.DontRequireReceiver);
		// Destroying the root also destroys the view parented under it.
		DestroyObject(notificationLayer.rootObject.gameObject);
		notificationLayer = null;
	}
	#endregion

	#endregion
	
	/// <summary>
	/// Converts pixels to logical units per axis; with LogicalSize.x 3.2 on a 640-pixel-wide
	/// screen, 100 pixels become 0.5.
	/// </summary>
	public Vector2 ScreenToContainerDelta(Vector2 screenDelta)
	{
		return Vector2.Scale(screenDelta, new Vector2(LogicalSize.x / Screen.width, LogicalSize.y / Screen.height));
	}

	#region View Manager Getset
	/// <summary>
	/// Set by ShowModalOverlayCr when a modal requests it, and cleared after that modal is removed.
	/// </summary>
	public bool BlockAllViews {
		get;
		private set;
	}

	/// <summary>
	/// Pixels withheld from the screen height for every view camera; changed only through
	/// SetViewAdjustHeight.
	/// </summary>
	public int ViewHeightAdjust {
		get;
		private set;
	}

	public bool ViewAlignTopWhenAdjusted {
		get;
		private set;
	}

	public int ViewCount
	{
		get { return overlayStack.Count; }
	}

	public View TopView
	{
		get {
			if(overlayStack.Count == 0)
				return null;
			
			return overlayStack[overlayStack.Count - 1].view;
		}
	}

	public List<StackEntry> Stack
	{
		get { return overlayStack; }
	}

	#endregion

	#region View Manager Method
	void EmitTopViewChanged()
	{
		if(TopViewChanged != null)
			TopViewChanged(this);
	}

	/// <summary>
	/// Falls back to Camera.main when no overlay is stacked.
	/// </summary>
	public Camera TopCamera
	{
		get {
			if(overlayStack.Count == 0)
				return Camera.main;
			return overlayStack[overlayStack.Count - 1].rootObject.camera;
		}
	}
	
	/// <summary>
	/// Strips any path up to the last slash and compares names case-insensitively, so "Views/Shop"
	/// finds a prefab named "shop"; returns null when nothing matches.
	/// </summary>
	public View GetViewPrefab(string name)
	{
		int lastSlash = name.LastIndexOf('/');
		if(lastSlash != -1)
			name = name.Substring(lastSlash + 1);

		foreach(var v in views)
		{
			if(v != null && v.name.ToLower() == name.ToLower())
				return v;
		}
		
		return null;
	}
	#endregion

	#region Global Setting

	/// <summary>
	/// Runs deferred on FiberCtrl.Pool. Once no transition animates and the top view allows it, the
	/// values are stored, and the next Update's CheckForScreenChange applies them.
	/// </summary>
	public void SetViewAdjustHeight(int heightAdjust, bool alignTopWhenAdjusted)
	{
		FiberCtrl.Pool.Run(SetViewAdjustHeightCr(heightAdjust, alignTopWhenAdjusted), false);
	}

	IEnumerator SetViewAdjustHeightCr(int heightAdjust, bool alignTopWhenAdjusted)
	{
		while(animatingOverlay || (TopView != null && TopView.BlockViewHeightAdjust))
			yield return null;

		ViewHeightAdjust = heightAdjust;
		ViewAlignTopWhenAdjusted = alignTopWhenAdjusted;
		UICamera.FadeHeightAdjust = heightAdjust;
		UICamera.FadeAlignTopWhenAdjusted = alignTopWhenAdjusted;
	}
	#endregion
}
