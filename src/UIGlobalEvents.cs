using System;
using UnityEngine;

/// <summary>
/// Clicks and presses on UI buttons, for listeners that care about any button (sounds, the game
/// telling a UI tap from a jump).
/// </summary>
public static class UIGlobalEvents
{
	public static event Action<GameObject, object> OnClick;
	public static event Action<GameObject, object> OnPress;

	public static void Click(GameObject sender, object value)
	{
		if (OnClick != null)
		{
			OnClick(sender, value);
		}
	}

	public static void Press(GameObject sender, object value)
	{
		if (OnPress != null)
		{
			OnPress(sender, value);
		}
	}
}
