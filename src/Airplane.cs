/*
 * Moves the object along the x axis once it enters a game, and reports grinding on its rail as a
 * game event. Entering the game stores the Game, plays the airplane sound and starts a manually
 * stepped fiber, which Update advances each frame. HandleOnGrinding reads the stored Game, so it
 * depends on the game having been entered first.
 */
using Fibers;
using System.Collections;
using UnityEngine;

public class Airplane : MonoBehaviour
{
    Game game;
    public GameElementTraits trait;
    public Rail rail;

    /// <summary>
    /// Manual bucket, so the fiber only advances when Update calls Step.
    /// </summary>
    Fiber fiber = new Fiber(FiberBucket.Manual);

    void OnEnable()
    {
        trait.OnEnterGame += HandleTraitOnEnterGame;
        rail.OnGrinding += HandleOnGrinding;
    }

    void OnDisable()
    {
        trait.OnEnterGame -= HandleTraitOnEnterGame;
        rail.OnGrinding -= HandleOnGrinding;
    }

    void HandleTraitOnEnterGame(GameElementTraits trait, Game game)
    {
        this.game = game;
        game.Director.Sounds.airplane.Play();
        fiber.Start(AnimationLogic());
    }

    /// <summary>
    /// The timer only advances while the game is unpaused, so pauses stretch the flight. With a
    /// duration of 15, a timer of 7.5 gives progress 0.5 and the midpoint. Once the timer exceeds
    /// 15, the clamped progress of 1 places the object exactly at destPosition before the loop
    /// ends.
    /// </summary>
    IEnumerator MoveTransformInGameTime(Transform transform, Vector3 sourcePosition, Vector3 destPosition, AnimationCurve curve, float duration)
    {
        // While the duration of the animation is longer than the amount of time it has been playing
        float timer = 0.0f;
        while (true)
        {
            if (!game.Paused)
            {
                float progress = Mathf.Clamp01(timer / duration);

                transform.position = Vector3.Lerp(sourcePosition, destPosition, progress);

                if (timer > duration)
                {
                    break;
                }
                timer += Time.deltaTime;
            }
            yield return null;
        }
    }

    IEnumerator AnimationLogic()
    {
        Vector3 p = transform.position;
        yield return MoveTransformInGameTime(transform, p, p + new Vector3(35.0f, 0.0f, 0.0f), null, 15.0f);
    }

    void Update()
    {
        fiber.Step();
    }

    void HandleOnGrinding(Rail rail, bool grinding)
    {
        if (grinding)
        {
            game.Director.GameEventManager.FireEvent(GameEventType.GrindOnAirplane);
        }
    }
}
