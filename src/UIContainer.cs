using UnityEngine;

/// <summary>
/// A rectangle of size centred on its transform. When layoutChildren is set, a change of size moves
/// and stretches the child containers and sprite containers by their anchors.
/// </summary>
public class UIContainer : MonoBehaviour
{
	public Vector2 size;

	public HorizontalAnchor HorizontalAnchor;
	public VerticalAnchor VerticalAnchor;

	public bool layoutChildren;

	private Vector2 laidOutSize;
	private bool hasLaidOutSize;

	protected virtual void Awake()
	{
		RememberSize();
	}

	public virtual void SetSizeAndDoLayout(Vector2 newSize)
	{
		RememberSize();
		size = newSize;
		DoLayout();
	}

	/// <summary>
	/// Applies the change of size since the last layout to the children. Without layoutChildren
	/// the children stay where they are.
	/// </summary>
	public void DoLayout()
	{
		RememberSize();
		Vector2 oldSize = laidOutSize;
		laidOutSize = size;

		if (!layoutChildren || oldSize == size)
		{
			return;
		}

		foreach (Transform child in transform)
		{
			UIContainer container = child.GetComponent<UIContainer>();
			if (container != null)
			{
				Vector2 childSize = container.size;
				child.localPosition = Anchor(child.localPosition, ref childSize, container.HorizontalAnchor, container.VerticalAnchor, oldSize);
				if (childSize != container.size)
				{
					container.SetSizeAndDoLayout(childSize);
				}
				continue;
			}

			UISpriteContainer sprite = child.GetComponent<UISpriteContainer>();
			if (sprite != null)
			{
				Vector3 scale = child.localScale;
				Vector2 spriteSize = new Vector2(scale.x, scale.y);
				child.localPosition = Anchor(child.localPosition, ref spriteSize, sprite.HorizontalAnchor, sprite.VerticalAnchor, oldSize);
				if (sprite.Square)
				{
					spriteSize.x = spriteSize.y = Mathf.Min(spriteSize.x, spriteSize.y);
				}
				else if (sprite.MaintainAspect && scale.x != 0 && scale.y != 0)
				{
					float factor = Mathf.Min(spriteSize.x / scale.x, spriteSize.y / scale.y);
					spriteSize = new Vector2(scale.x * factor, scale.y * factor);
				}
				child.localScale = new Vector3(spriteSize.x, spriteSize.y, scale.z);
			}
		}
	}

	/// <summary>
	/// Left/Right/Top/Bottom keep the distance to that edge; the two-sided anchors keep both
	/// distances and so stretch; Relative keeps the position as a share of the height.
	/// </summary>
	Vector3 Anchor(Vector3 position, ref Vector2 childSize, HorizontalAnchor horizontal, VerticalAnchor vertical, Vector2 oldSize)
	{
		Vector2 delta = size - oldSize;

		switch (horizontal)
		{
		case HorizontalAnchor.Left:
			position.x -= delta.x * 0.5f;
			break;
		case HorizontalAnchor.Right:
			position.x += delta.x * 0.5f;
			break;
		case HorizontalAnchor.LeftAndRight:
			childSize.x += delta.x;
			break;
		}

		switch (vertical)
		{
		case VerticalAnchor.Top:
			position.y += delta.y * 0.5f;
			break;
		case VerticalAnchor.Bottom:
			position.y -= delta.y * 0.5f;
			break;
		case VerticalAnchor.TopAndBottom:
			childSize.y += delta.y;
			break;
		case VerticalAnchor.Relative:
			if (oldSize.y != 0)
			{
				position.y *= size.y / oldSize.y;
			}
			break;
		}

		return position;
	}

	public Vector2 ScreenToContainerCoords(Vector3 screenPosition)
	{
		UICamera uiCamera = UICamera.FindCameraForLayer(gameObject.layer);
		Camera cam = uiCamera != null ? uiCamera.cachedCamera : null;
		if (cam == null)
		{
			return screenPosition;
		}

		Vector3 local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(screenPosition));
		return new Vector2(local.x, local.y);
	}

	/// <summary>
	/// The first size seen is the one the children were placed for; an axis still without size
	/// takes the current one.
	/// </summary>
	void RememberSize()
	{
		if (!hasLaidOutSize)
		{
			hasLaidOutSize = true;
			laidOutSize = size;
		}
		if (laidOutSize.x <= 0)
		{
			laidOutSize.x = size.x;
		}
		if (laidOutSize.y <= 0)
		{
			laidOutSize.y = size.y;
		}
	}
}
