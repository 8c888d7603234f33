/*
 * Boost that absorbs hits. While active, each hit deals no damage, bombs enemies within 5 units
 * and plays a shockwave. The shield breaks unless the player is in super skate mode, flying or has
 * the Shield powerup. A broken shield either ends the boost or, with the RegenerateShield ability,
 * comes back after 30 seconds. Animation and regeneration run in manual fibers that Logic steps
 * once per frame, so they advance only while Logic runs.
 */
using UnityEngine;
using System.Collections;

public class ShieldBoost : BoostBehaviour
{
	public Transform pivot;
	public Renderer renderer;
	public Transform scaler;
	public AnimationCurve appearCurve;

    public GameObject normalEffect;
    public GameObject redEffect;
    private Fibers.Fiber regenerateFiber; 
	private Fibers.Fiber appearFiber;
    private static float REGENERATE_TIME = 30f;
    private float regenerateTimer; 
    //--- Methods ---
    protected override void Started()
    {
        pivot.parent = game.Player.transform;
        pivot.localPosition = Vector3.zero;

        game.Director.GameEventManager.FireEvent(GameEventType.ShieldBoostStarted);
        
        // Feng characters get the red effect, all others the normal one.
        bool normalVisible = game.Director.UserSettings.Characters.Current.Definition.SkinModel.characterType != CharacterType.Feng;
        normalEffect.SetActive(normalVisible);
        redEffect.SetActive(!normalVisible);
    }
    
    protected override void Ended()
    {
        player.OnHit -= HandlePlayerOnHit;
        pivot.parent = transform;
        game.Director.Sounds.enemyPuff.Play();

        // Ending stops any pending regeneration, so the shield cannot come back afterwards.
        if (regenerateFiber != null)
        {
            regenerateFiber.Terminate();          
            regenerateFiber = null;
        }
    }
    
    private void HandlePlayerOnHit(GamePlayer player, GamePlayer.HitInfo hitInfo)
    {
		game.Director.ParticleEffects.shockwaveShield.Play(game.Player.transform.position, true);
        hitInfo.Damage = 0;

        if (!player.SuperSkateModeActive && !player.IsFlying && !player.IsPowerUpActive(PowerupType.Shield))
            Deactivate();

        BombLogic bombLogic = new BombLogic(game);
        bombLogic.BombEnemies(player.transform.position, 5f);

        SpawnShockwave();
    }

    public void Activate()
    {
        game.Director.Sounds.powerupShieldCollect.Play();
        game.Director.Sounds.boostShield.Play();
        player.OnHit += HandlePlayerOnHit;

        pivot.gameObject.SetActive(true);

        if (appearFiber == null)
			appearFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		// Restarts the appear animation and steps it once so the scale drops to zero this frame;
		// Logic steps it on later frames.
		appearFiber.Start(Animate());
		appearFiber.Step();

        SpawnShockwave();

		game.Director.GameEventManager.FireEvent(GameEventType.UseShield);
    }
    
    public void Deactivate()
    {
        pivot.gameObject.SetActive(false);
        player.OnHit -= HandlePlayerOnHit;

        // Check if the user has the regenerate shield ability
        if (game.IsSpecialAbilityActive(SpecialAbility.RegenerateShield))
        {
            if (regenerateFiber == null)
                regenerateFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
            // The immediate Step resets regenerateTimer to 0 this frame; Logic advances it on
            // later frames.
            regenerateFiber.Start(Regenerate());
            regenerateFiber.Step();
        }
        else
        {
            // Without the ability, breaking the shield ends the whole boost.
            End();
        }

       
    }

    public void ShowVisuals(bool show)
    {
        // we don't want to show the shield while it is regenerating
        if (regenerateFiber != null && !regenerateFiber.IsTerminated)
        {
            return;
        }

        pivot.gameObject.SetActive(show);
    }

    //--- Logic ---
    protected override IEnumerator Logic()
    {
        // Replaces any appear fiber with one that waits 0.2 seconds before scaling in.
        appearFiber = new Fibers.Fiber(Animate(0.2f), Fibers.FiberBucket.Manual);

        while (true)
        {
            appearFiber.Step();

            if (regenerateFiber != null)
            {
                // Regeneration advances only here, so its 30 seconds count only frames in which
                // Logic runs.
                regenerateFiber.Step();
            }

            yield return null;
        }
    }
    
    private IEnumerator Animate(float delay = 0)
    {
        scaler.localScale = Vector3.zero;
        if (delay > 0)
            yield return FiberHelper.Wait(delay);
		yield return FiberAnimations.ScaleTransform(scaler, Vector3.one * 0, Vector3.one * 1f, appearCurve, 0.3f);
    }

    private void SpawnShockwave()
    {
        ParticleSystem particleSystem = game.Director.ParticleEffects.shockwave.Play(player.transform.position, true);
        if (particleSystem != null)
            particleSystem.transform.parent = player.transform;
    }

    private IEnumerator Regenerate()
    {
        regenerateTimer = 0;

        while (regenerateTimer < REGENERATE_TIME)
        {
            regenerateTimer += Time.deltaTime;
            yield return null;
        }

        // Reactivation runs inside the regenerate fiber and restarts the appear animation and hit
        // handling.
        Activate();
    }

    /// <summary>
    /// Regeneration progress from 0 to 1. It is 1 before any regeneration and 0.5 at 15 seconds in.
    /// It stays 1 after completion, because the timer is reset only when Regenerate runs again.
    /// </summary>
    public float RegenerateTimer
    {
        get
        {
            if (regenerateFiber == null)
                return 1;
            return Mathf.Clamp01(regenerateTimer / REGENERATE_TIME);
        }
    }
}
