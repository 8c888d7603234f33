// Stand-in for NGUI's UIAtlas: a material whose texture holds named sprites with outer and inner rects.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public enum Coordinates
	{
		Pixels,
		TexCoords,
	}

	[Serializable]
	public class Sprite
	{
		public string name;
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();
	[SerializeField] Coordinates mCoordinates = Coordinates.Pixels;
	[SerializeField] float mPixelSize = 1f;
	public int IntentedWidth;
	public int IntentedHeight;

	public Texture texture { get { return material != null ? material.mainTexture : null; } }

	public Coordinates coordinates { get { return mCoordinates; } }

	public float pixelSize { get { return mPixelSize; } }

	public Sprite GetSprite(string name)
	{
		for (int i = 0; i < sprites.Count; ++i)
		{
			if (sprites[i] != null && sprites[i].name == name)
			{
				return sprites[i];
			}
		}
		return null;
	}
}
