/*
 * Fits a visual pivot and an optional box collider to the bounds edited on the sibling Boundable.
 * Refresh compares the current bounds size with referenceBounds to get a per-axis stretch, then
 * scales and places the pivot from the stored reference scale, rotation and offset. Save and Load
 * store only the bounds, so the pivot and collider change only when Refresh runs.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Boundable))]
public class GameElementBoundable : MonoBehaviour, IGameElementHelper 
{
	public Transform pivot; // Part of the element containing the collider and representing the visual part of the element
	public BoxCollider boxCollider;
	public float boxColliderOffset;
	[HideInInspector] public Bounds referenceBounds;
	[HideInInspector] public Vector3 referenceOffset;
	[HideInInspector] public Vector3 referenceScale;
	[HideInInspector] public Quaternion referenceRotation;
	
	private Boundable boundable;

	void Awake()
	{
		boundable = GetComponent<Boundable>();
		boundable.MovePivot = true;
	}

	public void Refresh()
	{	
		// Apply initial value based on setup
		Vector3 initialBounds = referenceBounds.size;
		Vector3 currentBounds = boundable.Bounds.size;
		// Per-axis stretch against the reference: a reference size of (2,1,1) with current bounds
		// of (4,1,1) gives (2,1,1). An axis whose reference size is near zero keeps a ratio of 1
		// instead of dividing by zero.
		Vector3 ratio = new Vector3(currentBounds.x / initialBounds.x, currentBounds.y / initialBounds.y, currentBounds.z / initialBounds.z);
		if (Mathf.Abs(initialBounds.x) < 0.0001f)
			ratio.x = 1f;
		if (Mathf.Abs(initialBounds.y) < 0.0001f)
			ratio.y = 1f;
		if (Mathf.Abs(initialBounds.z) < 0.0001f)
			ratio.z = 1f;

		// The ratio is turned into the pivot's reference orientation, and any sign the rotation
		// introduces is then dropped so the scale never becomes negative.
		Vector3 t = referenceRotation * ratio;

		if (t.x < 0)
			t.x = -t.x;
		if (t.y < 0)
			t.y = -t.y;
		if (t.z < 0)
			t.z = -t.z;
		
		pivot.transform.localScale = new Vector3(referenceScale.x * t.x, referenceScale.y * t.y, referenceScale.z * t.z);
		pivot.transform.localPosition  = boundable.Bounds.center + new Vector3(referenceOffset.x * ratio.x, referenceOffset.y * ratio.y, referenceOffset.z * ratio.z);

		if (boxCollider != null)
		{
			Vector3 isize = boundable.Bounds.size;
			Bounds b = boundable.Bounds;
			// The collider runs along the XY diagonal of the bounds: sizes of 3 by 4 give a length
			// of 5. It sits at half the X and Y size, faces along the diagonal, and is then pushed
			// along its own down axis by boxColliderOffset.
			Vector3 diff = b.max - b.min;
			diff.z = 0f;
			boxCollider.size = new Vector3(isize.z, 1f, diff.magnitude);
			boxCollider.transform.localPosition = new Vector3(isize.x, isize.y, 0f) * 0.5f;
			boxCollider.transform.localRotation = Quaternion.LookRotation(diff, Vector3.up);

			boxCollider.transform.localPosition += boxCollider.transform.localRotation * Vector3.down * boxColliderOffset;
		}
	}

	public void Save(SerializerHelper serializer)
	{
 		serializer.Save(ref boundable.Bounds);
	}

	public void Load(SerializerHelper serializer)
	{
		boundable.Bounds = serializer.LoadBounds();
	}
}
