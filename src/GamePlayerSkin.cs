/*
 * Drives a rigged character model's animation pose each frame. Awake caches the model's rest
 * positions, a focus point in the root's parent space, a shadow raycast mask, and per-character
 * eye or lid bones to pin. AnimationPlayer then calls OnLateUpdate, which blends the weights of
 * the active animation states. It uses them to shift the root, board and scooter so each clip's
 * reference point stays on the focus point, and reports blended movement through Moved. After that
 * it updates the ground shadow and restores the head scale and pinned bones. Outfit methods swap
 * material textures and attach prop prefabs to named bones, releasing the previous outfit first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GamePlayerSkin : MonoBehaviour
{
	public delegate void MoveHandler(GamePlayerSkin skin, Vector3 velocity);

	public Animation animation;
	public Transform handPivot;
	public Transform rootTransform;
	public Transform boardTransform;
	public Transform gamePivot;
	public Transform scooterTransform;
	public AnimationPlayer animationPlayer;
	public CharacterType characterType;
	public Vector3 rootLocalPosition;
	public Vector3 boardLocalPosition;
	public Vector3 gamePivotLocalPosition;
	public Transform Shadow;

	// fields
	private Transform headTransform;
	private Vector3 focusPoint;
	private Quaternion shadowLocalRotation;
	private bool dynamicShadow;
	private int shadowLayerMask;
	private Vector3 headScale;
	private float scaler;
	private bool scalerCalculated;
	public MoveHandler Moved;
	/// <summary>
	/// Rest local positions of the pinned bones, filled in Awake at the same indices as
	/// resetPositionTransforms; it stays null for characters with no pinned bones.
	/// </summary>
	private Vector3[] resetPositions;
	private Transform[] resetPositionTransforms;
	/// <summary>
	/// Only Rocky fills this; it has the same length as resetPositionTransforms, so one index
	/// serves both arrays.
	/// </summary>
	private Vector3[] resetScales;
	/// <summary>
	/// Frames left before the shadow hides after the raycast stops hitting; a hit resets it to 2.
	/// </summary>
	private int shadowFramesGone;
	public GameObject[] AccessoriesToHideWhenPlaying;
	public MaterialCollection materials;
	private Texture2D currentOutfitTexture;
	private List<GameObject> currentOutfitProps;
	private List<Texture2D> additionalOutfitTextures;
	
	// property handlers
	public bool DynamicShadow
	{
		get
		{
			return this.dynamicShadow;
		}
		set
		{
			// When dynamic shadows are turned off, the shadow returns to a fixed spot just above
			// the local origin with the rotation from Awake, and stays visible.
			this.dynamicShadow = value;
			if (!this.dynamicShadow)
			{
				Shadow.localPosition = new Vector3(0, 0.01f, 0);
				Shadow.localRotation = this.shadowLocalRotation;
				Shadow.gameObject.SetActive(true);
			}
		}
	}

	public float Scaler
	{
		get
		{
			// Computed once and cached, so later rescaling of the hierarchy is not picked up.
			if (!this.scalerCalculated)
			{
				this.scalerCalculated = true;
				this.scaler = 1.0f;
				Transform node = this.rootTransform;
				// Multiplies localScale.x of rootTransform and each ancestor below the topmost
				// one, since the loop stops at the node with no parent. Example: root 0.5 under a
				// parent at 2 under a top object gives 0.5 × 2 = 1.0, whatever the top object's
				// scale is.
				while (node.parent != null)
				{
					this.scaler *= node.localScale.x;
					node = node.parent;
				}
			}
			return this.scaler;
		}
	}
	
	// other methods
	private void Awake()
	{
		this.rootLocalPosition = this.rootTransform.localPosition;
		this.boardLocalPosition = this.boardTransform.localPosition;
		if (this.gamePivot != null)
		{
			this.gamePivotLocalPosition = this.gamePivot.localPosition;
		}
		this.scalerCalculated = false;
		// Expresses the grandparent's world position in the root parent's local space, which is
		// the same space as rootTransform.localPosition, so the offsets in OnLateUpdate can be
		// compared to it directly. This needs rootTransform to have a parent and a grandparent.
		this.focusPoint = this.rootTransform.parent.InverseTransformPoint(this.rootTransform.parent.parent.position);
		// From here on, every late update of the animation player runs this skin's pose
		// correction.
		animationPlayer.OnLateUpdate = this.OnLateUpdate;

		// Mask containing every layer except Player, GamePlayPickup and GamePlayTrigger, so the
		// shadow ray skips the character and gameplay pickups and triggers.
		this.shadowLayerMask = ~(1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("GamePlayPickup") | 1 << LayerMask.NameToLayer("GamePlayTrigger"));
		// The rotation must be captured before the DynamicShadow setter below, which restores it.
		this.shadowLocalRotation = this.Shadow.localRotation;
		this.DynamicShadow = false;

		// The head scale is set again every frame in OnLateUpdate, so headScale overrides any
		// scale the animation puts on this bone.
		this.headTransform = this.FindTransform(this.rootTransform, "Bip001 Head");
		switch (this.characterType)
		{
			case CharacterType.Pepe:
				this.headScale = new Vector3(1, 1, 1);
				break;
			case CharacterType.Kuro:
				this.resetPositionTransforms = new Transform[] { this.FindTransform(this.rootTransform, "R_Eye"),
                                                         this.FindTransform(this.rootTransform, "R_Low_Lid"),
                                                         this.FindTransform(this.rootTransform, "R_Top_Lid"),
                                                         this.FindTransform(this.rootTransform, "L_Eye"),
                                                         this.FindTransform(this.rootTransform, "L_Low_Lid"),
                                                         this.FindTransform(this.rootTransform, "L_Top_Lid") };
				this.resetPositions = new Vector3[this.resetPositionTransforms.Length];
				for (int i = 0; i < this.resetPositionTransforms.Length; i++)
				{
					this.resetPositions[i] = this.resetPositionTransforms[i].localPosition;
				}
				this.headScale = new Vector3(1.2f, 1.2f, 1.2f);
				break;
			case CharacterType.Ernie:
				this.resetPositionTransforms = new Transform[] { this.FindTransform(this.rootTransform, "R_Eye"),
                                                         this.FindTransform(this.rootTransform, "R_eyelid_bottom"),
                                                         this.FindTransform(this.rootTransform, "R_eyelid_top"),
                                                         this.FindTransform(this.rootTransform, "L_Eye"),
                                                         this.FindTransform(this.rootTransform, "L_eyelid_bottom"),
                                                         this.FindTransform(this.rootTransform, "L_eyelid_top") };
				this.resetPositions = new Vector3[this.resetPositionTransforms.Length];
				for (int i = 0; i < this.resetPositionTransforms.Length; i++)
				{
					this.resetPositions[i] = this.resetPositionTransforms[i].localPosition;
				}
				this.headScale = new Vector3(1, 1, 1);
				break;
			case CharacterType.Theo:
				this.headScale = new Vector3(1, 1, 1);
				break;
			case CharacterType.Lara:
                this.headScale = new Vector3(1, 1, 1);
				break;
			case CharacterType.Rocky:
				this.resetPositionTransforms = new Transform[] { this.FindTransform(this.rootTransform, "bottomEyelid_L_GEO"),
														 this.FindTransform(this.rootTransform, "bottomEyelid_R_GEO"),
														 this.FindTransform(this.rootTransform, "eye_L_GEO"),
														 this.FindTransform(this.rootTransform, "eye_R_GEO"),
														 this.FindTransform(this.rootTransform, "topEyelid_L_GEO"),
														 this.FindTransform(this.rootTransform, "topEyelid_R_GEO") };
				this.resetPositions = new Vector3[this.resetPositionTransforms.Length];
				this.resetScales = new Vector3[this.resetPositionTransforms.Length];
				for (int i = 0; i < this.resetPositionTransforms.Length; i++)
				{
					this.resetPositions[i] = this.resetPositionTransforms[i].localPosition;
					this.resetScales[i] = this.resetPositionTransforms[i].localScale;
				}
				this.headScale = new Vector3(1, 1, 1);
				break;
			default:
				this.headScale = new Vector3(1.2f, 1.2f, 1.2f);
				break;
		}

		this.currentOutfitProps = new List<GameObject>();
		// Takes only the first material's texture, so the first UnloadOutfit call releases that
		// initial texture. If there are no materials, the field stays null.
		for (int i = 0; i < this.materials.Materials.Length; i++)
		{
			this.currentOutfitTexture = (Texture2D)this.materials.Materials[i].mainTexture;
			break;
		}
	}

	public void ForceLateUpdate()
	{
		this.OnLateUpdate();
	}

	private void OnLateUpdate()
	{
		// combine position offsets
		float totalWeight = 0.0f;
		// States at or below 0.001 weight are ignored here and in both passes below, so nearly
		// faded clips have no effect on the result.
		for (int i = 0; i < animationPlayer.States.Count; i++)
		{
			AnimationPlayer.AnimState state = animationPlayer.States[i];
			if (state.State.weight <= 0.001f)
			{
				continue;
			}
			totalWeight += state.State.weight;
		}
		if (totalWeight > 0.0f)
		{
			// we're going to modify the original positions
			Vector3 rootPos = this.rootTransform.localPosition;
			Vector3 boardPos = this.boardTransform.localPosition;
			Vector3 scooterPos = (this.scooterTransform != null) ? this.scooterTransform.localPosition : Vector3.zero;
			// With no gamePivot, the focus point is used as the starting pivot value.
			Vector3 gamePivotPos = this.gamePivot == null ? this.focusPoint : this.gamePivot.localPosition;

			// calculate the coordinate offset to base our calculations on,
			// so that all positions are at their original positions
			totalWeight = 1.0f / totalWeight;
			for (int i = 0; i < animationPlayer.States.Count; i++)
			{
				AnimationPlayer.AnimState state = animationPlayer.States[i];
				if (state.State.weight <= 0.001f)
				{
					continue;
				}

				// adjust the coordinates
				Vector3 offset;
				// First pass: shifts each position by how far the clip's recorded reference point
				// (its game pivot, or the bip root) sits from this rig's rest position, weighted
				// by the state's share.
				if (state.Anim.hasGamePivot)
				{
					offset = (state.Anim.gamePivotDoesNotMove ? state.Anim.gamePivotPosition : this.gamePivotLocalPosition) - state.Anim.gamePivotPosition;
				}
				else
				{
					offset = this.rootLocalPosition - state.Anim.bipLocalPosition;
				}
				offset *= state.State.weight * totalWeight;
				rootPos += offset;
				boardPos += offset;
				gamePivotPos += offset;
				scooterPos += offset;
			}

			// apply the offsets
			bool anyPlayers = false;
			Vector3 totalMoveVelocity = new Vector3(0, 0, 0);
			// These snapshots are taken after the first pass, so each state's alignment offset
			// below is measured from the same corrected pose rather than from one already moved by
			// earlier states.
			Vector3 currentRootPosition = rootPos;
			Vector3 currentBoardPosition = boardPos;
			Vector3 currentGamePivotPosition = gamePivotPos;
			for (int i = 0; i < animationPlayer.States.Count; i++)
			{
				AnimationPlayer.AnimState state = animationPlayer.States[i];
				if (state.State.weight <= 0.001f)
				{
					continue;
				}
				Vector3 offset = new Vector3(0, 0, 0);
				// Second pass: each alignment moves a chosen point onto focusPoint. The Y variants
				// replace only the vertical part, either with the clip's recorded height
				// difference, the board's height, the game pivot's height, or no vertical shift at
				// all. An alignment not listed here adds no offset.
				switch (state.Anim.alignment)
				{
					case AnimationDatabase.Alignment.Bip:
						offset = this.focusPoint - currentRootPosition;
						break;
					case AnimationDatabase.Alignment.Board:
						offset = this.focusPoint - currentBoardPosition;
						break;
					case AnimationDatabase.Alignment.BipNoY:
						offset = this.focusPoint - currentRootPosition;
						offset.y = state.Anim.bipLocalPosition.y - this.rootLocalPosition.y;
						break;
					case AnimationDatabase.Alignment.GamePivot:
						offset = this.focusPoint - currentGamePivotPosition;
						break;
					case AnimationDatabase.Alignment.BipBoardY:
						offset = this.focusPoint - currentRootPosition;
						offset.y = this.focusPoint.y - currentBoardPosition.y;
						break;
					case AnimationDatabase.Alignment.BipGamePivotY:
						offset = this.focusPoint - currentRootPosition;
						if (this.gamePivot != null)
						{
							offset.y = this.focusPoint.y - this.gamePivot.localPosition.y;
						}
						else
						{
							offset.y = 0.0f;
						}
						break;
				}
				float weight = state.State.weight * totalWeight;
				offset *= weight;
				rootPos += offset;
				boardPos += offset;
				scooterPos += offset;

				// Only enabled states flagged to move the player add to the velocity, each
				// weighted by its normalized share.
				if (state.Anim.MovePlayer && state.Enabled)
				{
					totalMoveVelocity += state.Anim.GetVelocity(state.Time) * weight;
					anyPlayers = true;
				}
			}
			if (anyPlayers && this.Moved != null)
			{
				// The velocity is scaled by the hierarchy's X scale, turning clip units into the
				// scale the rig is shown at.
				this.Moved(this, totalMoveVelocity * this.Scaler);
			}
			this.rootTransform.localPosition = rootPos;
			this.boardTransform.localPosition = boardPos;
			if (this.scooterTransform != null)
			{
				this.scooterTransform.localPosition = scooterPos;
			}
		}
		// The steps below run even when no state has weight, so the shadow, head scale and pinned
		// bones are applied every frame.
		this.UpdateShadow();
		this.headTransform.localScale = this.headScale;

		// Writes the rest positions captured in Awake back to the eye and lid bones, undoing any
		// movement the animation gave them this frame.
		if (this.resetPositionTransforms != null)
		{
			for (int i = 0; i < this.resetPositionTransforms.Length; i++)
			{
				this.resetPositionTransforms[i].localPosition = this.resetPositions[i];
			}
		}

		if (this.resetScales != null)
		{
			for (int i = 0; i < this.resetPositionTransforms.Length; i++)
			{
				this.resetPositionTransforms[i].localScale = this.resetScales[i];
			}
		}
	}

	/// <summary>
	/// Depth-first search in child order over the descendants of t, but not t itself. It returns
	/// the first transform whose name matches exactly, or null if none does.
	/// </summary>
	private Transform FindTransform(Transform t, string name)
	{
		foreach (Transform node in t)
		{
			if (node.name == name)
			{
				return node;
			}
			Transform child = FindTransform(node, name);
			if (child != null)
			{
				return child;
			}
		}
		return null;
	}

	public void LoadAnimations(string databaseType = "Skateboard")
	{
		// Passes the database name and this skin's Animation component to the player.
		// GamePlayerSkinner calls this with "Skateboard" or "Scooter".
		this.animationPlayer.Initialize(databaseType, this.animation, false);
	}

    private void UpdateShadow()
    {
		if (Shadow == null)
		{
			return;
		}
		if (this.DynamicShadow == false)
		{
			return;
		}
        // Casts a ray from 0.2 above the object down to 3.8 below it, ignoring the layers in
        // shadowLayerMask.
        Vector3 start = this.transform.position + new Vector3(0, 0.2f, 0);
        Vector3 end = start + new Vector3(0, -4, 0);
        RaycastHit hit;
        if (Physics.Linecast(start, end, out hit, shadowLayerMask))
        {
            // Fades the shadow with drop distance: mult = 1 − distance / 4. Example: a hit 1 unit
            // below the start gives 0.75, so the alpha is 0.2625; hits farther down fade toward 0.
            float mult = 1.0f - (hit.point.y - start.y) / -4;
            mult = Mathf.Clamp01(mult);
            Shadow.renderer.material.color = new Color(0, 0, 0, mult * 0.35f);

            Vector3 dir = hit.normal;
            // The normal's Z part is dropped, so the shadow tilts only in the XY plane. It sits
            // 0.01 off the surface to avoid z-fighting and faces the surface.
            dir.z = 0;
            dir.Normalize();

            Shadow.gameObject.SetActive(true);
            Shadow.position = hit.point + dir * 0.01f;
            Shadow.rotation = Quaternion.LookRotation(-dir);
            shadowFramesGone = 2;
        }
        else
        {
            // After the ray stops hitting, the shadow stays at its last placement for two more
            // frames before hiding, which stops brief misses from making it flicker.
            if (shadowFramesGone > 0)
            {
                shadowFramesGone--;
            }
            else
            {
                Shadow.gameObject.SetActive(false);
            }
        }
    }

	public void UnloadOutfit()
	{
		// Textures are released with Resources.UnloadAsset and props are destroyed, so anything
		// that ApplyOutfit attached is gone after this call.
		if (this.currentOutfitTexture != null)
		{
			Resources.UnloadAsset(this.currentOutfitTexture);
			this.currentOutfitTexture = null;
		}

		if (this.additionalOutfitTextures != null)
		{
			for (int i = 0; i < this.additionalOutfitTextures.Count; i++)
			{
				Resources.UnloadAsset(this.additionalOutfitTextures[i]);
				this.additionalOutfitTextures[i] = null;
			}
			this.additionalOutfitTextures.Clear();
		}

		for (int i = 0; i < this.currentOutfitProps.Count; i++)
		{
			if (this.currentOutfitProps[i] != null)
			{
				GameObject.Destroy(this.currentOutfitProps[i]);
				this.currentOutfitProps[i] = null;
			}
		}
		this.currentOutfitProps.Clear();
	}

	public void ApplyOutfit(CharacterDefinition.Outfit outfit)
	{
		// Unloads first so the previous outfit's textures and props are released before new ones
		// load. A null outfit therefore just strips the current one.
		this.UnloadOutfit();
		if (outfit == null)
		{
			return;
		}

		// Loads "Outfits/<Visual>" and puts it on every main material. Additional material groups
		// load "Outfits/<Visual>_<ID>", one texture for each group.
		this.currentOutfitTexture = Resources.Load<Texture2D>("Outfits/" + outfit.Visual);
		for (int i = 0; i < this.materials.Materials.Length; i++)
		{
			this.materials.Materials[i].mainTexture = this.currentOutfitTexture;
		}

		if (this.materials.additionalMaterials != null && this.materials.additionalMaterials.Length > 0)
		{
			if (this.additionalOutfitTextures == null)
			{
				this.additionalOutfitTextures = new List<Texture2D>();
			}

			for (int i = 0; i < this.materials.additionalMaterials.Length; i++)
			{
				Texture2D currTexture = Resources.Load<Texture2D>("Outfits/" + outfit.Visual + "_" + this.materials.additionalMaterials[i].ID);
				this.additionalOutfitTextures.Add(currTexture);

				for (int j = 0; j < this.materials.additionalMaterials[i].Materials.Length; j++)
				{
					this.materials.additionalMaterials[i].Materials[j].mainTexture = currTexture;
				}

			}
		}

		OutfitPropDatabase outfitPropsDB = OutfitPropDatabase.GetDatabase();

		string[] outfitProps = outfitPropsDB.GetOutfitProps(outfit.Visual);
		if (outfitProps != null)
		{
			for (int i = 0; i < outfitProps.Length; i++)
			{
				// Each prop prefab is placed under the bone named by its OutfitProp.BoneAttach,
				// with its local transform reset so it sits exactly on the bone. It is tracked for
				// later destruction.
				GameObject outfitPropGO = (GameObject)Instantiate(Resources.Load<GameObject>("OutfitProps/" + outfitProps[i]));
				OutfitProp outfitProp = outfitPropGO.GetComponent<OutfitProp>();
				outfitPropGO.transform.parent = this.FindTransform(this.rootTransform, outfitProp.BoneAttach);
				outfitPropGO.transform.localPosition = Vector3.zero;
				outfitPropGO.transform.localRotation = Quaternion.identity;
				outfitPropGO.transform.localScale = Vector3.one;
				this.currentOutfitProps.Add(outfitPropGO);
			}
		}
	}

	public void GameStarted()
	{
	}

	public void MenuStarted()
	{
	}

	public void CenterAroundGamePivot()
	{
		// Moves the root and board so that gamePivot lands on the focus point. This needs
		// gamePivot to be assigned.
		Vector3 offset = this.focusPoint - this.gamePivot.localPosition;
		this.rootTransform.localPosition += offset;
		this.boardTransform.localPosition += offset;
	}
}
