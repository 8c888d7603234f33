using UnityEngine;

/// <summary>
/// A quad that shows one texture tinted by color, through its renderer's material.
/// </summary>
public class TextureQuad : MonoBehaviour
{
	private Texture texture;
	private Color tint = Color.white;

	void Awake()
	{
		if (GetComponent<MeshRenderer>() == null)
		{
			gameObject.AddComponent<MeshFilter>();
			gameObject.AddComponent<MeshRenderer>();
		}
	}

	public Texture Texture
	{
		get { return texture; }
	}

	public Color color
	{
		get { return tint; }
		set
		{
			tint = value;
			if (renderer != null && renderer.material != null)
			{
				renderer.material.color = value;
			}
		}
	}

	/// <summary>
	/// Null clears the texture.
	/// </summary>
	public void SetTexture(Texture newTexture)
	{
		texture = newTexture;
		if (renderer != null && renderer.material != null)
		{
			renderer.material.mainTexture = newTexture;
		}
	}
}
