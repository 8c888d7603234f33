/*
 * Abstract component contract for fading a View: start, per-step Fade, and end.
 */
using UnityEngine;

public abstract class IViewFader : MonoBehaviour
{
	public abstract void FadeStarted( View view, IViewFadeDirection direction);
	public abstract bool Fade( View view, IViewFadeDirection direction);
	public abstract void FadeEnded( View view, IViewFadeDirection direction);
}
