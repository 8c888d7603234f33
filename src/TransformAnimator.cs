/*
 * Repeats a 0.5-second scale from zero up to the object's starting scale for as long as it is
 * enabled, stepping a manual fiber once per Update. The coroutine captures the starting scale and
 * yields an exit handler that writes it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Fibers;


public class TransformAnimator : MonoBehaviour {
	
	public AnimationCurve curve;
	Fiber fiber;
    
	void OnEnable()
	{
		// A new fiber is made on each enable, so every enable re-captures the scale and starts
		// from zero.
		fiber = new Fiber(Animator(), FiberBucket.Manual);
	}
	void OnDisable()
	{
		fiber.Terminate();
	}
	
	void Update()
	{
		if(fiber != null)
			fiber.Step();
	}
	
	IEnumerator Animator()
	{
		Vector3 localScale = transform.localScale;
		yield return new Fiber.OnExit(delegate() { transform.localScale = localScale; }); 
        while (true)
		{
			yield return FiberAnimations.ScaleTransform(transform, Vector3.zero, localScale,curve,0.5f);			
		}
	}
	
	
	
}
