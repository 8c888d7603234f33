// Stand-in for NGUI's NGUIMath: rect conversions between pixels and texture coordinates, and widget bounds.
using UnityEngine;

public static class NGUIMath
{
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0)
		{
			return rect;
		}
		// Y is divided straight through, so the rect keeps its top-down rows. NGUI's
		// ConvertToTexCoords flips y, giving 1 - yMax/height and 1 - yMin/height.
		return new Rect(rect.x / width, rect.y / height, rect.width / width, rect.height / height);
	}

	public static Rect ConvertToPixels(Rect rect, int width, int height, bool round)
	{
		float xMin = rect.xMin * width;
		float xMax = rect.xMax * width;
		float yMin = rect.yMin * height;
		float yMax = rect.yMax * height;
		if (round)
		{
			xMin = Mathf.RoundToInt(xMin);
			xMax = Mathf.RoundToInt(xMax);
			yMin = Mathf.RoundToInt(yMin);
			yMax = Mathf.RoundToInt(yMax);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(trans.position, Vector3.zero);
		}
		bool first = true;
		Bounds b = new Bounds();
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			int p = (int)w.pivot;
			float left = -(p % 3) * 0.5f * size.x;
			float top = (p / 3) * 0.5f * size.y;
			Transform t = w.cachedTransform;
			Vector3[] corners =
			{
				t.TransformPoint(new Vector3(left, top, 0f)),
				t.TransformPoint(new Vector3(left + size.x, top, 0f)),
				t.TransformPoint(new Vector3(left, top - size.y, 0f)),
				t.TransformPoint(new Vector3(left + size.x, top - size.y, 0f)),
			};
			foreach (Vector3 c in corners)
			{
				if (first)
				{
					b = new Bounds(c, Vector3.zero);
					first = false;
				}
				else
				{
					b.Encapsulate(c);
				}
			}
		}
		return b;
	}
}
