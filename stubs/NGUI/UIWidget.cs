// Stand-in for NGUI's UIWidget: base widget with colour, pivot, change flags and geometry filling.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[Flags]
	public enum ChangeFlags
	{
		None = 0,
		Geometry = 1,
		Color = 2,
		All = 3,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	protected ChangeFlags mChanged = ChangeFlags.All;

	[NonSerialized] BetterList<Vector3> mVerts;
	[NonSerialized] BetterList<Vector2> mUVs;
	[NonSerialized] BetterList<Color> mCols;

	public Transform cachedTransform { get { return transform; } }

	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
			mChanged |= ChangeFlags.Color;
		}
	}

	public float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				mPivot = value;
				MarkAsChanged();
			}
		}
	}

	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	public virtual void Awake()
	{
		mChanged = ChangeFlags.All;
	}

	public void MarkAsChanged()
	{
		mChanged = ChangeFlags.All;
	}

	public void ForceUpdate()
	{
		MarkAsChanged();
		UpdateGeometry();
	}

	public void UpdateGeometry()
	{
		if (mChanged == ChangeFlags.None)
		{
			return;
		}
		if (mVerts == null)
		{
			mVerts = new BetterList<Vector3>();
			mUVs = new BetterList<Vector2>();
			mCols = new BetterList<Color>();
		}
		mVerts.Clear();
		mUVs.Clear();
		mCols.Clear();
		// Nothing reads these lists, so the widget is never drawn. In NGUI the panel gathers
		// widget geometry into draw calls.
		OnFill(mVerts, mUVs, mCols);
		mChanged = ChangeFlags.None;
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		pos.z = Mathf.RoundToInt(pos.z);
		cachedTransform.localPosition = pos;
	}

	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
	}
}
