/*
 * Acts as an obstacle that idles and listens to the player's OnCollision event while in the game.
 * When the player's controller hits this worker's colliderBox, it reacts once: it stops listening,
 * plays the hit animation followed by the queued hit-idle one, starts the hit particles, fires an
 * event and a sound, and calls Player.Hit with the Spycam death type. Explode hides the collider
 * and the model and plays a puff effect.
 */
using UnityEngine;
using Fibers;
using Fibers.Extra;

//
// construction worker
//
public class ConstructionWorker : GameElementTraits, IEnemy
{
    public GameObject pivot;

    // animaion
    public Animation swatAnimations;
    public string idleAnimation = "idle";
    public string hitAnimation = "hit";
    public string hitIdleAnimation = "hitIdle";

    // collider
    public Collider colliderBox;

    // logic
    public ParticleSystem hitEffect;

    private Game game;
    bool isHit = false;

    protected override void GameEntered(Game game, int moduleIndex)
    {
        this.game = game;
        isHit = false;

        pivot.SetActive(true);
        // GameExited must remove this handler, or the player keeps calling back into a recycled
        // worker.
        game.Player.OnCollision += HandleGamePlayerOnCollision;

        colliderBox.gameObject.SetActive(true);

        // start animation
        swatAnimations.Play(idleAnimation);
    }

    public override void GameExited(Game game)
    {
        game.Player.OnCollision -= HandleGamePlayerOnCollision;
    }

    //-------------------------------------------
    void OnCollision(ControllerColliderHit collision)
    {
        // If we're not the current game, don't update
        if (game == null)
        {
            return;
        }

        if (isHit)
        {
            return;
        }
        isHit = true;

        // Unsubscribing here limits the reaction to once per game entry. The later removal in
        // GameExited is harmless, because removing an absent delegate does nothing in C#.
        game.Player.OnCollision -= HandleGamePlayerOnCollision;

        swatAnimations.Play(hitAnimation);
        swatAnimations.PlayQueued(hitIdleAnimation);
        hitEffect.Play();

        // -- Jump up
        Vector3 contact = transform.InverseTransformPoint(game.Player.transform.position);
        bool jump = contact.y > 0.2f;

        // t1 hit construction worker token
        game.Director.GameEventManager.FireEvent(GameEventType.HitConstructionWorker);

        // play sound effect
        game.Director.Sounds.collideWithHuman.Play();

        // -- Trigger death logic
        if (jump)
        {
            game.Player.Hit(GameSession.GameDeathType.Spycam, false);
        }
        else
        {
            game.Player.Hit(GameSession.GameDeathType.Spycam, true);
        }
    }

    public void Explode()
    {
        colliderBox.gameObject.SetActive(false);
        pivot.SetActive(false);
        game.Director.ParticleEffects.enemiesPuff.Play(transform.TransformPoint(0f, 0.3f, 0f), true);
    }

    private void HandleGamePlayerOnCollision(GamePlayer player, ControllerColliderHit collision)
    {
        // Collisions with anything else are ignored, so each worker reacts only to its own box.
        if (collision.collider != colliderBox)
        {
            return;
        }

        OnCollision(collision);
    }
}
