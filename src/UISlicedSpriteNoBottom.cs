/*
 * A sliced NGUI sprite built as a grid of quads whose bottom border row has no height. The
 * sprite's top edge and corners keep a fixed size while the middle stretches down to the widget's
 * bottom edge. UpdateUVs caches the atlas sprite's inner and outer rects in texture coordinates.
 * OnFill turns them into vertex positions in normalized widget space (x from 0 to 1, y from 0 to
 * -1), taking pivot, pixel size and transform scale into account. Mirroring flips the finished
 * geometry vertically.
 */
using UnityEngine;

/// <summary>
/// Sliced sprite is an alternative to the regular sprite that allows it to stretch by repeating the edges instead of just stretching the texture.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Sprite (Sliced)")]
public class UISlicedSpriteNoBottom : UISprite
{
    // MODIFIED: Set to private--we only want the "mirrored" version.
    [SerializeField][HideInInspector] bool mMirrored = false;

    /// <summary>
    /// When this is zero or less, OnFill uses the atlas pixel size instead.
    /// </summary>
    [SerializeField][HideInInspector] float mOverridePixelSize = 0.0f;

    /// <summary>
    /// Holds the last inner rect read from the atlas sprite. UpdateUVs compares it with the current
    /// one to detect changes.
    /// </summary>
    protected Rect mInner;
    protected Rect mInnerUV;
    [SerializeField][HideInInspector] bool mFillCenter = true;
    /// <summary>
    /// Holds the last seen local scale. Slice sizes depend on scale, so any change marks the whole
    /// widget as changed.
    /// </summary>
    protected Vector3 mScale = Vector3.one;

    /// <summary>
    /// Override pixel size can be used to make sprites seemingly bigger without changing transform.scale.
    /// </summary>

    public float overridePixelSize
    {
        get
        {
            return mOverridePixelSize;
        }
        set
        {
            // Negative values are clamped to 0, which falls back to the atlas pixel size.
            mOverridePixelSize = Mathf.Max(value, 0.0f);
            MarkAsChanged();
        }
    }

    /// <summary>
    /// Whether the sprite is drawn mirrored vertically.
    /// </summary>

    public bool mirrored
    {
        get
        {
            return mMirrored;
        }
        set
        {
            mMirrored = value;
            MarkAsChanged();
        }
    }

    /// <summary>
    /// Inner UV coordinates of the sprite.
    /// </summary>

    public Rect innerUV { get { UpdateUVs(false); return mInnerUV; } }

    /// <summary>
    /// Whether the center is filled.
    /// </summary>

    public bool fillCenter
    {
        get
        {
            return mFillCenter;
        }
        set
        {
            // The widget is only marked as changed when the value really differs.
            if (mFillCenter != value)
            {
                mFillCenter = value;
                MarkAsChanged();
            }
        }
    }

    /// <summary>
    /// Border sizes -- the distance from the edge of the sprite to the point where it should be stretched.
    /// </summary>

    override public Vector4 border
    {
        get
        {
            UIAtlas.Sprite sp = sprite;
            // Vector2.zero converts implicitly to a zero Vector4.
            if (sp == null) return Vector2.zero;

            Rect outer = sp.outer;
            Rect inner = sp.inner;
            Texture tex = mainTexture;

            // Texture-coordinate rects are converted to pixels so the border is in pixels. For
            // example, inner.xMin 10 and outer.xMin 2 give a left border of 8 times pixelSize.
            if (atlas.coordinates == UIAtlas.Coordinates.TexCoords && tex != null)
            {
                outer = NGUIMath.ConvertToPixels(outer, tex.width, tex.height, true);
                inner = NGUIMath.ConvertToPixels(inner, tex.width, tex.height, true);
            }

            return new Vector4(
                inner.xMin - outer.xMin,
                inner.yMin - outer.yMin,
                outer.xMax - inner.xMax,
                outer.yMax - inner.yMax) * atlas.pixelSize;
        }
    }

    /// <summary>
    /// Update UVs.
    /// </summary>

