using UnityEngine;

public static class UIUtility
{
	/// <summary>
	/// Keeps the height and widens or narrows the width to the aspect of the screen less
	/// heightAdjust pixels.
	/// </summary>
	public static Vector2 AdjustWidthForScreenAspect(Vector2 size, int heightAdjust)
	{
		return new Vector2(size.y * ScreenAspect(heightAdjust), size.y);
	}

	/// <summary>
	/// Keeps the width and fits the height to the aspect of the screen less heightAdjust pixels.
	/// </summary>
	public static Vector2 AdjustHeightForScreenAspect(Vector2 size, int heightAdjust)
	{
		return new Vector2(size.x, size.x / ScreenAspect(heightAdjust));
	}

	public static void SetGameObjectLayerRecursively(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		foreach (Transform child in root)
		{
			SetGameObjectLayerRecursively(child, layer);
		}
	}

	public static void SetLightsCullingMaskRecursively(Transform root, int mask)
	{
		// Looked up by name: the engine here may have no light type.
		foreach (Behaviour behaviour in root.GetComponentsInChildren<Behaviour>(true))
		{
			if (behaviour.GetType().Name == "Light")
			{
				behaviour.GetType().GetProperty("cullingMask").SetValue(behaviour, mask, null);
			}
		}
	}

	static float ScreenAspect(int heightAdjust)
	{
		return (float)Screen.width / Mathf.Max(1, Screen.height - heightAdjust);
	}
}
