/*
 * Horizontal anchoring: none, the Left or Right edge, or both.
 */
using UnityEngine;

public enum HorizontalAnchor
{
	None,
	Left,
	Right,
	LeftAndRight
}
