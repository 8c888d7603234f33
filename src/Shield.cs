/*
 * Shield powerup: Started ends any other Shield and hooks player hits, which are then zeroed and
 * shown with a shockwave and a glow flash. Logic counts down the database duration, keeps the
 * shield pivot on the player, fades the glow and steps a scale animation fiber, then bombs nearby
 * enemies and plays a shockwave when time is up.
 */
using UnityEngine;
using System.Collections;

public class Shield : Powerup
{

	public Transform pivot;
	public new Renderer renderer;

	public Transform scaler;
	public AnimationCurve appearCurve;
	public AnimationCurve aboutToWearOffCurve;
	public GameObject abilityEffectPivot;

	/// <summary>
	/// Alpha of the shield tint; set to 1 on a hit and faded each frame by Logic.
	/// </summary>
	float glow;

	protected override void Started()
	{
		for (int i=0; i<player.ActivePowerups.Count; ++i)
		{
			Powerup powerup = player.ActivePowerups[i];
			
			if (powerup is Shield) {
				powerup.End();
			}
		}
				
		player.OnHit += HandlePlayerOnHit;
		
		game.Director.Sounds.powerupShieldCollect.Play();
				
		game.Director.GameEventManager.FireEvent(GameEventType.PickupShield);

		game.Session.NotifyPowerupPickedUp(PowerupType.Shield, game);

		glow = 0.0f;

		abilityEffectPivot.SetActive(game.IsSpecialAbilityActive(SpecialAbility.BoostShield));
	}
	
	protected override void Ended()
	{
		player.OnHit -= HandlePlayerOnHit;

		abilityEffectPivot.SetActive(false);
	}

	void HandlePlayerOnHit (GamePlayer player, GamePlayer.HitInfo hitInfo)
	{
		ParticleSystem particle = game.Director.ParticleEffects.shockwaveShield.Play(game.Player.transform.position, true);
		
		if (particle != null) 
		{
			particle.transform.parent = player.transform;
			particle.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		}
		
		hitInfo.Damage = 0;

		glow = 1;
	}
	
	protected override IEnumerator Logic ()
	{
		float timer = game.Director.characterDatabase.GetPowerupValue(PowerupType.Shield, game);
		
		// renderer.material gives this renderer its own material instance, so the tint changes
		// affect only this shield.
		var material = renderer.material;
		
		Fibers.Fiber fiber = new Fibers.Fiber(Animate(timer), Fibers.FiberBucket.Manual);

		while (timer > 0.0f)
		{
			timer -= Time.deltaTime;

			pivot.position = player.transform.position;

			// Fades per frame rather than per second; after 60 frames the glow is about 0.05.
			glow *= 0.95f;
			material.SetColor("_TintColor", new Color(1, 1, 1, glow));

			fiber.Step();

			yield return null;
		}

		// Runs once when the timer expires, with 8 as the second argument.
		BombLogic bomb = new BombLogic(game);
		bomb.BombEnemies(player.transform.position, 8);

		ParticleSystem p = game.Director.ParticleEffects.shockwave.Play(player.transform.position, true);
		if (p != null) {
			p.transform.parent = player.transform;
		}
	}

	public override void SkateDistanceChanged(int delta)
	{
		game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithShield, delta);
	}

	/// <summary>
	/// Timeline totalling the timer: 0.5 s hidden, 0.3 s appear, a wait of timer minus 1.8 s, then
	/// a 1 s wear-off curve; with a 10 s timer the middle wait is 8.2 s.
	/// </summary>
	IEnumerator Animate(float timer)
	{
		scaler.localScale = Vector3.zero;

		yield return FiberHelper.Wait(0.5f);

		yield return FiberAnimations.ScaleTransform(scaler, Vector3.one * 0.0f, Vector3.one * 1.0f, appearCurve, 0.3f);

		yield return FiberHelper.Wait(timer - 0.5f - 0.3f - 1.0f);

		yield return FiberAnimations.ScaleTransform(scaler, Vector3.one * 0.0f, Vector3.one * 1.0f, aboutToWearOffCurve, 1.0f);
	}
} 
