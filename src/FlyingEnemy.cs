/*
 * Drives a missile-like enemy with a fiber that is created on entering the game and stepped
 * manually in GameUpdated. The missile waits out of view until the player is close enough on x,
 * then appears and flies toward negative local x. It gives a warning once within 7.5 units, and
 * hits and explodes on its first trigger contact. If an active character or daily-event mission
 * targets ZapNearMiss, a second fiber fires that event when the player enters and then leaves 0.75
 * units of the model. GameExited terminates the fiber and stops and destroys the exhaust sound.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using Fibers.Extra;

public class FlyingEnemy : GameElementTraits, IEnemy
{
    /// <summary>
    /// Local x where the pivot waits before launch, and where the fiber's exit callback puts it
    /// back.
    /// </summary>
    private const float distanceOutOfView = 10f;
    private const float warningDistance = 7.5f;

    // visuals
    public Transform pivot;
    public ParticleSystem explosionEffect;
    public ParticleSystem exaust;
    public Transform nearHitTransform;

    // speed
    private float speed = 5f;

    private Game game;
    private Fiber fiber;
    private AudioSource exaustSound;
    private bool nearMissActive;

    private bool warningShown;
    private Transform _transform;
    private Transform pivotTransform;

    bool isHit = false;

    void Awake()
    {
        _transform = transform;
        pivotTransform = pivot.transform;
    }

    protected override void GameEntered(Game game, int moduleIndex)
    {
        this.game = game;

        fiber = new Fiber(Logic(), FiberBucket.Manual);
        warningShown = false;
        exaust.gameObject.SetActive(true);

        if (exaustSound == null)
        {
            // Created only when none exists; GameExited destroys and clears it, so each entry
            // starts a new one.
            exaustSound = game.Director.Sounds.missileEnter.Play(Random.Range(0.9f, 1.1f), false);
        }

        isHit = false;
        nearHitTransform.gameObject.SetActive(false);

        // If a player has a near miss mission, check if a flying enemy is close
        nearMissActive = false;
        if (IsNearMissActiveInMissionList(game.Director.UserSettings.Characters.Current.Missions.ActiveMissions)
            || IsNearMissActiveInMissionList(game.Director.UserSettings.DailyEvent.Missions.ActiveMissions))
        {
            nearMissActive = true;
        }
    }

    private bool IsNearMissActiveInMissionList(List<Mission> missions)
    {
        if (missions == null)
        {
            return false;
        }
        for (int i = 0; i < missions.Count; i++)
        {
            if (missions[i].Definition.Objective == GameEventType.ZapNearMiss)
            {
                return true;
            }
        }
        return false;
    }

    public override void GameExited(Game game)
    {
        if (fiber != null)
        {
            fiber.Terminate();
        }
        fiber = null;
        this.game = null;

        exaust.gameObject.SetActive(false);

        if (exaustSound != null)
        {
            exaustSound.Stop();
            Destroy(exaustSound.gameObject);
            exaustSound = null;
        }
    }

    public override void GameUpdated()
    {
        // fiber is null when game is not the active game
        if (fiber != null)
        {
            fiber.Step();
        }
    }

    private void TriggerEnter(Collider collider)
    {
        if (game == null)
        {
            return;
        }

        if (isHit)
        {
            return;
        }
        isHit = true;

        game.Player.Hit(GameSession.GameDeathType.Missile, false);

        // t1 hit missile token
        game.Director.GameEventManager.FireEvent(GameEventType.HitMissileOrDrone);

        ExplodeFromHit();
    }

    private IEnumerator Logic()
    {
        // Read once per entry, so later multiplier changes do not affect a missile already in
        // flight.
        float multipliedSpeed = speed * game.Settings.MissileSpeedMultiplier;

        Fiber nearMissFiber = null;
        if (nearMissActive)
        {
            // Start making sure we measure near misses while flying towards the character
            nearMissFiber = FiberCtrl.Pool.AllocateFiber(NearMissDetection(), FiberBucket.Manual);
        }

        // The exit callback resets the pivot, hides the ring and releases the near-miss fiber when
        // the main fiber ends.
        yield return new Fiber.OnExit(delegate()
        {
            pivot.localPosition = new Vector3(distanceOutOfView, 0f, 0f);
            nearHitTransform.gameObject.SetActive(false);
            FiberCtrl.Pool.ReleaseFiber(ref nearMissFiber);
        });

        pivot.gameObject.SetActive(false);

        //-- Skip until needed
        pivot.localPosition = new Vector3(distanceOutOfView, 0f, 0f);
        // How far the player travels while the missile covers distanceOutOfView. Example: skate
        // speed 8, multiplier 1 and missile speed 5 give 8 × (10 / 5) = 16. Both need 2 s, so at
        // constant player speed they reach the element's origin together.
        float distanceToPlayer = (game.Settings.SkateSpeed * game.MovementMultiplier) * (distanceOutOfView / (multipliedSpeed));

        while (true)
        {
            Vector3 toPlayer = game.Player._transform.position - _transform.position;
            float absDistance = Mathf.Abs(toPlayer.x);

            if (absDistance < distanceToPlayer)
            {
                // Subtracts the overshoot from the frame in which the threshold was crossed. With
                // the player at 15.6 and a threshold of 16, the pivot starts at 9.6 instead of 10.
                pivot.localPosition -= new Vector3(distanceToPlayer - absDistance, 0f, 0f);
                break;
            }

            yield return null;
        }

        // -- Start flying
        pivot.gameObject.SetActive(true);

        // -- Fly towards the player
        while (!isHit)
        {
            Vector3 toPlayer = game.Player._transform.position - _transform.position;

            // -- Show warning if we're close and we haven't played it yet
            if (warningShown == false && Mathf.Abs(toPlayer.x) < warningDistance)
            {
                warningShown = true;
                game.EmitWarning(_transform.position);
            }

            if (nearMissActive)
            {
                // Stepped only here, so near-miss checks and the ring's tracking stop once the
                // flight loop ends.
                nearMissFiber.Step();
            }

            pivot.localPosition += new Vector3(-multipliedSpeed * Time.deltaTime, 0f, 0f);

            yield return null;
        }

        // Logic is disposed by the trigger
    }

    private IEnumerator NearMissDetection()
    {
        // First time when the player enters the near miss zone
        while (true)
        {
            Vector3 toPlayer = game.Player._transform.position - pivotTransform.position;
            float distance = toPlayer.sqrMagnitude;

            // Squared distances are compared with 0.75², which is 0.5625, to avoid a square root.
            if (distance < 0.75f * 0.75f)
            {
                break;
            }
            yield return null;
        }

        // When the player flies away from the near miss zone fulfil the mission
        while (true)
        {
            Vector3 toPlayer = game.Player._transform.position - pivotTransform.position;
            float distance = toPlayer.sqrMagnitude;

            if (distance > 0.75f * 0.75f)
            {
                break;
            }
            yield return null;
        }

        // the player nearmissed the missile
        game.Director.GameEventManager.FireEvent(GameEventType.ZapNearMiss);

        // show hit coin ring on players body to explain it is a near miss
        nearHitTransform.gameObject.SetActive(true);
        // Keeps the ring 0.965 above the player's origin, in the player's space, while the state
        // is Playing. Any other state hides the ring and ends this fiber.
        while (true)
        {
            if (game.CurrentState == Game.State.Playing)
            {
                nearHitTransform.position = game.Player._transform.TransformPoint(new Vector3(0f, 0.965f, 0f));
            }
            else
            {
                nearHitTransform.gameObject.SetActive(false);
                yield break;
            }
            yield return null;
        }
    }

    //-------------------------------------------
    // Speed
    //-------------------------------------------
    [ShowInPrefab]
    public float Speed
    {
        get { return speed; }
        set { speed = value; }
    }

    //-------------------------------------------
    // Explosion on completions
    //-------------------------------------------
    public void Explode()
    {
        // TransformPoint of the origin is the element's world position, so the puff appears there
        // rather than at the moving pivot.
        game.Director.ParticleEffects.enemiesPuff.Play(_transform.TransformPoint(0f, 0f, 0f), true);
        pivot.gameObject.SetActive(false);
    }

    //-------------------------------------------
    // Explosion on missile hit
    //-------------------------------------------
    public void ExplodeFromHit()
    {
        explosionEffect.Play();
        game.Director.Sounds.missileExplode.Play();
        pivot.gameObject.SetActive(false);
    }

    public override void Load(SerializerHelper serializer)
    {
        // Only the speed is read from the serialized data.
        speed = serializer.LoadFloat();
    }
}
