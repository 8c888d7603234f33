/*
 * Grind rail whose mesh parts and capsule collider are laid out from the bounds on a Boundable.
 * Refresh, run when the prefab is created, flattens the bounds to z = 0 and sizes the pivot,
 * collider, cylinder, end caps and legs from them. Entering and leaving the trigger toggle the
 * player's grinding under this rail's instance ID and raise OnGrinding with true or false.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Rail : GameElementTraits 
{
	public Boundable boundable;
	
	public Transform Pivot;
	public CapsuleCollider collider;
	
	public Transform cylinder;
	public Transform leftEnd;
	public Transform rightEnd;
	public Transform leftLeg;
	public Transform rightLeg;

	public float cylinderRadius = 0.1f;
	
	private Game game;
	private Fibers.Fiber grindFiber;
	
	public event Action<Rail, bool> OnGrinding;

	public override void PrefabCreated()
	{
		Refresh();
	}
	
	public override void HandleDrawGizmo()
	{
		base.HandleDrawGizmo();
		
		if (boundable != null)
		{
			boundable.DrawGizmos();
		}
	}

	public override void HandleDrawGizmoSelected()
	{
		base.HandleDrawGizmoSelected();

		if (boundable != null)
		{
			boundable.DrawGizmosSelected();
		}
	}
	
	private void Refresh()
	{
		if (boundable == null)
		{
			return;
		}
		
		Vector3 offset = boundable.Bounds.center;
		// Writes the flattened center back into the bounds, so later saves keep the rail at z = 0.
		offset.z = 0f;
		boundable.Bounds.center = offset;
		Vector3 size = boundable.Bounds.size;
		
		Pivot.transform.localPosition = offset;
		Pivot.localScale = size;
		
		if (collider != null)
		{
			// Capsule height takes the rail's X length and its radius half the Y size.
			collider.height = size.x;
			collider.radius = size.y * 0.5f;
			collider.center = offset;
		}
		
		Bounds bounds = boundable.Bounds;
		
		cylinder.localPosition = offset;
		// The cylinder's Y scale is half the rail's X length: a 4-unit rail gets a Y scale of 2.
		cylinder.localScale = new Vector3(cylinderRadius, bounds.size.x * 0.5f, cylinderRadius);
		leftEnd.localPosition = new Vector3(bounds.min.x, bounds.center.y, 0f);
		rightEnd.localPosition = new Vector3(bounds.max.x, bounds.center.y, 0f);
		
		// Leg stretch is the half-height over 0.25: bounds 1 unit high give extents 0.5 and a leg
		// Y scale of 2. The value need not be whole.
		float numLegs = bounds.extents.y / 0.25f;
		Vector3 legScale = new Vector3(1f, numLegs, 1f);
		leftLeg.localScale = legScale;
		rightLeg.localScale = legScale;
	}
	
	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;
	}

	private void Enter(Collider collider)
	{
		if (game == null) return;
		
		// The instance ID identifies this rail to SetGrinding, so Enter and Exit from the same
		// rail pair up.
		game.Player.SetGrinding(GetInstanceID(), true);

		if (OnGrinding != null)
		{
			OnGrinding(this, true);
		}
	}
	
	private void Exit(Collider collider)
	{
		if (game == null) return;
		
		game.Player.SetGrinding(GetInstanceID(), false);

		if (OnGrinding != null)
		{
			OnGrinding(this, false);
		}
	}

	public override void Load(SerializerHelper serializer)
	{
		// Only the bounds are restored; the layout follows only when Refresh runs.
		if (boundable != null)
		{
			boundable.Bounds = serializer.LoadBounds();
		}
	}
}
