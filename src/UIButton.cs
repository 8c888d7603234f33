/*
 * NGUI button whose enabled state comes from its collider or, when manualEnabling is set, from a
 * private flag. Any change tints the tween target to the default or disabled color.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
	public bool manualEnabling = false;
	
	private bool manuallyEnabled = true;
	
	protected override void Start ()
	{
		base.Start();
		if (!isEnabled)
			UpdateColor(false, true);
	}
	
	public bool isEnabled
	{
		get
		{
			if (manualEnabling)
				return manuallyEnabled;
			
			Collider col = collider;
			return col && col.enabled;
		}
		set
		{
			if (manualEnabling)
			{
				manuallyEnabled = value;
				UpdateColor (value, false);
			}
			else
			{
				Collider col = collider;
				if (!col)
					return;
				col.enabled = value;
				UpdateColor (value, false);
			}
		}
	}
	
	void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget)
		{
			Color c = shouldBeEnabled ? defaultColor : disabledColor;
			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
			// Start uses immediate mode to snap straight to the color and stop the tween.
			if (immediate)
			{
				tc.color = c;
				tc.enabled = false;
			}
		}
	}
}
