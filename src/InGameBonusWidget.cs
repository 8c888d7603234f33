/*
 * Slides a label panel in from an off position to an on position, holds it, then slides it back
 * and deactivates it. Show starts Animate on a manually stepped fiber and raises OnShown, and
 * Update advances that fiber once per frame. With a positive showTimer the panel stays for that
 * many seconds. Otherwise it stays while IsVisible is true, wobbling or easing the label's scale,
 * until Hide clears the flag and gives an optional extra delay. Initialize must run before Show,
 * Hide's delay or IsAnimating are used, because it creates the fiber.
 */
using System.Collections;
using System.Text;
using Fibers;
using UnityEngine;
using P31RestKit;
using System;

public class InGameBonusWidget : MonoBehaviour
{
	public event Action<InGameBonusWidget> OnShown;
	public Transform onLocation;
	public Transform offLocation;
	public UILabel label;	
	public AnimationCurve wobbleCurve;
	public Transform movePivot;
	public Transform moveOffCurve;

	private Fiber fiber;		
	private bool isVisible;
	private AnimationCurve easeCurve;
	public UIContainer container;
	private Vector3 labelSourceScale;
	private float isVisibleTimer;

	public bool IsVisible
	{
		get { return this.isVisible; }
	}

	public bool IsAnimating
	{
		// Reads the fiber without a null check, so this throws a NullReferenceException if
		// Initialize has not run.
		get { return !fiber.IsTerminated; }
	}

	public bool Wobble
	{
		get; set;
	}

	public void Initialize()
	{
		this.fiber = new Fiber(FiberBucket.Manual);
		// Reset has to run after the fiber exists, because it returns early when the fiber is null
		// and would then leave the pivot active.
		this.Reset();

		this.labelSourceScale = this.label.transform.localScale;
		this.easeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	}
	
	private void Update()
	{
		if (this.fiber != null)
		{
			this.fiber.Step();
		}	
	}
	
	public void SetTextFromStringBuilder(StringBuilder sb)
	{
		this.label.MarkAsChanged();
		this.label.dynamicText.SetFromStringBuilder(sb);
	}
	
	public void Show(float showTimer)
	{
		this.isVisible = true;
		this.movePivot.gameObject.SetActive(true);      
		this.fiber.Start(Animate(showTimer));	

	    if (this.OnShown != null)
	        this.OnShown(this);
    }
	
	public void Hide(float timer = 0)
	{
		this.isVisible = false;
		this.Wobble = false;
		// Animate reads this delay only on the open-ended path (showTimer <= 0), after its
		// visibility loop ends.
		this.isVisibleTimer = timer;
	}
	
	public void Reset()
	{
		if (this.fiber == null)
		{
			return;
		}			
		
		this.movePivot.gameObject.SetActive(false);
		this.Wobble = false;
		this.fiber.Terminate();
	}
	
	private IEnumerator Animate(float showTimer)
	{			
		{
			yield return FiberHelper.Compound
			(
				FiberAnimations.MoveLocalTransform(this.movePivot, this.offLocation.localPosition, this.onLocation.localPosition, this.easeCurve, 0.3f)
			);
		}

		if (showTimer > 0f)
		{
			yield return new Fiber.Wait(showTimer);
		}
		else
		{
			while (this.isVisible)
			{
				if (this.Wobble)
				{
					// Samples the curve at ten units per second of game time, so at Time.time =
					// 2.5 the scale is labelSourceScale times wobbleCurve(25).
					this.label.transform.localScale = this.labelSourceScale * this.wobbleCurve.Evaluate(Time.time * 10);
				}
				else
				{					
					// Eases the scale back toward its original value by 4 * deltaTime of the
					// remaining gap each frame, which is about 6.7% per frame at 60 fps.
					this.label.transform.localScale = Vector3.Lerp(this.label.transform.localScale, this.labelSourceScale, 4f * Time.deltaTime);
				}				
				yield return null;
			}

			if (this.isVisibleTimer > 0f)
			{
				yield return FiberHelper.Wait(this.isVisibleTimer);
			}
		}
		
		{
			Vector3 pos = this.moveOffCurve.position;
			pos.z = this.onLocation.position.z;
		}
		
		yield return FiberAnimations.MoveLocalTransform(this.movePivot, this.onLocation.localPosition, this.offLocation.localPosition, this.easeCurve, 0.3f);

		// Leaves the pivot inactive, the same state that Reset produces.
		this.movePivot.gameObject.SetActive(false);
	}
}
