/*
 * Scales its transform uniformly by an animation curve driven by a progress value. FadeIn samples
 * the curve before advancing and never caps progress. FadeOut first clamps progress to at most 1,
 * steps it down, floors it at 0, and then samples.
 */
using UnityEngine;

public class PageSelectorPivot : MonoBehaviour
{
	public AnimationCurve FadeInCurve;
	public AnimationCurve FadeOutCurve;

	private float fadeProgress;

	public float FadeProgress
	{
		get 
		{ 
			return fadeProgress; 
		}
		set 
		{ 
			fadeProgress = value; 
		}
	}

	public void FadeIn(float speed)
	{
		transform.localScale = Vector3.one * FadeInCurve.Evaluate(fadeProgress);

		fadeProgress += speed;

	}

	public void FadeOut(float speed)
	{
		if (fadeProgress > 1) { fadeProgress = 1; }

		fadeProgress -= speed;

		if (fadeProgress < 0) { fadeProgress = 0; }

		transform.localScale = Vector3.one * FadeOutCurve.Evaluate(fadeProgress);
	}
}
