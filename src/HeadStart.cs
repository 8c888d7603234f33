/*
 * A boost that acts from its start. It makes the player immune to hits, flies them toward a point
 * tied to the camera, collects coins and explodes enemies just ahead. It sets the run speed from
 * speedCurve over five seconds. When the flight ends it bombs enemies within radius 9, and Ended
 * undoes the global changes, including the session's time scale reference distance.
 */
using UnityEngine;
using System.Collections;

public class HeadStart : BoostBehaviour
{
	public Transform jetEngine;
	public ParticleSystem particleEffect;
	public AnimationCurve speedCurve;
	private MagnetLogic magnet;
	private FlyLogic flyLogic;
	private ExplodeEnemiesLogic explodeEnemies;
	private AudioSource rocketSoundLoop;
	
	protected override void Started()
	{
		game.Director.GameEventManager.FireEvent(GameEventType.UseHeadstart);
		magnet = new MagnetLogic(game, 3, 40);
		flyLogic = new FlyLogic(game, player);
		explodeEnemies = new ExplodeEnemiesLogic(game);
		
		game.Player.OnHit += OnGamePlayerOnHit;

		game.Director.Sounds.powerupRocketCollect.Play();
		if (rocketSoundLoop == null)
		{
			rocketSoundLoop = game.Director.Sounds.powerupRocketLoop.Play();
		}

		game.Director.Sounds.boostHeadstart.Play();
		game.Player.CanCollectSuperSkateLetters = false;
	}
	
	protected override void Ended()
	{
		if (rocketSoundLoop != null)
		{
			GameObject.Destroy(rocketSoundLoop.gameObject);
			rocketSoundLoop = null;
		}
		
		Coin.ParticleEffectEvery = 0.05f;
		game.MovementMultiplier = 1.0f;
		game.Player.OnHit -= OnGamePlayerOnHit;
		flyLogic.End();
		game.Session.TimeScaleReferenceDistance = game.Session.SkateDistance;
		game.Player.CanCollectSuperSkateLetters = true;
	}
	
	private void OnGamePlayerOnHit(GamePlayer player, GamePlayer.HitInfo hitInfo)
	{
		hitInfo.Damage = 0;
	}
	
	protected override IEnumerator Logic()
	{
		float duration = 5;
		float timer = 0;
		flyLogic.Begin(player.transform.position, timer, true, true);

		for(;;)
		{
			Coin.ParticleEffectEvery = 4.35f;
			// The curve is sampled on 0 to 1: at timer 2.5 of a duration of 5 it is read at 0.5,
			// and after 5 seconds it stays at its value for 1.
			game.MovementMultiplier = speedCurve.Evaluate(Mathf.Clamp01(timer / duration));
			
			Vector3 wantedPlayerPosition = game.gameCamera.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0, 1, 0));
			flyLogic.FlyTowards(wantedPlayerPosition);
			
			Vector3 attractPoint = player.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0, 0.5f, 0));
			
			magnet.FindCoins(attractPoint);
			// Coins are interpolated using the current movement multiplier as the speed factor.
			magnet.InterpolateCoins(attractPoint, game.MovementMultiplier);
			explodeEnemies.ExplodeEnemies(attractPoint + new Vector3(2.5f, 0, 0));
			
			// The flight continues past 5 seconds until the player is above ground.
			if (timer > duration && flyLogic.IsAboveGround())
				break;

			timer += Time.deltaTime;
			yield return null;
		}
		BombLogic bombLogic = new BombLogic(game);
		bombLogic.BombEnemies(player.transform.position, 9f);
	}
}
