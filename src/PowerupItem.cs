/*
 * Pickup that grants a powerup when touched. GameEntered picks the GUID: the editor-set one when
 * SpecificPowerup is on, otherwise a guaranteed pickup from user settings, otherwise a random one.
 * It hides the whole item for powerups at level 0 or rockets while the player flies, and shows
 * only the icon pivot of the matching type. PickUp acts once per entry: it hides the visual
 * through a short fiber, applies the powerup and clears any guaranteed pickup of that type.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PowerupItem : GameElementTraits 
{
	[Serializable]
	public class Pivot
	{
		public PowerupType powerupType;
		public GameObject gameObject;
	}

	public ParticleSystem pickupEffect;
	public Transform pivot;
	public Pivot[] pivots;

	private bool isPickedup;
	private Fibers.Fiber pickupFiber;
	private Game game;
	private bool specificPowerup = false;
	private string powerupGUID = String.Empty;

	[ShowInPrefab(false)]
	public string PowerupGUID
	{
		get { return powerupGUID; }
		set { powerupGUID = value; }
	}

	[ShowInPrefab(false)]
	public bool SpecificPowerup
	{
		get { return specificPowerup; }
		set { specificPowerup = value; }
	}

	public bool IsPickedUp
	{
		get { return isPickedup; }
	}

	public override void HandleDrawGizmo()
	{
		Gizmos.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		Gizmos.DrawCube(transform.position, new Vector3(0.3f, 0.3f, 0.001f));
	}
	
	public override void HandleDrawGizmoSelected()
	{
		Gizmos.color = new Color(1f, 1f, 1f, 0.6f);
		Gizmos.DrawWireCube(transform.position + new Vector3(0f, 0f, 0.3f), new Vector3(0.3f, 0.3f, 0.001f));
	}
	
	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;
		
		isPickedup = false;
		
		pivot.gameObject.SetActive(true);

		if (!specificPowerup)
		{
			PowerupType requiredPowerupType;
			if (game.Director.UserSettings.Powerups.TryGetGuaranteedPickup(out requiredPowerupType))
			{
				powerupGUID = game.Powerups.GetPowerupGUIDFromType(requiredPowerupType);
			}
			else
			{
				powerupGUID = game.Powerups.GetRandomPowerup();
			}
		}
		
		Powerup currentPowerup = game.Powerups.GetPowerupFromID(powerupGUID);

		// The level and flying checks are skipped only for an editor-set Cloud powerup; every
		// random or guaranteed choice, Cloud included, goes through them.
		if (!specificPowerup || currentPowerup.powerupType != PowerupType.Cloud)
		{
			if (game.Director.UserSettings.Powerups.GetPowerupLevel(currentPowerup.powerupType) <= 0)
			{
				gameObject.SetActive(false);
			}
			else if (currentPowerup.powerupType == PowerupType.Rocket && game.Player.IsFlying)
			{
				gameObject.SetActive(false);
			}
		}
		
		UpdateIcon(game.Powerups);
	}
	
	private void UpdateIcon(PowerupDatabase database)
	{
		Powerup powerup = database.GetPowerupFromID(powerupGUID);

		for (int i = 0, n = pivots.Length; i < n; i++)
		{
			// Each icon is active only when its type matches; an unknown GUID, giving a null
			// powerup, hides them all.
			pivots[i].gameObject.SetActive(powerup != null && powerup.powerupType == pivots[i].powerupType);
		}
	}
	
	public override void GameExited(Game game)
	{
	}
	
	public override void GameUpdated()
	{
		if (pickupFiber != null)
		{
			pickupFiber.Step();
		}
	}
	
	private void OnTriggerEnter(Collider collider)
	{
		// game is set in GameEntered; triggers before that are ignored.
		if (game == null) return;
		PickUp();
	}
	
	public void PickUp()
	{
		if (isPickedup)
		{
			return;
		}
		
		isPickedup = true;
		
		pickupFiber = new Fibers.Fiber(this.PickupLogic(), Fibers.FiberBucket.Manual);
		// The first Step runs PickupLogic up to its wait, so the visual hides and the effect plays
		// in the pickup frame instead of the next GameUpdated.
		pickupFiber.Step();
		
		game.UsePowerup(powerupGUID, game.Player);
		
		Powerup powerup = game.Powerups.GetPowerupFromID (powerupGUID);
		game.Director.UserSettings.Powerups.RemoveGuaranteedPickup (powerup.powerupType);
	}
	
	private IEnumerator PickupLogic()
	{
		pivot.gameObject.SetActive(false);
		pickupEffect.Play();

		// Keeps the fiber alive for 1 s; nothing follows the wait.
		yield return new Fibers.Fiber.Wait(1f);
	}
	
	public override void Load(SerializerHelper serializer)
	{
		PowerupDatabase powerups = PowerupDatabase.GetDatabase();
		// The powerup is saved as a database index and turned back into a GUID; the next int is
		// the flag, true only when it equals 1.
		powerupGUID = powerups.IndexToGUID(serializer.LoadInt());
		specificPowerup = (serializer.LoadInt() == 1);
	}
}
