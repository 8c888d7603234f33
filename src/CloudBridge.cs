/*
 * Shows a cloud platform while the player has an active Cloud powerup, or while the player's
 * FlyingEndedTimer is still above zero. It checks this on entering the game and on every
 * GameUpdated. The result toggles the pivot object, the visible mesh and the particle system. The
 * particles are started or stopped only when their playing state differs from the result.
 */
using UnityEngine;
using Fibers;
using Fibers.Extra;

public class CloudBridge : GameElementTraits
{
    public GameObject pivot;
    public MeshRenderer blinkableMesh;
    public ParticleSystem particleSystem;

    private Game game;
    private float elapsed;

    protected override void GameEntered(Game game, int moduleIndex)
    {
        this.game = game;
        CheckForChange();
    }

    public override void GameExited(Game game)
    {
        particleSystem.Stop();
    }

    public override void GameUpdated()
    {
        CheckForChange();
    }

    private void CheckForChange()
    {
        Powerup powerup = game.Player.GetActivePowerupFromType(PowerupType.Cloud);
        bool active = powerup != null || game.Player.FlyingEndedTimer > 0f;

        if (powerup != null)
        {
            Cloud cloud = (Cloud)powerup;
            if (cloud.TimeLeft < 2f)
            {
                // During the last two seconds the mesh blinks with a 0.2 s period and is visible
                // for about two thirds of each cycle. TimeLeft 1.95 gives sin(19.5π) = -1, which
                // hides it, while 1.9 gives sin(19π) = 0, which shows it.
                blinkableMesh.enabled = Mathf.Sin(cloud.TimeLeft * Mathf.PI * 10f) > -0.5f;
            }
            else
            {
                blinkableMesh.enabled = active;
            }
        }
        else
        {
            blinkableMesh.enabled = active;
        }

        pivot.SetActive(active);

        if (active && (!particleSystem.isPlaying))
        {
            particleSystem.Play();
        }
        else if (!active && particleSystem.isPlaying)
        {
            particleSystem.Stop();
        }
    }

    private void Enter(Collider collider)
    {
        if (game == null)
        {
            return;
        }

        if (game.Player == null)
        {
            return;
        }

        game.Player.EnterRainbow(collider.GetInstanceID());
    }

    private void Exit(Collider collider)
    {
        if (game == null)
        {
            return;
        }

        if (game.Player == null)
        {
            return;
        }

        game.Player.ExitRainbow(collider.GetInstanceID());
    }
}
