/*
 * A passive boost whose Logic idles forever, so its effect lives in player event handlers. Each
 * Cloud powerup used turns on the trail and doubles the score multiplier until that powerup ends.
 * Entering or leaving a rainbow collider toggles grinding on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RainbowAbility : BoostBehaviour
{
	/// <summary>
	/// Ids of rainbow colliders the player is currently inside, so Ended can switch grinding off
	/// for each one still held.
	/// </summary>
	HashSet<int> rainbowCollisions;
	
	protected override void Started()
	{
		player.PowerupUsed += HandlePowerupUsed;
		player.RainbowHit += HandleRainbowHit;
		rainbowCollisions = new HashSet<int>();
	}
	
	protected override void Ended()
	{
		player.PowerupUsed -= HandlePowerupUsed;
		player.RainbowHit -= HandleRainbowHit;
		foreach (int id in rainbowCollisions)
		{
			player.SetGrinding(id, false);
		}
	}
	
	void HandlePowerupUsed (GamePlayer player, Powerup powerup)
	{
		if (powerup.powerupType != PowerupType.Cloud)
		{
			return;
		}
		game.Player.trailEffect.TurnOn();
		powerup.OnEnded += HandleEnded;
		// HandleEnded halves the multiplier again when this powerup ends, undoing this doubling.
		game.Session.ScoreMultiplier *= 2;
	}
	
	void HandleEnded (Powerup powerUp)
	{
		powerUp.OnEnded -= HandleEnded;
		game.Player.trailEffect.TurnOff();
		game.Session.ScoreMultiplier /= 2;
	}

	void HandleRainbowHit (GamePlayer player, int colliderID, bool enter)
	{
		if (enter)
		{
			rainbowCollisions.Add(colliderID);
			player.SetGrinding(colliderID, true);
		}
		else
		{
			rainbowCollisions.Remove(colliderID);
			player.SetGrinding(colliderID, false);
		}
	}
	
	protected override IEnumerator Logic()
	{
		while(true)
		{
			yield return null;
		}
	}
}
