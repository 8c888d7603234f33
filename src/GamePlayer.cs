/*
 * Moves a side-scrolling character one frame at a time. Horizontal speed comes from a supplied
 * delegate plus an additive offset, and vertical speed from jumps, gravity and optional clamps.
 * The CharacterController then moves it in the XY plane. From the result each frame derives the
 * player's state, then advances stumbling, standing still, powerups, boosts and queued collisions
 * in that order. Initialize must run once before Reset, and Reset before UpdatePlayer, because
 * they create the collections and settings the update reads. Standing still forces a stumble, and
 * a stumble while one is still running sets hit points to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class GamePlayer : MonoBehaviour
{
    #region Structs and Delegates

    /// <summary>
    /// OnHit handlers receive this object and may lower Damage; Hit subtracts whatever value is
    /// left afterwards, and Stumble treats zero or less as the hit being cancelled.
    /// </summary>
    public class HitInfo
    {
        public int Damage = 1;
    }

    public delegate void CollisionEventHandler(GamePlayer player, ControllerColliderHit collision);

    public delegate void HitEventHandler(GamePlayer player, HitInfo hitInfo);

    public delegate void JumpEvent(GamePlayer player, int jumpCounter);

    public delegate float MovementSpeedHandler();

    public delegate void PowerupEventHandler(GamePlayer player, Powerup powerup);

    public delegate void RainbowHitHandler(GamePlayer player, int colliderID, bool enter);

    public enum State
    {
        Grounded,
        Grinding,
        InAir,
        StandingStill,
        Dead
    }

    /// <summary>
    /// Equality comparer for the grinding ID set that hashes an int to its own value; the private
    /// constructor leaves Instance as the only object.
    /// </summary>
    class IntComparer : IEqualityComparer<int>
    {
        private IntComparer()
        {
        }

        public static readonly IntComparer Instance = new IntComparer();

        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Number of frames the controller may report no ground contact while IsGrounded still returns
    /// true: the counter values 0 through 5 count as grounded, and 6 does not.
    /// </summary>
    private const int maxGroundFrameCount = 6;
    private const float StumblingDuration = 5f;
    public CharacterController controller;
    public GamePlayerAnimator animator;
    public GameObject colliderPivot;
    public GamePlayerSkinner skinner;
    public TrailEffect trailEffect;

    /// <summary>
    /// Velocity in units per second. The x part is overwritten every frame from MovementSpeed,
    /// while y accumulates jumps and gravity.
    /// </summary>
    private Vector3 movement;
    /// <summary>
    /// Jumps made since the controller last touched ground or an upward force was applied; Jump
    /// compares it against MaxJumpCount.
    /// </summary>
    private int jumpCounter;
    /// <summary>
    /// Displacement over the last frame (position after minus before), not a per-second speed.
    /// </summary>
    private Vector3 lastVelocity;
    private Vector3 lastGroundPosition;

    /// <summary>
    /// Supplies the base horizontal speed per second; when it is null the base speed is 0.
    /// </summary>
    public MovementSpeedHandler MovementSpeed;

    private GameSettings settings;
    private Game game;
    /// <summary>
    /// Read only by PowerupAllowed; UsePowerup does not consult it.
    /// </summary>
    public bool developer_disablePowerups;

    public event HitEventHandler OnHit;

    public event CollisionEventHandler OnCollision;

    public event System.Action<GamePlayer> OnStumble;

    public float AdditionalMovement { get; set; }

    #endregion

    #region Properties

    public Vector3 Movement
    {
        get { return movement; }
        set { movement = value; }
    }

    public Transform _transform;

    public bool DoubleJump
    {
        // True only while exactly two jumps have been counted, and cleared on landing or when an
        // upward force is applied.
        get { return jumpCounter == 2; }
    }

    public Vector3 Velocity
    {
        get { return lastVelocity; }
    }

    public Vector3 LastGroundedPosition { get { return lastGroundPosition; } }

    public float superSkateMagnetTime = 0f;

    #endregion

    #region HitPoints

    public event System.Action<GamePlayer> HitPointsChanged;

    /// <summary>
    /// The setter raises HitPointsChanged only when the value actually differs.
    /// </summary>
    public int HitPoints
    {
        get
        {
            return hitPoints;
        }
        set
        {
            if (hitPoints == value) return;
            hitPoints = value;
            if (HitPointsChanged != null)
            {
                HitPointsChanged(this);
            }
        }
    }

    public bool IsDead
    {
        get
        {
            return HitPoints <= 0;
        }
    }

    #endregion

    #region Initialize, Reset

    /// <summary>
    /// History of the last five horizontal displacements, newest at index 0; their sum decides
    /// whether the player is standing still.
    /// </summary>
    float[] velocities;
    int hitPoints;

    /// <summary>
    /// Must run before Reset or UpdatePlayer. It caches the transform and creates the arrays and
    /// lists those methods use without null checks.
    /// </summary>
    public void Initialize(Game game)
    {
        this.game = game;
        animator.Initialize();
        velocities = new float[5];
        _transform = transform;
        grindingIDs = new HashSet<int>(IntComparer.Instance);
        activePowerups = new List<Powerup>();
        activeBoosts = new List<BoostBehaviour>();
    }

    public void Reset(GameSettings settings)
    {
        // Ends and destroys live powerups and boosts before the lists are cleared below, so none
        // is dropped without End and Destroy.
        Clear();
        this.settings = settings;
        lastGroundPosition = _transform.position;
        movement = Vector3.zero;
        grindingIDs.Clear();
        GravityMultiplier = 1f;
        LimitsEnabled = false;
        Limits = Vector2.zero;
        activePowerups.Clear();
        activeBoosts.Clear();
        // Assigning through the properties here can raise HitPointsChanged and CurrentStateChanged
        // during the reset.
        HitPoints = 1;
        StopGrinding();
        CurrentState = State.Grounded;
        StandingStillDisabled = false;
        stumblingTimer = 0f;
        standingStillTimer = 0f;
        animator.Reset();
        MaxJumpCount = 2;
        isFlying = false;
        FlyingEndedTimer = 0f;
        // Clears the stale displacement history so the old run's motion cannot affect
        // standing-still detection.
        for (int i = 0; i < velocities.Length; i++) velocities[i] = 0f;
        GrindingDisabled = false;
        CanCollectSuperSkateLetters = true;
        hasMinimumVelocity = false;
        trailEffect.Reset();
    }

    public void SwitchCharacter(Character character)
    {
        // The skin has to exist before animations are loaded from it.
        skinner.CreateSkin(character.Definition);
        animator.LoadAnimations(skinner.skin);
        skinner.skin.DynamicShadow = true;
    }

    public void Clear()
    {
        ClearPowerups();
        ClearBoosts();
    }

    #endregion

    #region Movement

    State currentState;
    State lastState;

    int groundFrameCounter;

    /// <summary>
    /// Runs one frame: move, measure, classify state, then tick timers, powerups, boosts and
    /// collisions. The two DebugView switches bypass part or all of this.
    /// </summary>
    public void UpdatePlayer()
    {
        if (!DebugView.UpdatePlayer)
        {
            return;
        }
        if (DebugView.FlyPlayer)
        {
            // Debug flight moves 10 units per second along x directly, skipping physics, state and
            // every timer.
            _transform.position += new Vector3(10f * Time.deltaTime, 0f, 0f);
            return;
        }
        colliderPivot.SetActive(true);
        controller.enabled = true;

        movement.x = MovementSpeed != null ? MovementSpeed() : 0f;
        movement.x += AdditionalMovement;

        // Caps upward speed before gravity is applied this frame.
        if (movement.y > settings.MaxJumpVelocity)
        {
            movement.y = settings.MaxJumpVelocity;
        }

        // Integrates gravity. For example, with Gravity 40, a multiplier of 1 and a deltaTime of
        // 0.02, y speed drops by 0.8 this frame.
        movement.y -= Time.deltaTime * settings.Gravity * GravityMultiplier;

        // The floor applies only in a frame after SetMinimumVelocity was called, because the flag
        // is cleared near the end of this method.
        if (hasMinimumVelocity && movement.y < minimumVelocity)
        {
            movement.y = minimumVelocity;
        }

        var before = _transform.position;

        var delta = new Vector3(
            movement.x * Time.deltaTime,
            movement.y * Time.deltaTime,
            0f);
        controller.Move(delta);

        var position = _transform.position;

        // Pins the player to the z = 0 plane in case the controller's collision response pushed it
        // off.
        if (!Mathf.Approximately(position.z, 0f))
        {
            position.z = 0f;
            _transform.position = position;
        }

        // Limits.x is the lowest and Limits.y the highest allowed y. Reaching either one also
        // zeroes vertical speed so it does not keep building.
        if (LimitsEnabled)
        {
            var limitedPosition = position;
            if (limitedPosition.y < Limits.x)
            {
                limitedPosition.y = Limits.x;
                movement.y = 0f;
            }
            else if (limitedPosition.y > Limits.y)
            {
                limitedPosition.y = Limits.y;
                movement.y = 0f;
            }
            _transform.position = limitedPosition;
        }

        var after = _transform.position;

        // Measured from the final position, so collisions and limits are reflected in the reported
        // velocity.
        lastVelocity.x = after.x - before.x;
        lastVelocity.y = after.y - before.y;
        lastVelocity.z = 0f;

        // Shifts the history one slot toward the end, dropping the oldest entry.
        for (int i = 4; i >= 1; i--) velocities[i] = velocities[i - 1];
        velocities[0] = lastVelocity.x;
        float velocity = 0f;
        // The sum is compared to 0.01 below. Five frames with no x progress give 0, which counts
        // as standing still, and a sum of net backward motion counts as well.
        for (int i = 0; i < 5; i++) velocity += velocities[i];

        //check landing
        bool controllerGrounded;
        bool grounded = IsGrounded(out controllerGrounded);
        if (!IsDead)
        {
            // Requires ground within the grace window, no forward progress, the feature enabled,
            // and FlyingEndedTimer at 0.5 or less. That keeps it off for the first 3 seconds after
            // flying ends. Setting it to true triggers a stumble.
            StandingStill = grounded && velocity <= 0.01f && !StandingStillDisabled && FlyingEndedTimer <= 0.5f;
        }

        // Uses the controller's own flag rather than the grace window, so the jump count and last
        // ground position reset only on real contact.
        if (controllerGrounded)
        {
            movement.y = 0f;
            jumpCounter = 0;
            lastGroundPosition = transform.position;
        }

        // Priority order: dead, then standing still, grinding, grounded, and finally in the air.
        CurrentState = IsDead
            ? State.Dead
            : StandingStill
                ? State.StandingStill
                : IsGrinding
                    ? State.Grinding
                    : grounded
                        ? State.Grounded
                        : State.InAir;

        animator.UpdateAnimation();

        // The post-flight timer runs down only while not flying.
        if (!IsFlying && FlyingEndedTimer > 0f)
        {
            FlyingEndedTimer -= Time.deltaTime;
        }

        // These steps may drop HitPoints to zero after the state was chosen, so Dead shows up in
        // the next frame's state.
        UpdateStumbling();
        UpdateStandingStill();
        UpdatePowerups();
        UpdateBoosts();

        // Dispatches the hits that OnControllerColliderHit buffered during controller.Move above.
        UpdateCollisions();

        if (hasMinimumVelocity)
        {
            hasMinimumVelocity = false;
        }

        if (trailEffect.gameObject.activeSelf)
        {
            trailEffect.UpdateEffect();
        }
    }

    /// <summary>
    /// Moves the controller by a raw displacement, with no gravity, limits or state update.
    /// </summary>
    public void Move(Vector3 velocity)
    {
        controller.Move(velocity);
    }

    public State CurrentState
    {
        get
        {
            return currentState;
        }
        // Records the previous value in lastState and raises the event only on an actual change.
        private set
        {
            if (currentState == value)
                return;

            lastState = currentState;
            currentState = value;

            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this);
            }
        }
    }

    public State LastState
    {
        get
        {
            return lastState;
        }
    }

    public event System.Action<GamePlayer> CurrentStateChanged;

    public bool IsGrounded()
    {
        bool temp;
        return IsGrounded(out temp);
    }

    /// <summary>
    /// Calling this has a side effect: each call without controller ground contact advances the
    /// counter. Both overloads count toward the six-frame grace.
    /// </summary>
    public bool IsGrounded(out bool wasControllerGrounded)
    {
        wasControllerGrounded = controller.isGrounded;
        if (wasControllerGrounded)
        {
            groundFrameCounter = 0;
        }
        else
        {
            groundFrameCounter++;
        }
        return groundFrameCounter < maxGroundFrameCount;
    }

    /// <summary>
    /// Sets the transform directly and zeroes velocity; the jump count and grounded counter are
    /// left as they are.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        transform.position = position;
        ResetMovement();
    }

    public void ResetMovement()
    {
        movement = Vector3.zero;
    }

    public void Jump(bool resetJumpCounter = false)
    {
        // Pushes the counter to the limit so IsGrounded returns false until the controller reports
        // real contact.
        groundFrameCounter = maxGroundFrameCount;
        StopGrinding();

        if (resetJumpCounter)
        {
            jumpCounter = 0;
        }

        // The counter still increments past the limit. For example, with MaxJumpCount 2 the jumps
        // give 1 (JumpVelocity), 2 (DoubleJumpVelocity), and 3, which is ignored without an event.
        // Case 3 is reachable only when MaxJumpCount is 3 or more.
        jumpCounter++;
        if (jumpCounter > MaxJumpCount)
        {
            return;
        }

        switch (jumpCounter)
        {
            case 2:
                movement.y = settings.DoubleJumpVelocity;
                break;
            case 3:
                movement.y = settings.TripleJumpVelocity;
                break;
            default:
                movement.y = settings.JumpVelocity;
                break;
        }

        if (Jumped != null)
        {
            Jumped(this, jumpCounter);
        }
    }

    public event JumpEvent Jumped;

    public int MaxJumpCount { get; set; }

    /// <summary>
    /// Replaces vertical speed and restores all jumps. Unlike Jump, it leaves the grounded counter
    /// unchanged.
    /// </summary>
    public void ApplyUpwardsForce(float force)
    {
        movement.y = force;
        jumpCounter = 0;
    }

    /// <summary>
    /// Adds to vertical speed instead of replacing it, and also restores all jumps.
    /// </summary>
    public void AddUpwardsForce(float force)
    {
        movement.y += force;
        jumpCounter = 0;
    }

    bool hasMinimumVelocity;
    float minimumVelocity;

    /// <summary>
    /// Sets a floor on vertical speed that lasts only until the end of the next UpdatePlayer.
    /// </summary>
    public void SetMinimumVelocity(float force)
    {
        hasMinimumVelocity = true;
        minimumVelocity = force;
    }

    public bool IsMinimumVelocityEnabled { get { return hasMinimumVelocity; } }

    public bool LimitsEnabled { get; set; }

    public Vector2 Limits { get; set; }

    public float GravityMultiplier { get; set; }

    private bool isFlying;

    public bool IsFlying
    {
        get
        {
            return isFlying;
        }
        // Ending flight starts a 3.5 second timer; UpdatePlayer suppresses standing still while it
        // is above 0.5.
        set
        {
            if (isFlying == value) return;

            isFlying = value;

            if (!isFlying)
            {
                FlyingEndedTimer = 3.5f;
            }

            if (IsFlyingChanged != null)
            {
                IsFlyingChanged(this);
            }
        }
    }

    public float FlyingEndedTimer { get; private set; }

    public event System.Action<GamePlayer> IsFlyingChanged;

    #endregion

    #region Grinding

    /// <summary>
    /// IDs of the colliders the player is currently grinding on. Duplicate adds are ignored, and
    /// grinding lasts while any ID remains.
    /// </summary>
    HashSet<int> grindingIDs;

    public bool IsGrinding
    {
        get
        {
            return grindingIDs.Count > 0;
        }
    }

    public void StopGrinding()
    {
        grindingIDs.Clear();
    }

    public void SetGrinding(int id, bool active)
    {
        // While disabled, both adds and removes are ignored, so IDs already present stay until
        // StopGrinding clears them.
        if (GrindingDisabled) return;
        
        if (active)
        {
            grindingIDs.Add(id);
        }
        else
        {
            grindingIDs.Remove(id);
        }
    }

    public bool GrindingDisabled { get; set; }

    #endregion

    #region Powerups

    List<Powerup> activePowerups;

    public List<Powerup> ActivePowerups
    {
        get { return activePowerups; }
    }

    public bool PowerupAllowed
    {
        get
        {
            if (developer_disablePowerups) return false;
            if (IsDead) return false;
            return true;
        }
    }

    public event PowerupEventHandler PowerupUsed;

    public void UsePowerup(Game game, Powerup powerup)
    {
        // Begin runs before the powerup enters the update list, and the event fires last.
        powerup.Begin(game, this);
        activePowerups.Add(powerup);

        if (PowerupUsed != null)
        {
            PowerupUsed(this, powerup);
        }
    }

    /// <summary>
    /// Steps each powerup and ends, destroys and removes finished ones. The decrement after
    /// RemoveAt keeps the next element from being skipped.
    /// </summary>
    public void UpdatePowerups()
    {
        for (int i = 0; i < activePowerups.Count; i++)
        {
            activePowerups[i].Step();
            if (activePowerups[i].IsFinished)
            {
                activePowerups[i].End();
                activePowerups[i].Destroy();
                activePowerups.RemoveAt(i--);
            }
        }
    }

    public void ClearPowerups()
    {
        // Tolerates a call before Initialize has created the list.
        if (activePowerups != null)
        {
            for (int i = 0; i < activePowerups.Count; i++)
            {
                var powerup = activePowerups[i];
                powerup.End();
                powerup.Destroy();
            }
            activePowerups.Clear();
        }
    }

    public bool IsPowerUpActive(PowerupType powerupType)
    {
        if (activePowerups.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < activePowerups.Count; i++)
        {
            if (activePowerups[i].powerupType == powerupType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans from the end, so the most recently added powerup of that type wins.
    /// </summary>
    public Powerup GetActivePowerupFromType(PowerupType powerupType)
    {
        for (int i = activePowerups.Count - 1; i >= 0; i--)
        {
            if (activePowerups[i].powerupType == powerupType)
            {
                return activePowerups[i];
            }
        }

        return null;
    }

    #endregion

    #region Collision

    public void Hit(GameSession.GameDeathType deathType, bool forceTumble = false)
    {
        var info = new HitInfo();
        if (OnHit != null)
        {
            OnHit(this, info);
        }
        // Assigns the backing field directly, so no stumble starts, no timer is set and
        // StandingStillChanged is not raised.
        if (forceTumble && info.Damage > 0)
        {
            standingStill = true;
        }
        // Debug flight ignores damage, although the death check below still runs on the current
        // hit points.
        if(!DebugView.FlyPlayer)
        {
            HitPoints -= info.Damage;
        }

        if(hitPoints <= 0)
        {
            game.Session.TrySetDeathType(deathType, _transform.position);
        }
    }

    /// <summary>
    /// Unity calls this during controller.Move. Hits are buffered only while someone listens, and
    /// the list is created on first use.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit collision)
    {
        if (OnCollision == null) return;
        if (collisions == null)
        {
            collisions = new List<ControllerColliderHit>();
        }
        collisions.Add(collision);
    }

    List<ControllerColliderHit> collisions;

    /// <summary>
    /// Sends every buffered hit to the listeners, then empties the buffer for the next frame.
    /// </summary>
    public void UpdateCollisions()
    {
        if (collisions == null) return;
        if (OnCollision == null) return;

        for (int i = 0; i < collisions.Count; i++)
        {
            var collision = collisions[i];
            if (OnCollision != null)
            {
                OnCollision(this, collision);
            }
        }

        collisions.Clear();
    }

    float stumblingTimer;

    public float StumblingTimer { get { return stumblingTimer; } }

    public bool IsStumbling { get { return stumblingTimer > 0f; } }

    public float StumblingProgress
    {
        // Goes from 0 at the start of a stumble to 1 when it is over. For example, 2.5 seconds
        // remaining gives 1 - 0.5 = 0.5, and a negative timer clamps to 1.
        get { return Mathf.Clamp01(1f - (stumblingTimer / StumblingDuration)); }
    }

    public void ResetStumble()
    {
        stumblingTimer = 0f;
    }

    /// <summary>
    /// An unforced stumble first asks OnHit handlers and is dropped if the damage ends up at zero
    /// or less.
    /// </summary>
    public void Stumble(bool forceStumble = false)
    {
        if (!forceStumble)
        {
            var info = new HitInfo();
            if (OnHit != null)
            {
                OnHit(this, info);
            }
            if (info.Damage <= 0) return;
        }

        // A stumble while the previous one is still running is fatal. The timer is still restarted
        // and OnStumble still fires afterwards.
        if (stumblingTimer > 0f)
        {
            HitPoints = 0;
            game.Session.TrySetDeathType(GameSession.GameDeathType.Stumble, _transform.position);
        }

        stumblingTimer = StumblingDuration;

        if (OnStumble != null)
        {
            OnStumble(this);
        }
    }

    /// <summary>
    /// Counts the stumble down. Once it has run out, standing still sets hit points to zero.
    /// </summary>
    void UpdateStumbling()
    {
        if (stumblingTimer > 0f)
        {
            stumblingTimer -= Time.deltaTime;
        }
        else if (StandingStill)
        {
            HitPoints = 0;
        }
    }

    float standingStillTimer;
    bool standingStill;

    /// <summary>
    /// After the 0.5 second grace set on entry, remaining still sets hit points to zero.
    /// </summary>
    void UpdateStandingStill()
    {
        if (standingStillTimer > 0f)
        {
            standingStillTimer -= Time.deltaTime;
        }
        else
        {
            if (StandingStill)
            {
                HitPoints = 0;
            }
        }
    }

    public bool StandingStill
    {
        get { return standingStill; }
        // Becoming still forces a stumble, which is fatal if one is already running, and then
        // starts the 0.5 second grace.
        set
        {
            if (standingStill == value) return;
            standingStill = value;
            if (standingStill)
            {
                Stumble(true);
                standingStillTimer = 0.5f;
            }
            else
            {
                standingStillTimer = 0f;
            }
            if (StandingStillChanged != null)
            {
                StandingStillChanged(this);
            }
        }
    }

    public bool StandingStillDisabled { get; set; }

    public event System.Action<GamePlayer> StandingStillChanged;

    #endregion

    #region Boosts

    List<BoostBehaviour> activeBoosts;

    public List<BoostBehaviour> ActiveBoosts
    {
        get { return activeBoosts; }
    }

    /// <summary>
    /// Begin runs before the boost is listed; unlike powerups, no event is raised.
    /// </summary>
    public void ActivateBoost(Game game, BoostBehaviour boost)
    {
        boost.Begin(game, this);
        activeBoosts.Add(boost);
    }

    /// <summary>
    /// Returns the newest boost that is a T or derives from it, or null if none is active.
    /// </summary>
    public T GetActiveBoost<T>() where T : BoostBehaviour
    {
        for (int i = activeBoosts.Count - 1; i >= 0; i--)
        {
            if (activeBoosts[i] is T)
            {
                return (T)activeBoosts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same step-and-remove pattern as UpdatePowerups, including the index decrement after removal.
    /// </summary>
    public void UpdateBoosts()
    {
        for (int i = 0; i < activeBoosts.Count; i++)
        {
            activeBoosts[i].Step();
            if (activeBoosts[i].IsFinished)
            {
                activeBoosts[i].End();
                activeBoosts[i].Destroy();
                activeBoosts.RemoveAt(i--);
            }
        }
    }

    public void ClearBoosts()
    {
        if (activeBoosts != null)
        {
            for (int i = 0; i < activeBoosts.Count; i++)
            {
                var boost = activeBoosts[i];
                boost.End();
                boost.Destroy();
            }
            activeBoosts.Clear();
        }
    }

    #endregion

    #region Resurrection

    bool isResurrecting;

    public bool IsResurrecting
    {
        get { return isResurrecting; }
        // Only stores the flag and raises IsResurrectingChanged on a change.
        set
        {
            if (isResurrecting == value) return;
            isResurrecting = value;
            if (IsResurrectingChanged != null)
            {
                IsResurrectingChanged(this);
            }
        }
    }

    public event System.Action<GamePlayer> IsResurrectingChanged;

    #endregion

    #region SuperSkate

    public bool CanCollectSuperSkateLetters { get; set; }

    public bool SuperSkateModeActive { get; set; }

    /// <summary>
    /// Entering and leaving share this event; the bool argument is true on entry and false on exit.
    /// </summary>
    public event RainbowHitHandler RainbowHit;

    public void EnterRainbow(int colliderID)
    {
        if (RainbowHit != null)
        {
            RainbowHit(this, colliderID, true);
        }
    }

    public void ExitRainbow(int colliderID)
    {
        if (RainbowHit != null)
        {
            RainbowHit(this, colliderID, false);
        }
    }

    #endregion
}
