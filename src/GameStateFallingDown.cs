/*
 * Plays a fall-to-the-ground sequence in a separate scene. Initialize loads a baked scene or, if
 * that is absent, a prefab. It places the scene at x = -1000 and records the camera's offset from
 * the start marker. OnEnabled gives rendering to that scene's follow camera and hides the
 * helicopter and the board. Logic runs the fall alongside the Playing state's EndGame, which waits
 * on Waiter until the fall reaches the ground. OnDisabled restores the helicopter and the player
 * animation only when the next state is Playing.
 */
using Fibers;
using P31;
using System;
using System.Collections;
using UnityEngine;

public class GameStateFallingDown : GameState
{
    FallingDownEnvironment environment;
    Vector3 cameraOffset;

    /// <summary>
    /// FallingDown sets this once the player reaches the ground, and Waiter returns it to EndGame.
    /// </summary>
    bool isFinished;

    public GameStateFallingDown()
    {
    }

    public FallingDownEnvironment Environment
    {
        get { return environment; }
    }

    protected override void Initialize(Game game)
    {
        using (new BasicProfilerTimer("GameStateFallingDown.Initialize()"))
        {
            GameObject falldownEnvironment = null;
            // A baked scene is preferred; if that resource is missing, the prefab is loaded,
            // cached on game, and instantiated instead.
            GameObject bakedEnvironment = (GameObject)Resources.Load("BakedScenes/FallingDownScene", typeof(GameObject));
            if (bakedEnvironment != null)
            {
                falldownEnvironment = (GameObject)GameObject.Instantiate(bakedEnvironment);
            }
            else
            {
                game.FalldownEnvironmentPrefab = Resources.Load<GameObject>("FallingDownEnvironment");
                falldownEnvironment = (GameObject)GameObject.Instantiate(game.FalldownEnvironmentPrefab);
            }
            environment = falldownEnvironment.GetComponent<FallingDownEnvironment>();
            falldownEnvironment.transform.position = new Vector3(-1000, 0, 0);
            // This is a fixed vector from the start marker to the camera. FallingDown adds it to
            // every fall position, so the camera keeps the same framing throughout the fall.
            cameraOffset = environment.FollowCamera.transform.position - environment.startPosition.position;
        }
    }

    protected override void OnEnabled()
    {
        game.gameCamera.SetEnabled(false);

        environment.FollowCamera.enabled = true;

        environment.landingParticleSystem.Stop();

        game.Helicopter.gameObject.SetActive(false);

        game.Player.skinner.SetBoardVisible(false);
    }
    protected override void OnDisabled()
    {
        // Only a return to Playing undoes the fall here. For any other next state the follow
        // camera stays enabled, and GameStateGameOver.OnDisabled turns it off.
        if (game.WantedState == Game.State.Playing)
        {
            environment.FollowCamera.enabled = false;
            game.Player.animator.EndFallingDown();

            game.Helicopter.gameObject.SetActive(true);
            game.Helicopter.ResetFromFallingDown();
        }

        game.Player.skinner.SetBoardVisible(true);
    }

    protected override IEnumerator Logic()
    {
        isFinished = false;

        // Both routines run together. EndGame receives Waiter, so it can hold until isFinished
        // becomes true.
        yield return FiberHelper.Compound(
            FallingDown(),
            game.GetGameState<GameStatePlaying>(Game.State.Playing).EndGame(true, Waiter));
    }

    bool Waiter()
    {
        return isFinished;
    }

    IEnumerator FallingDown()
    {
        // Registers a callback for when this fiber exits, which restores the animation time scale
        // that the loop below changes.
        yield return new Fiber.OnExit(() =>
        {
            game.Player.skinner.skin.animationPlayer.TimeScale = 1;
        });

        Vector3 beginPosition = environment.startPosition.position;

        // The death is recorded at the player's position before the player is moved to the start
        // marker.
        game.Session.TrySetDeathType(GameSession.GameDeathType.Falling, game.Player._transform.position);

        game.Player.transform.position = beginPosition;
        game.Player.animator.StartFallingDown();

        Vector3 fallPosition = beginPosition;
        float lowTimeScale = 0.1f;
        float highTimeScale = 1;

        var gravity = new Vector3(0, -5f, 0);
        var velocity = new Vector3(0, -10f, 0);

        var view = game.GameMenu.GetView<ContinueView>();
        bool fallingDownSoundPlayed = false;

        while (true)
        {
            // The time scale runs from 0.1 to 1 along the environment curve, sampled at the
            // continue view's normalized time. For example, a curve value of 0.5 gives Lerp(0.1,
            // 1, 0.5) = 0.55. Pausing forces the scale to 0, which freezes both the animation and
            // the motion.
            var timeScale = Mathf.Lerp(lowTimeScale, highTimeScale, environment.TimeScaleCurve.Evaluate(view.NormalizedTime));
            if (game.Paused)
                timeScale = 0;
            game.Player.skinner.skin.animationPlayer.TimeScale = timeScale;

            // Velocity is updated before position, and both are scaled by timeScale. Velocity
            // starts at -10 and gains -5 per scaled second.
            velocity += gravity * Time.deltaTime * timeScale;
            fallPosition += velocity * Time.deltaTime * timeScale;

            // The loop ends before the player is moved, once the next position would be under the
            // ground, so the player is never placed beneath it.
            if (fallPosition.y < environment.GroundPosition.position.y)
                break;

            game.Player.transform.position = fallPosition;
            environment.FollowCamera.transform.position = fallPosition + cameraOffset;

            yield return null;

            // The sound is played after the first frame has been yielded, and only once per fall.
            if (!fallingDownSoundPlayed)
            {
                fallingDownSoundPlayed = true;
                game.Player.animator.PlayFallingDownSound();
            }
        }

        environment.landingParticleSystem.Play();

        // Snaps the position to the exact ground height, because the last step went below it.
        fallPosition.y = environment.GroundPosition.position.y;

        game.Player.transform.position = fallPosition;

        // Setting this before the landing animation lets EndGame continue while StopFallingDown is
        // still playing.
        isFinished = true;

        game.Director.Sounds.characterAlleyLand.Play();

        yield return game.Player.animator.StopFallingDown();
    }
}
