// Stand-in for NGUI's TweenColor: tweens the colour of the widget on (or under) its GameObject.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	public Color color
	{
		get
		{
			UIWidget w = Widget();
			// With no widget this gives white. NGUI's TweenColor would tint a renderer's material
			// or a light instead.
			return w != null ? w.color : Color.white;
		}
		set
		{
			UIWidget w = Widget();
			if (w != null)
			{
				w.color = value;
			}
		}
	}

	UIWidget Widget()
	{
		if (mWidget == null)
		{
			mWidget = gameObject.GetComponentInChildren<UIWidget>();
		}
		return mWidget;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		color = isFinished ? to : Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = go.GetComponent<TweenColor>();
		if (comp == null)
		{
			comp = go.AddComponent<TweenColor>();
		}
		comp.from = comp.color;
		comp.to = color;
		comp.duration = duration;
		comp.Restart();
		return comp;
	}
}
