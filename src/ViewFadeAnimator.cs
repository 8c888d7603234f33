/*
 * Plays a view's fade by running one of two animations from a ViewFadeAnimatorAsset on a manually
 * stepped fiber. FadeStarted builds the fiber, Fade steps it once per call, and FadeEnded
 * terminates it, so FadeStarted must run first. Local scale and position are captured only on the
 * first FadeStarted, so later fades animate against that rest pose, not where the last fade left
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Fibers;


public class ViewFadeAnimator : IViewFader {
	
	
	
	public ViewFadeAnimatorAsset viewFadeAnimatorAsset;

	Fiber fiber;
	
	Vector3 localScale;
	Vector3 localPosition;
	
	bool isInitialized = false;
	
	ViewFadeAnimatorAsset.Anim FadeIn
	{
		get { return viewFadeAnimatorAsset.FadeIn; }
	}
	ViewFadeAnimatorAsset.Anim FadeOut
	{
		get { return viewFadeAnimatorAsset.FadeOut; }
	}
	
	void OnEnable()
	{
		if( viewFadeAnimatorAsset == null )
		{
		}
	}
	
	
	
	void Awake()
	{
		isInitialized = false;
	}
	
	
	public override void FadeStarted(View view,IViewFadeDirection direction)
	{ 
		if(!isInitialized){
			isInitialized = true;
			localScale = transform.localScale;
			localPosition = transform.localPosition;
			
		}
		// Any direction other than In plays FadeOut.
		ViewFadeAnimatorAsset.Anim anim = direction == IViewFadeDirection.In 
			? FadeIn
			: FadeOut;
		
		IEnumerator enumerator = anim.GetAnimation(transform,localPosition,localScale);
		fiber = new Fiber(enumerator,FiberBucket.Manual);

	}
	public override bool Fade(View view,IViewFadeDirection direction)
	{
		return fiber.Step();
	}
	public override void FadeEnded(View view,IViewFadeDirection direction)
	{

		fiber.Terminate();
	}
	
	
} 
