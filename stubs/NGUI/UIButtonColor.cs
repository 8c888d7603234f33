// Stand-in for NGUI's UIButtonColor: remembers the tween target's starting colour for the button states.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	Color mColor = Color.white;
	bool mStarted;

	public Color defaultColor
	{
		get
		{
			if (!mStarted)
			{
				Init();
			}
			return mColor;
		}
		set
		{
			if (!mStarted)
			{
				Init();
			}
			mColor = value;
		}
	}

	protected virtual void Start()
	{
		if (!mStarted)
		{
			Init();
		}
	}

	void Init()
	{
		mStarted = true;
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		// Without a widget this gives white, whereas NGUI reads a renderer's or light's colour.
		mColor = widget != null ? widget.color : Color.white;
	}
}
