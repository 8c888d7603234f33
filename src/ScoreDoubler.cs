/*
 * Doubles the session score multiplier for a database-given time: Started ends any other
 * ScoreDoubler, multiplies by 2 and attaches its effect, Logic just waits, and Ended divides by 2
 * again.
 */
using UnityEngine;
using System.Collections;

public class ScoreDoubler : Powerup
{	
	public Transform pivot;
	public ParticleSystem particleEffect;
	public GameObject abilityEffectPivot;

	protected override void Started()
	{
		// Ending an earlier doubler runs its Ended first, so the multiplier goes 2 to 1 and back
		// to 2 rather than to 4.
		for (int i=0; i<player.ActivePowerups.Count; ++i)
		{
			Powerup powerup = player.ActivePowerups[i];
			
			if (powerup is ScoreDoubler) {
				powerup.End();
			}
		}
		
		// Paired with the division in Ended: a multiplier of 1 becomes 2 and returns to 1.
		game.Session.ScoreMultiplier *= 2;
		        
		particleEffect.Play();

		pivot.parent = player.skinner.skin.rootTransform;
		pivot.localPosition = Vector3.zero;
		
		game.Director.Sounds.powerupScoredoublerCollect.Play();

		game.Director.GameEventManager.FireEvent(GameEventType.PickupScoreDoubler);

		game.Session.NotifyPowerupPickedUp(PowerupType.Score2x, game);

		abilityEffectPivot.SetActive(game.IsSpecialAbilityActive(SpecialAbility.BoostScore2x));
	}
	
	protected override void Ended()
	{		
		game.Session.ScoreMultiplier /= 2;
		particleEffect.Stop();

		pivot.parent = transform;

		abilityEffectPivot.SetActive(false);
	}
	
	protected override IEnumerator Logic ()
	{
		float timer = game.Director.characterDatabase.GetPowerupValue(PowerupType.Score2x, game);
		
		// The fiber ends after the wait, so this powerup's duration is exactly the database value.
		yield return new Fibers.Fiber.Wait(timer);
	}

	public override void SkateDistanceChanged(int delta)
	{
		game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithScoreDoubler, delta);
	}
} 
