// Stand-in for NGUI's UILabel: a text widget keeping its text (set directly or through dynamicText), font and colours.
using System;
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] bool mEncoding = true;
	[SerializeField] float mLineWidth;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Color mStrokeColor = Color.black;
	[SerializeField] Color mGradientColorEnd = Color.white;
	[SerializeField] UIFontStyle mFontStyle;
	[NonSerialized] BetterList<char> mDynamicText;

	public UIFont font
	{
		get { return mFont; }
		set
		{
			mFont = value;
			MarkAsChanged();
		}
	}

	public string text
	{
		get
		{
			if (mDynamicText != null && mDynamicText.size > 0)
			{
				return new string(mDynamicText.buffer, 0, mDynamicText.size);
			}
			return mText;
		}
		set
		{
			mText = value ?? "";
			if (mDynamicText != null)
			{
				mDynamicText.Clear();
			}
			MarkAsChanged();
		}
	}

	public BetterList<char> dynamicText
	{
		get
		{
			if (mDynamicText == null)
			{
				mDynamicText = new BetterList<char>();
			}
			return mDynamicText;
		}
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set
		{
			mEncoding = value;
			MarkAsChanged();
		}
	}

	public float lineWidth
	{
		get { return mLineWidth; }
		set
		{
			mLineWidth = value;
			MarkAsChanged();
		}
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set
		{
			mEffectColor = value;
			mChanged |= ChangeFlags.Color;
		}
	}

	public Color strokeColor
	{
		get { return mStrokeColor; }
		set
		{
			mStrokeColor = value;
			mChanged |= ChangeFlags.Color;
		}
	}

	public Color gradientColorEnd
	{
		get { return mGradientColorEnd; }
		set
		{
			mGradientColorEnd = value;
			mChanged |= ChangeFlags.Color;
		}
	}

	public UIFontStyle fontStyle
	{
		get { return mFontStyle; }
		set
		{
			mFontStyle = value;
			MarkAsChanged();
		}
	}

	public override Vector2 relativeSize
	{
		get
		{
			if (mFont == null)
			{
				return Vector2.one;
			}
			// lineWidth is not used, so text is never wrapped before it is measured. NGUI's
			// UILabel wraps to lineWidth, which changes the size.
			Vector2 size = mFont.CalculatePrintedSize(text, mEncoding);
			return new Vector2(Mathf.Max(size.x, 1f), Mathf.Max(size.y, 1f));
		}
	}
}
