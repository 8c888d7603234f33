/*
 * Fade direction for a view: In is zero, Out is one.
 */
using UnityEngine;


public enum IViewFadeDirection
{
	In,
	Out
}
