// Stand-in for NGUI's UISprite: a widget showing one sprite of an atlas as a quad.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	public Vector2 meshScale = Vector2.one;

	protected UIAtlas.Sprite mSprite;
	protected Rect mOuter;
	protected Rect mOuterUV;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				mSprite = null;
				MarkAsChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				MarkAsChanged();
			}
		}
	}

	public UIAtlas.Sprite sprite
	{
		get
		{
			if (mSprite == null && mAtlas != null && !string.IsNullOrEmpty(mSpriteName))
			{
				mSprite = mAtlas.GetSprite(mSpriteName);
			}
			return mSprite;
		}
	}

	public Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } }

	/// <summary>
	/// UISlicedSprite does not override this here, so sliced sprites have no border and draw one
	/// quad. NGUI's version returns the inner-to-outer margins and fills nine quads.
	/// </summary>
	public virtual Vector4 border { get { return Vector4.zero; } }

	public virtual void UpdateUVs(bool force)
	{
		UIAtlas.Sprite sp = sprite;
		if (sp == null || (!force && mOuter.x == sp.outer.x && mOuter.y == sp.outer.y && mOuter.width == sp.outer.width && mOuter.height == sp.outer.height))
		{
			return;
		}
		mOuter = sp.outer;
		mOuterUV = mOuter;
		Texture tex = mainTexture;
		if (tex != null && mAtlas.coordinates == UIAtlas.Coordinates.Pixels)
		{
			// ConvertToTexCoords does not flip y here, so these UVs are upside down compared with
			// NGUI's.
			mOuterUV = NGUIMath.ConvertToTexCoords(mOuter, tex.width, tex.height);
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UIAtlas.Sprite sp = sprite;
		if (sp == null)
		{
			return;
		}
		Rect outer = sp.outer;
		Texture tex = mainTexture;
		if (tex != null && mAtlas.coordinates == UIAtlas.Coordinates.TexCoords)
		{
			outer = NGUIMath.ConvertToPixels(outer, tex.width, tex.height, true);
		}
		float pixelSize = mAtlas.pixelSize;
		cachedTransform.localScale = new Vector3(Mathf.RoundToInt(outer.width * pixelSize), Mathf.RoundToInt(outer.height * pixelSize), 1f);
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		UpdateUVs(false);
		verts.Add(new Vector3(1f, 0f, 0f));
		verts.Add(new Vector3(1f, -1f, 0f));
		verts.Add(new Vector3(0f, -1f, 0f));
		verts.Add(new Vector3(0f, 0f, 0f));
		uvs.Add(new Vector2(mOuterUV.xMax, mOuterUV.yMax));
		uvs.Add(new Vector2(mOuterUV.xMax, mOuterUV.yMin));
		uvs.Add(new Vector2(mOuterUV.xMin, mOuterUV.yMin));
		uvs.Add(new Vector2(mOuterUV.xMin, mOuterUV.yMax));
		for (int i = 0; i < 4; ++i)
		{
			cols.Add(color);
		}
	}
}