    public override void UpdateUVs(bool force)
    {
        if (cachedTransform.localScale != mScale)
        {
            mScale = cachedTransform.localScale;
            mChanged = UIWidget.ChangeFlags.All;
        }

        if (sprite != null)
        {
            // The rects are only recomputed when forced or when the atlas rects changed. Without a
            // texture the old values are kept.
            if (force || mInner != mSprite.inner || mOuter != mSprite.outer)
            {
                Texture tex = mainTexture;

                if (tex != null)
                {
                    mInner = mSprite.inner;
                    mOuter = mSprite.outer;
                    mInnerUV = mInner;
                    mOuterUV = mOuter;

                    // After this step mInnerUV and mOuterUV are always 0..1 texture coordinates,
                    // whichever coordinate mode the atlas uses.
                    if (atlas.coordinates == UIAtlas.Coordinates.Pixels)
                    {
                        mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
                        mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adjust the scale of the widget to make it pixel-perfect.
    /// </summary>

    override public void MakePixelPerfect()
    {
        Vector3 pos = cachedTransform.localPosition;
        pos.x = Mathf.RoundToInt(pos.x);
        pos.y = Mathf.RoundToInt(pos.y);
        pos.z = Mathf.RoundToInt(pos.z);
        cachedTransform.localPosition = pos;

        Vector3 scale = cachedTransform.localScale;
        // Each axis is rounded to an even integer, so 37.2 becomes round(18.6) times 2, which is
        // 38.
        scale.x = Mathf.RoundToInt(scale.x * 0.5f) << 1;
        scale.y = Mathf.RoundToInt(scale.y * 0.5f) << 1;
        scale.z = 1f;
        cachedTransform.localScale = scale;
    }

    /// <summary>
    /// Virtual function called by the UIPanel that fills the buffers.
    /// </summary>

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
    {
        // Equal rects mean the sprite has no border, so the plain sprite fill is used.
        if (mOuterUV == mInnerUV)
        {
            // No slicing necessary
            base.OnFill(verts, uvs, cols);
            return;
        }

        Vector2[] v = new Vector2[4];
        Vector2[] u = new Vector2[4];

        Texture tex = mainTexture;

        // These are the four grid lines, with x running from 0 to 1 and y from 0 down to -1.
        // Without a texture the borders stay zero-sized.
        v[0] = Vector2.zero;
        v[1] = Vector2.zero;
        v[2] = new Vector2(1f, -1f);
        v[3] = new Vector2(1f, -1f);

        // Really useful to have, unless this is a solid color sprite.
        if (tex != null)
        {
            float ratio = (mOverridePixelSize > 0) ? mOverridePixelSize : atlas.pixelSize;
            // This adjusts for an atlas texture that is not at its intended size. An intended
            // width of 1024 on a 2048 texture gives 0.5.
            float tw = (atlas.IntentedWidth > 0) ? ((float)atlas.IntentedWidth / tex.width) : 1f;
            float th = (atlas.IntentedHeight > 0) ? ((float)atlas.IntentedHeight / tex.height) : 1f;

            float x0 = (mInnerUV.xMin - mOuterUV.xMin) * ratio * tw;
            float x1 = (mOuterUV.xMax - mInnerUV.xMax) * ratio * tw;
            // inner.yMax lies below outer.yMax, so y0 is negative, which matches y growing
            // downward.
            float y0 = (mInnerUV.yMax - mOuterUV.yMax) * ratio * th;
            // With y1 at 0, v[2].y and v[3].y both become -1 whenever the top border fits. The
            // last row of quads then has zero height, and the middle row stretches to the bottom
            // edge.
            float y1 = 0; // MODIFIED: We don't want any bottom region.

            Vector3 scale = cachedTransform.localScale;
            scale.x = Mathf.Max(0f, scale.x * meshScale.x);
            scale.y = Mathf.Max(0f, scale.y * meshScale.y);

            Vector2 invSize = new Vector2(scale.x / tex.width, scale.y / tex.height);

            // Dividing by invSize gives each border as a fraction of the widget. A UV border of
            // 0.05 on a 256-pixel texture with scale.x 128 gives 0.05 × 256 / 128 = 0.1 of the
            // width.
            Vector2 sliceThresholdInner = new Vector2(x0 / invSize.x, y0 / invSize.y);
            Vector2 sliceThresholdOuter = new Vector2(x1 / invSize.x, y1 / invSize.y);

            Pivot p = pivot;

            // Right pivots keep the right edge at 1. Borders of 0.7 and 0.6 give v[0].x = min(0, 1
            // - 1.3) = -0.3, so the grid runs from -0.3 to 1.0.
            if (p == Pivot.Right || p == Pivot.TopRight || p == Pivot.BottomRight)
            {
                v[0].x = Mathf.Min(0f, 1f - (sliceThresholdOuter.x + sliceThresholdInner.x));
                v[1].x = v[0].x + sliceThresholdInner.x;
                v[2].x = v[0].x + Mathf.Max(sliceThresholdInner.x, 1f - sliceThresholdOuter.x);
                v[3].x = v[0].x + Mathf.Max(sliceThresholdInner.x + sliceThresholdOuter.x, 1f);
            }
            else
            {
                // For other pivots the grid starts at 0. If the borders add up to more than 1, it
                // extends past the right edge.
                v[1].x = sliceThresholdInner.x;
                v[2].x = Mathf.Max(sliceThresholdInner.x, 1f - sliceThresholdOuter.x);
                v[3].x = Mathf.Max(sliceThresholdInner.x + sliceThresholdOuter.x, 1f);
            }

            // Bottom pivots keep the bottom edge at -1, mirroring the right-pivot case on the y
            // axis.
            if (p == Pivot.Bottom || p == Pivot.BottomLeft || p == Pivot.BottomRight)
            {
                v[0].y = Mathf.Max(0f, -1f - (sliceThresholdOuter.y + sliceThresholdInner.y));
                v[1].y = v[0].y + sliceThresholdInner.y;
                v[2].y = v[0].y + Mathf.Min(sliceThresholdInner.y, -1f - sliceThresholdOuter.y);
                v[3].y = v[0].y + Mathf.Min(sliceThresholdInner.y + sliceThresholdOuter.y, -1f);
            }
            else
            {
                v[1].y = sliceThresholdInner.y;
                v[2].y = Mathf.Min(sliceThresholdInner.y, -1f - sliceThresholdOuter.y);
                v[3].y = Mathf.Min(sliceThresholdInner.y + sliceThresholdOuter.y, -1f);
            }

            if (!mMirrored)
            {
                // The y coordinates run from yMax down to yMin, so the top of the texture maps to
                // y = 0.
                u[0] = new Vector2(mOuterUV.xMin, mOuterUV.yMax);
                u[1] = new Vector2(mInnerUV.xMin, mInnerUV.yMax);
                u[2] = new Vector2(mInnerUV.xMax, mInnerUV.yMin);
                u[3] = new Vector2(mOuterUV.xMax, mOuterUV.yMin);
            }
            else
            {
                u[0] = new Vector2(mOuterUV.xMin, mOuterUV.yMax);
                u[1] = new Vector2(mInnerUV.xMin, mInnerUV.yMax);
                u[2] = new Vector2(mInnerUV.xMax, mInnerUV.yMin);
                u[3] = new Vector2(mOuterUV.xMax, mOuterUV.yMin);
            }
        }
        else
        {
            // With no texture, every UV is zero.
            for (int i = 0; i < 4; ++i)
            {
                u[i] = Vector2.zero;
            }
        }

        // This emits 9 quads, or 8 when the centre is skipped, with four vertices, UVs and colours
        // each. x picks the column and y the row, both from the same v and u arrays.
        for (int x = 0; x < 3; ++x)
        {
            int x2 = x + 1;

            for (int y = 0; y < 3; ++y)
            {
                if (!mFillCenter && x == 1 && y == 1) continue;
                int y2 = y + 1;

                if (!mMirrored)
                {
                    verts.Add(new Vector3(v[x2].x, v[y].y, 0f));
                    verts.Add(new Vector3(v[x2].x, v[y2].y, 0f));
                    verts.Add(new Vector3(v[x].x, v[y2].y, 0f));
                    verts.Add(new Vector3(v[x].x, v[y].y, 0f));
                }
                else
                {
                    // y is mapped to -y - 1, which swaps 0 and -1 and flips the geometry within
                    // the widget. The UVs stay unchanged, so the texture appears upside down.
                    verts.Add(new Vector3(v[x2].x, -v[y].y - 1f, 0f));
                    verts.Add(new Vector3(v[x2].x, -v[y2].y - 1f, 0f));
                    verts.Add(new Vector3(v[x].x, -v[y2].y - 1f, 0f));
                    verts.Add(new Vector3(v[x].x, -v[y].y - 1f, 0f));
                }

                uvs.Add(new Vector2(u[x2].x, u[y].y));
                uvs.Add(new Vector2(u[x2].x, u[y2].y));
                uvs.Add(new Vector2(u[x].x, u[y2].y));
                uvs.Add(new Vector2(u[x].x, u[y].y));

                // Every vertex uses the widget colour.
                cols.Add(color);
                cols.Add(color);
                cols.Add(color);
                cols.Add(color);
            }
        }
    }
}
