/*
 * A boost that stays dormant until the run would end, then cancels that game over once and flies
 * the player forward. OnGameOver sets the flag that lets Logic leave its wait loop. Logic then
 * raises speed, pulls in coins and explodes enemies for about 4.3 seconds. After that it bombs
 * nearby enemies and locks controls until the player lands, and Ended restores the globals it
 * changed.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public class FinalBlast : BoostBehaviour
{
	public Transform jetEngine;
	public ParticleSystem particleEffect;
	private MagnetLogic magnet;
	private FlyLogic flyLogic;
	private ExplodeEnemiesLogic explodeEnemies;
	private AudioSource rocketSoundLoop;
	
	private bool gameOverReached;
	private bool isActivated;
	
	public bool IsActivated
	{
		get { return isActivated; }
	}
	
	protected override void Started()
	{
		magnet = new MagnetLogic(game, 3, 40);
		flyLogic = new FlyLogic(game, player);
		explodeEnemies = new ExplodeEnemiesLogic(game);
		
		gameOverReached = false;
		
		isActivated = false;
		
		game.Director.GameEventManager.FireEvent(GameEventType.FinalBlastActivated);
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
	
		game.Player.StandingStillDisabled = false;
		game.Player.CanCollectSuperSkateLetters = true;
		flyLogic.End();
	}
	
	private void OnGamePlayerOnHit(GamePlayer player, GamePlayer.HitInfo hitInfo)
	{
		hitInfo.Damage = 0;
	}
	
	/// <summary>
	/// Acts only the first time, and only if no earlier handler already cancelled. From then on
	/// hits deal no damage and standing still is disabled.
	/// </summary>
	public override void OnGameOver(ref bool cancelGameover)
	{
		if (gameOverReached)
		{
			return;
		}
		if (cancelGameover)
		{
			return;
		}
		
		cancelGameover = true;
		
		gameOverReached = true;
		
		player.StandingStillDisabled = true;
		game.Player.OnHit += OnGamePlayerOnHit;
	}
	
	protected override IEnumerator Logic()
	{
		while (!gameOverReached)
		{
			yield return null;
		}
		yield return null;
		
		game.Player.CanCollectSuperSkateLetters = false;
		isActivated = true;
		
		game.Director.Sounds.boostFinalBlast.Play();
		game.Director.GameEventManager.FireEvent(GameEventType.UseFinalBlast);
		float timer = 4.3f;
		flyLogic.Begin(player.transform.position, timer, true, true);
		game.Director.Sounds.powerupRocketCollect.Play();
		if (rocketSoundLoop == null)
		{
			rocketSoundLoop = game.Director.Sounds.powerupRocketLoop.Play();
		}

		for(;;)
		{
			Coin.ParticleEffectEvery = 4.35f;
			// Each frame MovementMultiplier moves toward 3 by a fraction of the remaining gap; at
			// 1.0 with deltaTime 0.02 it becomes 1.04.
			game.MovementMultiplier = Mathf.Lerp(game.MovementMultiplier, 3, Time.deltaTime);
			
			Vector3 wantedPlayerPosition = game.gameCamera.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0, 1, 0));
			flyLogic.FlyTowards(wantedPlayerPosition);
			
			Vector3 attractPoint = player.transform.localToWorldMatrix.MultiplyPoint(new Vector3(0, 0.5f, 0));
			
			magnet.FindCoins(attractPoint);
			magnet.Magnetize(attractPoint, 80.0f);
			explodeEnemies.ExplodeEnemies(attractPoint + new Vector3(2.5f, 0, 0));
			
			// The flight ends only after the 4.3 second timer has run out and the player is above
			// ground, so it can last longer than the timer.
			if (timer < 0.0f && flyLogic.IsAboveGround())
				break;
		
			timer -= Time.deltaTime;
			yield return null;
		}
		
		flyLogic.End();
		BombLogic bombLogic = new BombLogic(game);
		bombLogic.BombEnemies(player.transform.position, 9f);
		
		// Controls come back even if the fiber is terminated during the landing wait below.
		yield return new Fiber.OnExit (delegate {
			game.ControlsEnabled = true;
		});
		
		// land on the feet
		game.ControlsEnabled = false;
		for (;;)
		{
			yield return null;
			// The wait also stops if the player dies, and a dead player skips the stumble.
			if (player.IsGrounded())
				break;
			if (player.IsDead)
				break;
		}
		if (!player.IsDead)
		{
			// stumble back on floor
			game.Player.Stumble(true);
			game.Player.Stumble(true);
		}
	}
}
