/*
 * Implements a UI view that is loaded from the manager's prefab lookup or from Resources and sent
 * a ViewInitialize message, then run as a modal screen. BeginModal clears ModalResult and EndModal
 * sets it, with OnEnter and OnExit as hooks for subclasses. EndModalWait yields until the
 * manager's TopView is another view. Fade is a coroutine that disables input, steps every child
 * IViewFader once per frame until all are done, and then restores input.
 */
using Fibers;

using UnityEngine;            
using System.Collections;

public class View : UIContainer
{
	public delegate void FirstFrameEvent();

	/// <summary>
	/// A component of zero or less means that axis is not clamped in SetSizeAndDoLayout.
	/// </summary>
	public Vector2 maxSize = Vector2.zero;

	public bool dontUseResourceLoading = false;
	public Color backgroundColor = Color.clear;

	public float DelayBeforeNextViewFadeIn = 0;

	public bool IsPopUp = false;

	public bool CanClickThrough = false;

	public bool DisableFadeIn = false;
	public bool DisableFadeOut = false;

	public bool OnDemandView = false;

	public bool screenAdjustFixed = false;

	public object ModalResult {get; private set;}
	/// <summary>
	/// True while the view is running, because BeginModal sets ModalResult to null; an EndModal
	/// call with a non-null result turns it false.
	/// </summary>
	public bool IsModal {get {return ModalResult == null;}}
	
    
	public ViewManager Manager { get; set; }

    public ScreenAdjustMode screenAdjustMode
    {
        get
        {
            // layoutChildren takes precedence over screenAdjustFixed.
            if (layoutChildren) return ScreenAdjustMode.Resize;
            if (screenAdjustFixed) return ScreenAdjustMode.Fixed;
            return ScreenAdjustMode.Scale;
        }
    }
    
    public bool BlockViewHeightAdjust { get; set; }
	
	public bool BlockAllViews {get; set;}

	public bool WasLoadedAsResource {get; private set;}

#region view lifecycle



	public virtual void OnEnable()
	{
		// A default size is applied only when both axes are non-positive, so a size such as (0, 5)
		// is kept.
		if(size.x <= 0 && size.y <= 0) size = new Vector2(3.2f, 4.8f);
	}
	
	
	protected virtual void Start()
	{
        if (!Application.isPlaying) return;

        // Views created through Load already got ViewInitialize there, so only views placed
        // directly in a scene are initialized here, always with 0.
        if (!dontUseResourceLoading && !WasLoadedAsResource)
        {
            SendMessage("ViewInitialize", 0, SendMessageOptions.DontRequireReceiver);
            SendMessage("ViewWillAppear", null, SendMessageOptions.DontRequireReceiver);
            SendMessage("ViewAppear", null, SendMessageOptions.DontRequireReceiver);
        }
	}

    public static View Load(string prefabName, ViewManager manager)
    {
        return Load(prefabName, null, manager);
    }
    public static View Load(string prefabName, object initializeParameter, ViewManager manager)
    {
        View prefab = null;

        prefab = manager.GetViewPrefab(prefabName);
        
		if ((prefab == null))
        {
            // Resources is used only when the manager has no prefab by that name.
            prefab = Resources.Load(prefabName, typeof(View)) as View;
        }

		if(prefab == null)
		{
			return null;
		}
			
        View view = Instantiate(prefab) as View;
		
		if(view == null)
		{
			return null;
		}
            

		view.Manager = manager;
		view.WasLoadedAsResource = true;

		if(initializeParameter == null)
		{
			// Replaced with 0 so receivers never get null, matching what Start sends.
			initializeParameter = 0;
		}
		
		view.gameObject.SendMessage("ViewInitialize", initializeParameter, SendMessageOptions.DontRequireReceiver);

        return view;
    }

	void EndModal(UIEvent e)
	{
		// Passes 0 rather than null so that IsModal becomes false.
		EndModal(0);
	}

