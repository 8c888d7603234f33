/*
 * Owns the menu's three view stacks (main, overlay, notification) and the views built from
 * prefabs. Initialize sizes each stack to the screen aspect, instantiates and lays out every
 * GameView, and hooks stack changes. Those hooks keep only the right UI camera enabled and route
 * controller input to the topmost relevant view. GetView returns the single primary instance;
 * FindAvailableView can instead hand out an extra message box clone while the primary one is
 * showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.Events;

public class GameMenu : MonoBehaviour
{
	public Camera menuCamera { get { return MainViews.MainCamera; } }
	
	bool IsViewInUse(View view)
	{
		if (MainViews.IsViewShown(view))
			return true;
		if (OverlayViews.IsViewShown(view))
			return true;
		if (Notification.IsViewShown(view))
			return true;
		return false;
	}

	/// <summary>
	/// Wraps one prefab. Initialize instantiates it once and leaves the instance inactive; message
	/// boxes also get extra clones on demand.
	/// </summary>
	[Serializable] 
	public class GameView
	{
		public GameObject prefab;
		View view;
		List<View> additionalViews;
		GameMenu gameMenu;
		bool multipleInstancesAllowed;
		
		/// <summary>
		/// Views of other types always return their one instance, even while it is shown. Message
		/// boxes return the first instance not shown on any stack; if all are in use, a new clone
		/// is initialized, deactivated and added to the pool.
		/// </summary>
		View FindView()
		{
			if (!multipleInstancesAllowed)
				return view;
			if (!gameMenu.IsViewInUse(view))
				return view;
			
			for (int i=0; i<additionalViews.Count; i++)
			{
				if (!gameMenu.IsViewInUse(additionalViews[i]))
					return additionalViews[i];
			}
			
			GameObject cloned = (GameObject)GameObject.Instantiate(view.gameObject);
			View nextView = cloned.GetComponent<View>();
			IGameView initializer = nextView as IGameView;
			if (initializer != null)
				initializer.Initialize(gameMenu);
			additionalViews.Add(nextView);
			cloned.SetActive(false);
			return nextView;
		}
		
		public T FindAvailableView<T>() where T:View
		{
			// Checking the primary's type first keeps entries of other types from cloning
			// anything.
			T initialView = view as T;
			if (initialView == null)
				return null;
			View availableView = FindView();
			return availableView as T;
		}
		
		public View View 
		{
			get { return view; }
		}
		
		public void Initialize(GameMenu gameMenu)
		{
			this.gameMenu = gameMenu;
			GameObject go = (GameObject)GameObject.Instantiate(prefab);
			go.transform.position = gameMenu.transform.position;
			view = go.GetComponent<View>();
			
			view.SetSizeAndDoLayout(AdjustSizeForScreenAspect(this.View.size));
			
			IGameView initializer = view as IGameView;
			if (initializer != null)
				initializer.Initialize(gameMenu);
			go.SetActive(false);
			// prefab is cleared once instantiated. GameMenu.Initialize reads prefab.name for its
			// profiler label before calling this, so that order must stay.
			prefab = null;
			
			additionalViews = new List<View>();
			multipleInstancesAllowed = view is MessageBoxView;

			// Passing true includes inactive widgets, so every widget under the now inactive
			// object runs Awake here.
			UIWidget[] children = go.GetComponentsInChildren<UIWidget>(true);
			foreach(UIWidget child in children)
			{
				child.Awake();
			}
		}
		
		public void Destroy()
		{
			if (View != null)
				GameObject.Destroy(View.gameObject);
			
			for (int i=0; i<additionalViews.Count; i++)
			{
				if (additionalViews[i] != null)
					GameObject.Destroy(additionalViews[i].gameObject);
			}
		}
	}
	
	public GameView[] views;
	
	public static Vector2 REFERENCE_SIZE = new Vector2(4.8f, 3.2f);

	Game game;

	UICamera uiCamera;
	
	public ViewDirector MainViews;
	public ViewDirector OverlayViews;
	public ViewDirector Notification;
	
	UISounds uiSounds;
	
	public GameObject attentionArrow;
	
	public void Initialize(Game game)
	{
		this.game = game;
		MainViews.Initialize(true);
		OverlayViews.Initialize(false);
		Notification.Initialize(false);
		Notification.UICamera.isMainViewCamera = false;
		
		Vector2 size =  AdjustSizeForScreenAspect(REFERENCE_SIZE);
		// Camera distance is half the adjusted height, for example 1.6 for the 3.2 reference
		// height on a 3:2 screen.
		float cameraDistance = size.y * 0.5f;

		MainViews.SetSize(size, cameraDistance);
		OverlayViews.SetSize(size, cameraDistance);
		
		// Camera switching reacts to overlay and notification changes only, while controller
		// routing reacts to all three stacks.
		OverlayViews.ActiveViewChanged += AnyViewChanged;
		OverlayViews.ActiveViewChanged += SetControlManagerForDirector;
		MainViews.ActiveViewChanged += SetControlManagerForDirector;
		Notification.ActiveViewChanged += SetControlManagerForDirector;
		Notification.ActiveViewChanged += AnyViewChanged;
		Notification.SetSize(size, cameraDistance);
		
		for (int i=0; i < views.Length; i++) 
		{
			using (new BasicProfilerTimer(string.Format("GameMenu.ViewInitialize {0}", views[i].prefab.name)))
			{
				views[i].Initialize(this);
				
				UIContainer[] containers = views[i].View.GetComponentsInChildren<UIContainer>();
				for(int j = 0; j < containers.Length; ++j)
				{
					containers[j].DoLayout();
				}
			}
		}

		uiSounds = new UISounds();
		uiSounds.Initialize(game);

		if(ControllerInputManager.Instance != null)
		{
			ControllerInputManager.Instance.NewViewEvent(MainViews.ActiveView);
		}
	}
	
	void AnyViewChanged(ViewDirector dummy)
	{
		var notificationView = GetView<NotificationView>();
		// When another notification is active, both cameras are turned off. Otherwise the overlay
		// camera runs while an overlay view is active, and the main camera runs when none is.
		bool canChangeCameras = Notification.ActiveView == null || Notification.ActiveView == notificationView;

		OverlayViews.UICamera.enabled = canChangeCameras && OverlayViews.ActiveView != null;
		MainViews.UICamera.enabled = OverlayViews.ActiveView == null && canChangeCameras;
	}
	
	private void SetControlManagerForDirector(ViewDirector viewDirector)
	{
		if(ControllerInputManager.Instance != null)
		{
			// Input goes first to a notification that contains controller groups (inactive
			// children included), then to the active overlay, then to the main view.
			if(Notification.ActiveView != null && Notification.ActiveView.gameObject.GetComponentsInChildren<AbstractGroup>(true).Length > 0)
			{
				ControllerInputManager.Instance.NewViewEvent(Notification.ActiveView);
			}
			else if(OverlayViews.ActiveView != null)
			{
				ControllerInputManager.Instance.NewViewEvent(OverlayViews.ActiveView);
			}
			else
			{
				ControllerInputManager.Instance.NewViewEvent(MainViews.ActiveView);
			}
		}
	}

	public Game Game
	{
		set { game = value; }
		get { return game; }
	}

	/// <summary>
	/// Only ever enlarges one dimension to fit the screen. With the 4.8x3.2 reference (aspect
	/// 0.667), a 1920x1080 screen (0.5625) gives x = 3.2/0.5625 ≈ 5.69, and a 1024x768 screen
	/// (0.75) gives y = 4.8*0.75 = 3.6.
	/// </summary>
	public static Vector2 AdjustSizeForScreenAspect(Vector2 size)
	{
		if(size.x <= 0) return size;

		float aspect = 1.0f*Screen.height / Screen.width;
		
		float viewAspect = size.y / size.x;
		if (aspect > viewAspect)
		{
			size.y = size.x * aspect;
		}
		else if (aspect < viewAspect)
		{
			size.x = size.y / aspect;
		}
		
		return size;
	}

	public Vector3 ConvertWorldPositionToHudCameraViewPort(Vector3 worldPosition)
	{
		return game.gameCamera.camera.WorldToViewportPoint(worldPosition);
	}

	public T GetView<T>() where T : View
	{
		// Only primary instances are checked, so this never returns a message box clone.
		for (int i=0; i < views.Length; i++) 
		{
			GameView gameView = views[i];
			T viewAsType = gameView.View as T;
			if (viewAsType != null)
				return viewAsType;
		}
		return null;
	}
	
	public T FindAvailableView<T>() where T : View
	{
		for (int i=0; i < views.Length; i++) 
		{
			GameView gameView = views[i];
			
			T viewAsType = gameView.FindAvailableView<T>();
			if (viewAsType != null)
				return viewAsType;
		}
		return null;
	}
	
	/// <summary>
	/// The arrow is parented to the target and moved onto its layer, so it is drawn together with
	/// the object it points at.
	/// </summary>
	public AttentionHand CreateHand(GameObject pointInThisGameObject, Vector3 source, Vector3 target, bool loopMovement = true)
	{
		GameObject arrow = (GameObject)GameObject.Instantiate(attentionArrow);

		arrow.transform.parent = pointInThisGameObject.transform;
		NGUITools.SetLayer(arrow, pointInThisGameObject.layer);

		AttentionHand hand = arrow.GetComponent<AttentionHand>();
		hand.Begin(source, target, loopMovement);

		return hand;
	}
}
