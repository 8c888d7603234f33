/*
 * Boost that rescues the player from one fall. When game over comes from falling, it cancels it
 * once. It then flies the player for at least 1.3 seconds while hits deal no damage, enemies ahead
 * explode and movement speed eases toward 3x. Logic waits for OnGameOver to set gameOverReached.
 * Ended restores speed, controls, coin effect rate, trail and hit handler, whatever stage was
 * reached.
 */
using UnityEngine;
using System.Collections;

public class Rebound : BoostBehaviour
{

	private FlyLogic flyLogic;
    private ExplodeEnemiesLogic explodeEnemies;

    private bool gameOverReached;
    private bool rainbowActivated;
    private Vector3 playerFallingPosition;

    //--- Methods ---
    protected override void Started()
    {
		flyLogic = new FlyLogic(game, player);
        explodeEnemies = new ExplodeEnemiesLogic(game);
		gameOverReached = false;
        rainbowActivated = false;
		
    }

    protected override void Ended()
    {
		game.Player.StandingStillDisabled = false;

        flyLogic.End();
        game.MovementMultiplier = 1f;
        game.ControlsEnabled = true;
        Coin.ParticleEffectEvery = 0.05f;

        if(rainbowActivated)
        {
            game.Player.trailEffect.TurnOff();
        }

        game.Player.OnHit -= HandleGamePlayerOnHit;
	}

	public override int OnGameOverPriority ()
	{
		return 100;
	}

	public override void OnGameOver (ref bool cancelGameover)
	{
		if (game.Session.DeathType != GameSession.GameDeathType.Falling)
			return;

		// A second fall while the boost still runs is not cancelled.
		if (gameOverReached)
			return;

		cancelGameover = true;
		gameOverReached = true;

		player.StandingStillDisabled = true;
	}

    private void HandleGamePlayerOnHit(GamePlayer player, GamePlayer.HitInfo hitInfo)
    {
        hitInfo.Damage = 0;
    }

    protected override IEnumerator Logic()
	{
		while (!gameOverReached)
			yield return null;

		yield return null;

		InGameView inGameView = game.GameMenu.GetView<InGameView>();
        if (inGameView != null)
            inGameView.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("REBOUND")), 2);
		
        ParticleSystem particleSystem = game.Director.ParticleEffects.shockwave.Play (player.transform.position, true);
        if (particleSystem != null)
            particleSystem.transform.parent = player.transform;

        game.Director.Sounds.boyTrick.Play();
        game.Director.Sounds.characterSuperSkateActivated.Play();

        float timer = 1.3f;
        rainbowActivated = true;
        game.Player.trailEffect.TurnOn();

        flyLogic.Begin(player.transform.position, timer, false, false);
        game.Player.OnHit += HandleGamePlayerOnHit;
		while(true)
        {
            Coin.ParticleEffectEvery = 4.35f;
            // Lerp by Time.deltaTime closes a fraction of the remaining gap each frame; at 60
            // frames per second the first step from 1 gives about 1.033.
            game.MovementMultiplier = Mathf.Lerp(game.MovementMultiplier, 3f, Time.deltaTime);
            
            Vector3 wantedPlayerPosition = game.gameCamera.transform.TransformPoint(new Vector3(0f, 1, 0f));
			
            flyLogic.FlyTowards(wantedPlayerPosition);

            Vector3 attractPoint = player.transform.TransformPoint(new Vector3(0f, 0.5f, 0f));
            // Explosions are centred 2.5 units along world x from a point half a unit above the
            // player.
            explodeEnemies.ExplodeEnemies(attractPoint + new Vector3(2.5f, 0f, 0f));

			// Flight ends only after the timer has run out and the player is above ground, so it
			// can last longer than 1.3 seconds.
			if(timer < 0 && flyLogic.IsAboveGround())
				break;

            timer -= Time.deltaTime;
            yield return null;
        }

        game.MovementMultiplier = 1f;
        flyLogic.End();

        BombLogic bombLogic = new BombLogic(game);
        bombLogic.BombEnemies(player.transform.position, 9f);
    }

}