    protected Object InstantiateAndAddToViewLayer(Object prefab)
    {
		Object obj = Instantiate(prefab);

		if(obj is Component)
		{
			Component c = (Component)obj;
			// Moves the instance onto this view's layer so that it renders with the view; objects
			// that are neither a Component nor a GameObject are returned unchanged.
			NGUITools.SetLayer(c.gameObject, this.gameObject.layer);
		}
		else if(obj is GameObject)
		{
			NGUITools.SetLayer((GameObject)obj, this.gameObject.layer);
		}

        
        return obj;
    }

    public override void SetSizeAndDoLayout(Vector2 newSize)
    {
		// Example: maxSize (3, 0) and newSize (4, 5) give (3, 5), since the y limit is unset.
		if(maxSize.x > 0)
		{
			newSize.x = Mathf.Min(newSize.x, maxSize.x);
		}
		
		if(maxSize.y > 0)
		{
			newSize.y = Mathf.Min(newSize.y, maxSize.y);
		}
		
        base.SetSizeAndDoLayout(newSize);
    }
	

	
#endregion

#region main window

	protected virtual void OnEnter() { }
	protected virtual void OnExit() { }

	protected virtual void OnFadeDone(IViewFadeDirection direction)
	{

	}

    public void BeginModal()
    {
        this.ModalResult = null;

        OnEnter();
    }

    public void EndModal(object modalResult = null)
    {
        this.ModalResult = modalResult;

        OnExit();
    }

    public enum ScreenAdjustMode
    {
        Resize, 
        Scale,
        Fixed
    }

	public IEnumerator EndModalWait(object modalResult)
	{
		EndModal(modalResult);

		// Yields one frame at a time until the manager's top view is null or another view.
		while(Manager.TopView != null && Manager.TopView == this)
		{
			yield return null;
		}
	}
	
#endregion

#region controller

    public IEnumerator Fade(IViewFadeDirection direction, FirstFrameEvent firstFrameEvent)
    {
		// Disabling every collider, inactive ones included, blocks clicks for the whole fade.
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);

		for(int i = 0; i < colliders.Length; ++i)
		{
			if(colliders[i] != null)
			{
				colliders[i].enabled = false;
			}
		}


		// The exit action re-enables the colliders and calls OnFadeDone when the fiber finishes.
		yield return new Fiber.OnExit(delegate()
		{
			if(colliders != null) {
				for(int i = 0; i < colliders.Length; ++i)
                {
					if(colliders[i] != null)
					{
						colliders[i].enabled = true;
					}
                }
			}

			OnFadeDone(direction);
		});


        // Find all Fade Effects in the view
        IViewFader[] faders = gameObject.GetComponentsInChildren<IViewFader>(true);
        ButtonAnimationHandler[] buttonScales = gameObject.GetComponentsInChildren<ButtonAnimationHandler>(true);
        
		if (faders.Length == 0)
		{
			// With no faders, the first-frame callback still runs once and the fade ends at once.
			if(firstFrameEvent != null) firstFrameEvent();
			yield break;
		}

        foreach (ButtonAnimationHandler bs in buttonScales)
        {
            bs.enabled = false;
        }
        
        // Notify all the faders that a fade has started
        for (int i = 0; i < faders.Length; i++) faders[i].FadeStarted(this, direction);

        // For each frame, give the faders a chance to make a change, and repeat 
        // while any fader is signaling that there are more updates needed
        bool firstFrameExecuted = false;
        bool finished = false;
        while (!finished)
        {
            // The loop ends only when every fader returns false in the same frame.
            finished = true;
            for (int i = 0; i < faders.Length; i++) if (faders[i].Fade(this, direction)) finished = false;
            
            // firstFrameEvent runs once, after the first round of fader steps.
            if(!firstFrameExecuted)
			{
				firstFrameExecuted = true;
				if(firstFrameEvent != null) firstFrameEvent();
			}
			
			yield return null;
        }

        // Notify all the faders that a fade has ended
        for (int i = 0; i < faders.Length; i++) faders[i].FadeEnded(this, direction);
        
        // Button animations are turned back on only after a fade in.
        if (direction == IViewFadeDirection.In)
        {
            foreach (ButtonAnimationHandler bs in buttonScales)
            {
                bs.enabled = true;
            }
        }
    }
	
#endregion
}
