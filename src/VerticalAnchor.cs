/*
 * Vertical anchoring: None, Top, Bottom, TopAndBottom or Relative, numbered zero to four.
 */
using UnityEngine;

public enum VerticalAnchor
{
	None,
	Top,
	Bottom,
	TopAndBottom,
	Relative
}
