/*
 * Rocket powerup: while its fiber runs, it flies the player at a point one unit above the camera
 * origin, ramps the movement speed towards InGameView.jetSpeed, pulls coins with a strong magnet,
 * explodes enemies just ahead and vacuums letters and powerup items. The duration comes from the
 * character database, and the flight only ends once that time has passed and there is ground
 * beneath the player. Hits are ignored by zeroing their damage, and Ended undoes the speed,
 * coin-effect, event and flight state.
 */
using UnityEngine;
using System.Collections;

public class Jet : Powerup
{
	public Transform jetEngine;
	public GameObject abilityEffectPivot;
	private MagnetLogic magnet;
	private FlyLogic flyLogic;
	private ExplodeEnemiesLogic explodeEnemies;
    private BombLogic bombLogic;
    private VacuumLogic vacuumLogic;

    private AudioSource rocketSoundLoop;
	
	protected override void Started()
	{
		magnet = new MagnetLogic(game, 3.0f, 40);
		flyLogic = new FlyLogic(game, player);
		explodeEnemies = new ExplodeEnemiesLogic(game);
		bombLogic = new BombLogic(game);
	    vacuumLogic = new VacuumLogic(game : game, range : 3);

		
		game.Player.OnHit += HandleGamePlayerOnHit;

		game.Director.Sounds.powerupRocketCollect.Play();
		// Creates the loop sound only if none exists; Ended destroys it and clears the field so
		// the next start makes a new one.
		if (rocketSoundLoop == null) {
			rocketSoundLoop = game.Director.Sounds.powerupRocketLoop.Play();
		}

		game.Director.GameEventManager.FireEvent(GameEventType.PickupRocket);

		game.Session.NotifyPowerupPickedUp(PowerupType.Rocket, game);

        game.Session.SuperSkate.LetterIndexChanged += HandleLetterIndexChanged;

		abilityEffectPivot.SetActive(game.IsSpecialAbilityActive(SpecialAbility.BoostRocket));
	}
	
	protected override void Ended()
	{
		if (rocketSoundLoop != null) {
			Destroy(rocketSoundLoop.gameObject);
			rocketSoundLoop = null;
		}

		Coin.ParticleEffectEvery = 0.05f;
		game.MovementMultiplier = 1.0f;
		game.Player.OnHit -= HandleGamePlayerOnHit;
		
		flyLogic.End();

        game.Session.SuperSkate.LetterIndexChanged -= HandleLetterIndexChanged;

		abilityEffectPivot.SetActive(false);
	}

	void HandleGamePlayerOnHit (GamePlayer player, GamePlayer.HitInfo hitInfo)
	{
		hitInfo.Damage = 0;
	}
	
	protected override IEnumerator Logic ()
	{
		// The same value is both the loop's countdown and the flight duration that times
		// FlyLogic's second shockwave.
		float timer = game.Director.characterDatabase.GetPowerupValue(PowerupType.Rocket, game);
		
		flyLogic.Begin(player.transform.position, timer);
		
		while (true) 
		{
			Coin.ParticleEffectEvery = 4.35f;

			// Lerp with factor deltaTime moves about deltaTime of the remaining gap each frame, so
			// the speed approaches jetSpeed gradually rather than jumping.
			game.MovementMultiplier = Mathf.Lerp(game.MovementMultiplier, InGameView.jetSpeed, Time.deltaTime);

			// A point one unit above the camera's origin in camera space, so the player follows
			// the camera's height.
			var wantedPlayerPosition = game.gameCamera.transform.TransformPoint(new Vector3(0, 1.0f, 0.0f));          

			flyLogic.FlyTowards(wantedPlayerPosition);

			var attractPoint = player.transform.TransformPoint(new Vector3(0, .5f, 0));
			
			magnet.FindCoins(attractPoint);

		    magnet.Magnetize(attractPoint);
			
			explodeEnemies.ExplodeEnemies(attractPoint + new Vector3(2.5f, 0, 0));
		    vacuumLogic.FindObjects(attractPoint);
		    // Speed 5 brings each captured letter or powerup item to the player in 0.2 s.
		    vacuumLogic.Suck(attractPoint, 5);
			
			// Both conditions are needed: with time left the loop continues, and after time runs
			// out it keeps flying until IsAboveGround finds ground within 15 units below.
			if (timer < 0 && flyLogic.IsAboveGround()) // we can stop flying
			{
				break;
			} 
			
			transform.position = player._transform.position;
			
			timer -= Time.deltaTime;
			
			yield return null;
		}

        // Runs once after landing is possible, with 9 as the second argument.
        bombLogic.BombEnemies( player.transform.position, 9);
	}

	public override void SkateDistanceChanged(int delta)
	{
		game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithRocket, delta);
	}

    private void HandleLetterIndexChanged(GameSessionSuperSkate obj)
    {
        game.Director.GameEventManager.FireEvent(GameEventType.CollectLetterFromRocket);
    }
} 
