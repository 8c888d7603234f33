/*
 * Drives the skater's animations, sounds and particle effects from the events and per-frame state
 * of a GamePlayer. Initialize builds three manually stepped fibers and caches the event delegates;
 * LoadAnimations then fetches every clip from a skin, and GameStarted hooks streak completion.
 * Player events such as state changes, jumps, stumbles, powerups and flying start coroutines on
 * the main fiber or the jump fiber. UpdateAnimation must be called each frame to step those fibers
 * and run any reset that was postponed during a step. Super skate, flying, death and falling down
 * unbind the player events so state changes cannot replace their coroutines, and rebind them when
 * they finish or through Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fibers;

public class GamePlayerAnimator : MonoBehaviour
{
	/// <summary>
	/// Global switch checked first in UpdateAnimation; while true no fiber is stepped and the
	/// streak timer does not count down.
	/// </summary>
	public static bool Disable = false;
	
	public GamePlayer player = null;
	public ParticleSystem grindParticleEffect = null;
	public ParticleSystem landParticleEffect = null;
	public ParticleSystem doubleJumpEffect = null;
	public ParticleSystem streakEffect = null;

	private Fiber fiber = null;
	private Fiber jumpFiber = null;
	private Game game = null;
	/// <summary>
	/// Seconds left in which a completed streak may still be shown; set to 2 on completion and
	/// cleared to 0 once a streak animation starts.
	/// </summary>
	private float streakBonusTimer = 0;

	#region animator state
	private AnimationPlayer animPlayer = null;
	private AnimationDatabase.AnimationEntry skateIdle;
	private AnimationDatabase.AnimationEntry skateIdleUp;
	private AnimationDatabase.AnimationEntry skateIdleDown;
	private AnimationDatabase.AnimationEntry skatePush;
	private AnimationDatabase.AnimationEntry jumpStart;
	private AnimationDatabase.AnimationEntry jumpEnd;
	private AnimationDatabase.AnimationEntry doubleJumpStart;
	private AnimationDatabase.AnimationEntry doubleJumpEnd;
	private AnimationDatabase.AnimationEntry grindStart;
	private AnimationDatabase.AnimationEntry grindMiddle;
	private AnimationDatabase.AnimationEntry grindEnd;
	private AnimationDatabase.AnimationEntry falldown;
	private AnimationDatabase.AnimationEntry stumbleSmall;
	private AnimationDatabase.AnimationEntry stumbleBig;
	private AnimationDatabase.AnimationEntry tumbleSmall;
	private AnimationDatabase.AnimationEntry tumbleBig;
	private AnimationDatabase.AnimationEntry tumbleSmallIdle;
	private AnimationDatabase.AnimationEntry tumbleBigIdle;
	private List<AnimationDatabase.AnimationEntry> streakBonuses;
	private AnimationDatabase.AnimationEntry powerupMagnet;
	private AnimationDatabase.AnimationEntry powerupMagnetStart;
	private AnimationDatabase.AnimationEntry powerupRocket;
	private AnimationDatabase.AnimationEntry powerupRocketStart;
	private AnimationDatabase.AnimationEntry powerupShield;
	private AnimationDatabase.AnimationEntry powerupShieldStart;
	private AnimationDatabase.AnimationEntry powerupDouble;
	private AnimationDatabase.AnimationEntry powerupDoubleStart;
	private AnimationDatabase.AnimationEntry feverReactionStart;
	private AnimationDatabase.AnimationEntry feverReactionMiddle;
	private AnimationDatabase.AnimationEntry feverReactionEnd;
	private AnimationDatabase.AnimationEntry feverIdle;
	private AnimationDatabase.AnimationEntry feverUp;
	private AnimationDatabase.AnimationEntry feverDown;
	private AnimationDatabase.AnimationEntry feverFalldownStart;
	private AnimationDatabase.AnimationEntry feverFalldownMiddle;
	private AnimationDatabase.AnimationEntry feverFalldownEnd;
	private AnimationDatabase.AnimationEntry fallingDown;
	private AnimationDatabase.AnimationEntry fallingDownLoop;
	private AnimationDatabase.AnimationEntry lookBack;
	#endregion
	
	/// <summary>
	/// Must run before BindPlayer, Reset or LoadAnimations, which use the fibers and the cached
	/// delegates. The delegates are stored so that binding and unbinding always add and remove the
	/// same instances.
	/// </summary>
	public void Initialize()
	{
		fiber = new Fiber(FiberBucket.Manual);
		jumpFiber = new Fiber(FiberBucket.Manual);
		flatGroundFiber = new Fiber(FlatGround(true), FiberBucket.Manual);
		
		// binding event handlers
		playerCurrentStateChanged = new Action<GamePlayer>(HandlePlayerCurrentStateChanged);
		playerJumped = new GamePlayer.JumpEvent(HandlePlayerJumped);
		playerOnStumble = new Action<GamePlayer>(HandlePlayerOnStumble);
		playerPowerupUsed = new GamePlayer.PowerupEventHandler(HandlePlayerPowerupUsed);
		playerIsFlyingChanged = new Action<GamePlayer>(HandlePlayerIsFlyingChanged);

		// Every layer except "Player", so the landing linecast in InAir cannot hit the player's
		// own colliders.
		inAirLayerMask = ~(1 << LayerMask.NameToLayer("Player"));
	}
	
	private void BindPlayer()
	{
		player.CurrentStateChanged += playerCurrentStateChanged;
		player.Jumped += playerJumped;
		player.OnStumble += playerOnStumble;
		player.PowerupUsed += playerPowerupUsed;
		player.IsFlyingChanged += playerIsFlyingChanged;
	}
	
	private void UnbindPlayer()
	{
		player.CurrentStateChanged -= playerCurrentStateChanged;
		player.Jumped -= playerJumped;
		player.OnStumble -= playerOnStumble;
		player.PowerupUsed -= playerPowerupUsed;
		player.IsFlyingChanged -= playerIsFlyingChanged;
	}
	
	public void LoadAnimations(GamePlayerSkin skin)
	{
		animPlayer = skin.animationPlayer;
		skateIdle = animPlayer.GetAnimation("SkateIdle");
		skateIdleUp = animPlayer.GetAnimation("RampStraightUp");
		skateIdleDown = animPlayer.GetAnimation("RampStraightDown");
		skatePush = animPlayer.GetAnimation("SkatePush");
		jumpStart = animPlayer.GetAnimation("JumpStart");
		jumpEnd = animPlayer.GetAnimation("JumpEnd");
		doubleJumpStart = animPlayer.GetAnimation("DoubleJumpStart");
		doubleJumpEnd = animPlayer.GetAnimation("DoubleJumpEnd");
		grindStart = animPlayer.GetAnimation("GrindStart");
		grindMiddle = animPlayer.GetAnimation("GrindMiddle");
		grindEnd = animPlayer.GetAnimation("GrindEnd");
		falldown = animPlayer.GetAnimation("Falldown");
		stumbleSmall = animPlayer.GetAnimation("StumbleSmall");
		stumbleBig = animPlayer.GetAnimation("StumbleBig");
		tumbleSmall = animPlayer.GetAnimation("TumbleSmall");
		tumbleBig = animPlayer.GetAnimation("TumbleBig");
		tumbleSmallIdle = animPlayer.GetAnimation("TumbleSmallLoop");
		tumbleBigIdle = animPlayer.GetAnimation("TumbleBigLoop");
		powerupMagnet = animPlayer.GetAnimation("PowerupMagnet");
		powerupMagnetStart = animPlayer.GetAnimation("PowerupMagnetStart");
		powerupRocket = animPlayer.GetAnimation("PowerupRocket");
		powerupRocketStart = animPlayer.GetAnimation("PowerupRocketStart");
		powerupShield = animPlayer.GetAnimation("PowerupShield");
		powerupShieldStart = animPlayer.GetAnimation("PowerupShieldStart");
		powerupDouble = animPlayer.GetAnimation("PowerupDouble");
		powerupDoubleStart = animPlayer.GetAnimation("PowerupDoubleStart");
		feverReactionStart = animPlayer.GetAnimation("FeverReactionStart");
		feverReactionMiddle = animPlayer.GetAnimation("FeverReactionMiddle");
		feverReactionEnd = animPlayer.GetAnimation("FeverReactionEnd");
		feverIdle = animPlayer.GetAnimation("FeverIdle");
		feverUp = animPlayer.GetAnimation("FeverUp");
		feverDown = animPlayer.GetAnimation("FeverDown");
		feverFalldownStart = animPlayer.GetAnimation("FeverFalldownStart");
		feverFalldownMiddle = animPlayer.GetAnimation("FeverFalldownMiddle");
		feverFalldownEnd = animPlayer.GetAnimation("FeverFalldownEnd");
		fallingDown = animPlayer.GetAnimation("FallingDown");
		fallingDownLoop = animPlayer.GetAnimation("FallingDownLoop");
		lookBack = animPlayer.GetAnimation("LookBack");
		
		streakBonuses = new List<AnimationDatabase.AnimationEntry>();
		// Probes StreakBonus1, StreakBonus2 and so on until a lookup returns null; if a skin has
		// StreakBonus1 to StreakBonus3, the list holds three entries. A gap stops the search
		// early.
		for (int i = 1; true; i++) {
			AnimationDatabase.AnimationEntry entry = animPlayer.GetAnimation("StreakBonus"+i);
			if (entry == null) break;
			streakBonuses.Add(entry);
		}
		
		// character movement
		skin.Moved = new GamePlayerSkin.MoveHandler(HandlePlayerskinnerskinMoved);
	}
	
	private void HandlePlayerPowerupUsed(GamePlayer player, Powerup powerup)
	{
		// Powerup start animations are shown only on the ground; in the air or while grinding the
		// event changes nothing here.
		if (player.CurrentState != GamePlayer.State.Grounded) return;

		if (powerup is Jet) animPlayer.Play(powerupRocketStart);
		else if (powerup is Magnet) animPlayer.Play(powerupMagnetStart);
		else if (powerup is Shield) animPlayer.Play(powerupShieldStart);
		else if (powerup is ScoreDoubler) animPlayer.Play(powerupDoubleStart);
		
		// The idle is queued after the start clip, so FlatGround is restarted with playIdle false
		// to avoid cutting that clip short.
		PlayIdle(true);
		
		flatGroundFiber.Start(FlatGround(false));
	}

	private void HandlePlayerIsFlyingChanged(GamePlayer obj)
	{
		// Reacts only when flying begins. Unbinding keeps state changes from replacing Flying, and
		// the reset that Flying postpones rebinds the player.
		if (player.IsFlying)
		{
			UnbindPlayer();
			fiber.Start(Flying());
		}
	}

	public void GameStarted(Game game)
	{
		this.game = game;
		this.game.Session.StreakCompleted += HandleGameSessionhandleStreakCompleted;
	}
	
	private void HandleGameSessionhandleStreakCompleted (GameSession session, int bonusPoints, bool isCoinStreak)
	{
		streakBonusTimer = 2.0f;
		PlayTrickSound();
		streakEffect.Play();
	}
	
	private bool StreakBonusActive {
		get { return streakBonusTimer > 0; }
	}
	
	private bool IsPlayingStreak {
		get {
			if (streakBonuses.Count == 0) return false;
			for (int i = 0; i < streakBonuses.Count; i++) {
				if (animPlayer.CurrentAnimation == streakBonuses[i]) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Picks a random streak clip and consumes the pending bonus. With no streak clips the timer is
	/// left as is and simply runs out.
	/// </summary>
	private void DoStreak()
	{
		if (streakBonuses.Count == 0) return;
		animPlayer.Play(streakBonuses[UnityEngine.Random.Range(0, streakBonuses.Count)]);
		streakBonusTimer = 0;
	}
	
	private bool needsReset = false;

	/// <summary>
	/// Unbinding before binding keeps a repeated Reset from subscribing the handlers twice. If
	/// Initialize has not run yet, the method stops after stopping playback. Otherwise it restarts
	/// the coroutine that matches the player's current state.
	/// </summary>
	public void Reset()
	{
		UnbindPlayer();
		BindPlayer();
		if (animPlayer != null) animPlayer.Stop();
		if (fiber == null) return;
		fiber.Terminate();
		HandlePlayerCurrentStateChanged(player);
		streakBonusTimer = 0;
		needsReset = false;
	}

	private void PostponeReset()
	{
		needsReset = true;
	}

	/// <summary>
	/// Root motion from the skin is reduced to its x component. It goes through the character
	/// controller when that is enabled, so collisions apply, and otherwise moves the transform
	/// directly.
	/// </summary>
	private void HandlePlayerskinnerskinMoved (GamePlayerSkin skin, Vector3 velocity)
	{
		velocity.y = velocity.z = 0;
		if (player.controller.enabled) {
			player.Move(velocity * Time.deltaTime);
		} else {
			player.transform.position += velocity * Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Steps the jump fiber before the main fiber. The streak timer keeps counting down even while
	/// the minimum velocity mode skips the fibers.
	/// </summary>
	public void UpdateAnimation()
	{
		if (Disable) return;
		if (streakBonusTimer > 0) streakBonusTimer -= Time.deltaTime;
		if (player.IsMinimumVelocityEnabled) return;
		jumpFiber.Step();
		fiber.Step();
		
		// Flying asks for a reset from inside the main fiber's step, so the reset runs here after
		// the step returns instead of terminating the fiber that is still running.
		if (needsReset) Reset();
	}
	
	/// <summary>
	/// Picks the idle clip by priority: Rocket, then Magnet, Shield and Score2x, then the look-back
	/// clip while stumbling, and otherwise the plain skate idle. With Magnet and Shield both active
	/// it returns powerupMagnet.
	/// </summary>
	private AnimationDatabase.AnimationEntry GetIdle()
	{
		for (int i = 0; i < player.ActivePowerups.Count; i++) {
			if (player.ActivePowerups[i].powerupType == PowerupType.Rocket) return powerupRocket;
		}
		for (int i = 0; i < player.ActivePowerups.Count; i++) {
			if (player.ActivePowerups[i].powerupType == PowerupType.Magnet) return powerupMagnet;
		}
		for (int i = 0; i < player.ActivePowerups.Count; i++) {
			if (player.ActivePowerups[i].powerupType == PowerupType.Shield) return powerupShield;
		}
		for (int i = 0; i < player.ActivePowerups.Count; i++) {
			if (player.ActivePowerups[i].powerupType == PowerupType.Score2x) return powerupDouble;
		}
		if (player.IsStumbling) return lookBack;
		return skateIdle;
	}
	
	private void PlayIdle(bool enqueue = false)
	{
		// When enqueue is true, the idle waits behind whatever clip is playing instead of
		// replacing it.
		if (animPlayer != null) animPlayer.Play(GetIdle(), enqueue);
	}
	
	/// <summary>
	/// Starting a new coroutine on the main fiber replaces the previous state's coroutine, so only
	/// one state animation loop runs at a time.
	/// </summary>
	private void HandlePlayerCurrentStateChanged(GamePlayer player)
	{
		switch (player.CurrentState) {
		case GamePlayer.State.Grounded:
			fiber.Start(Grounded());
			break;
		case GamePlayer.State.InAir:
			fiber.Start(InAir());
			break;
		case GamePlayer.State.Grinding:
			fiber.Start(Grinding());
			break;
		case GamePlayer.State.StandingStill:
			fiber.Start(StandingStill());
			break;
		case GamePlayer.State.Dead:
			fiber.Start(Dead());
			break;
		}
	}
	
	private void HandlePlayerJumped(GamePlayer player, int jumpCount)
	{
		// Tells InAir that the air phase began with a jump, so it skips the falldown clip. A
		// jumpCount of 1 plays the single jump and any other count plays the double jump.
		hasJumped = true;
		jumpFiber.Start(jumpCount == 1 ? Jump() : DoubleJump());
	}
	
	private IEnumerator Jump()
	{
		game.Director.Sounds.characterJump.Play();

		animPlayer.Play(jumpStart);
		wasDoubleJump = false;
		
		yield break;
	}
	
	private IEnumerator DoubleJump()
	{
		game.Director.Sounds.characterDoubleJump.Play();

		animPlayer.Play(doubleJumpStart);
		// Rewinds the clip so a second double jump restarts it even if it is already playing.
		animPlayer.SetTime(doubleJumpStart, 0);
		doubleJumpEffect.Play();
		wasDoubleJump = true;
		
		yield break;
	}
	
	private bool hasJumped = false;
	private bool wasDoubleJump = false;
	
	private Fiber flatGroundFiber = null;
	
	/// <summary>
	/// Runs the ground loop, stepped from Grounded. playIdle is false when the caller has already
	/// queued its own idle. While powerups are active it holds the current clip and crossfades back
	/// to idle once they all end.
	/// </summary>
	private IEnumerator FlatGround(bool playIdle)
	{
		if (playIdle && !IsPlayingStreak) {
			animPlayer.Play(GetIdle(), false, 0.15f);
		}
		if (player.ActivePowerups.Count > 0) {
			while (player.ActivePowerups.Count > 0) yield return null;
			animPlayer.Play(GetIdle(), false, 0.15f);
		}

		while (true)
		{
			// A push plays after 1 second of flat skating. While the player is stumbling the timer
			// does not run down, so the push waits until the stumble ends and its timer then runs
			// from 3.
			float timer = player.IsStumbling ? 3 : 1;
			while (timer > 0) {
				if (!player.IsStumbling) timer -= Time.deltaTime;
				// Shows the streak, queues the idle behind it and waits until no streak clip is
				// playing, then restarts the 1 second push countdown.
				if (StreakBonusActive) { DoStreak(); yield return null; PlayIdle(true); while (IsPlayingStreak) yield return null; timer = 1; }
				yield return null;
			}
			
			animPlayer.Play(skatePush);
			PlayIdle(true);

			yield return null;
		}
	}
	
	/// <summary>
	/// Plays the landing sound and effect once, then chooses each frame between the flat ground
	/// loop and the ramp clips.
	/// </summary>
	private IEnumerator Grounded()
	{
		game.Director.Sounds.characterJumpLand.Play();
		landParticleEffect.Play();
		PlayIdle(true);
		
		yield return null;
		
		while (true) {
			// A vertical speed under 0.5 times deltaTime counts as flat; at 60 fps that is about
			// 0.0083. Active powerups or a playing streak also keep the flat loop running on
			// slopes.
			if (Mathf.Abs(player.Velocity.y) < 0.5f * Time.deltaTime || player.ActivePowerups.Count > 0 || IsPlayingStreak) {
				flatGroundFiber.Step();
			} else if (player.Velocity.y > 0) {
				// On a slope, FlatGround is restarted every frame, so the push countdown only
				// progresses on flat ground and the idle crossfade runs again once the slope ends.
				flatGroundFiber.Start(FlatGround(true));
				animPlayer.Play(skateIdleUp, false, 0.15f);
			} else {
				flatGroundFiber.Start(FlatGround(true));
				animPlayer.Play(skateIdleDown, false, 0.15f);
			}
			
			yield return null;
		}
	}
	
	private LayerMask inAirLayerMask;
	private bool inAirHasPlayedLandingAnimation;
	private bool inAirLandingEvaluationStarted;
	private float inAirTimer;
	
	/// <summary>
	/// Plays falldown when the player left the ground without jumping, after grindEnd if it came
	/// straight from a grind. The landing clip is played early once a downward linecast finds
	/// ground.
	/// </summary>
	private IEnumerator InAir()
	{
		if (!hasJumped) {
			if (player.LastState == GamePlayer.State.Grinding) {
				animPlayer.Play(grindEnd);
				animPlayer.Play(falldown, true);
			} else animPlayer.Play(falldown);
			wasDoubleJump = false;
		}
		hasJumped = false;
		inAirHasPlayedLandingAnimation = false;
		inAirLandingEvaluationStarted = false;
		inAirTimer = .05f;
		// When the air state ends, this plays the landing clip if the linecast never triggered it,
		// or if a new jump started after it had already played. A double jump end is queued behind
		// the double jump start, while a single jump end replaces the current clip.
		yield return new Fiber.OnExit(() => {
			if (!inAirHasPlayedLandingAnimation || hasJumped) {
				animPlayer.Play(!wasDoubleJump ? jumpEnd : doubleJumpEnd, wasDoubleJump);
				PlayIdle(true);
			}
		});
		
		while (true) {

			// A 0.05 second grace period passes before the descent check can start the ground
			// probe.
			if (inAirTimer > 0) {
				inAirTimer -= Time.deltaTime;
			}
			else if (player.Velocity.y < -0.025f * Time.deltaTime) {
				inAirLandingEvaluationStarted = true;
			}

			if (!inAirHasPlayedLandingAnimation && inAirLandingEvaluationStarted) {
				// Casts one unit straight down from the player; any hit starts the landing
				// animation before touchdown, and only once per air phase.
				Vector3 start = game.Player.transform.position;
				Vector3 end = start + new Vector3(0, -1, 0);

				RaycastHit hit;

				if (Physics.Linecast(start, end, out hit, inAirLayerMask))
				{
					inAirHasPlayedLandingAnimation = true;
					animPlayer.Play(!wasDoubleJump ? jumpEnd : doubleJumpEnd, wasDoubleJump);
					PlayIdle(true);
				}
			}
			
			yield return null;
		}
	}
	
	private IEnumerator Grinding()
	{
		AudioSource grindSound = game.Director.Sounds.characterGrind.Play();
		
		grindParticleEffect.Play();

		// Registered before anything else can interrupt the grind, so the particles, the looping
		// grind sound and its object are always cleaned up and the idle is restored when the state
		// is left.
		yield return new Fiber.OnExit(() => {
			grindParticleEffect.Stop();
			if (grindSound != null) {
				grindSound.Stop();
				Destroy(grindSound.gameObject);
			}
			PlayIdle();
		});

		// Ends any jump coroutine so it cannot play over the grind clips.
		jumpFiber.Terminate();
		
		animPlayer.Play(grindStart);
		animPlayer.Play(grindMiddle, true);
		
		while (player.IsGrinding) yield return null;
	}
	
	private void HandlePlayerOnStumble (GamePlayer player)
	{
		// Stumbles are ignored once the player is dead. A stumble while standing still counts as a
		// wall hit and gets the big clip and a wall sound.
		if (player.IsDead) return;
		game.Director.GameEventManager.FireEvent(GameEventType.Stumble);
		PlayUghSound();
		if (player.StandingStill) {
			game.Director.Sounds.wallHit.Play();
			animPlayer.Play(stumbleBig);
		} else {
			animPlayer.Play(stumbleSmall);
		}
		// Queues grindMiddle when grinding so the stumble returns to the grind pose; otherwise it
		// queues the idle, and FlatGround restarts without playing another idle.
		animPlayer.Play(player.IsGrinding ? grindMiddle : GetIdle(), true);
		
		flatGroundFiber.Start(FlatGround(false));
	}
	
	/// <summary>
	/// Keeps the main fiber busy without playing anything, so the last clip stays on screen.
	/// </summary>
	private IEnumerator StandingStill()
	{
		while (true) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Unbinds so no further state events replace the tumble. A HitPointsChanged event while the
	/// player is no longer dead counts as a revive and triggers a postponed Reset.
	/// </summary>
	private IEnumerator Dead()
	{
		UnbindPlayer();
		
		if (player.StandingStill) {
			animPlayer.Play(tumbleBig);
			animPlayer.Play(tumbleBigIdle, true);
		} else {
			animPlayer.Play(tumbleSmall);
			animPlayer.Play(tumbleSmallIdle, true);
		}
		PlayUghSound();
		
		Action<GamePlayer> reviveHandler = (player) => {
			// except it is the final death
			if (!player.IsDead) PostponeReset();
		};
		player.HitPointsChanged += reviveHandler;
		
		yield return new Fiber.OnExit(() => {
			player.HitPointsChanged -= reviveHandler;
		});
		
		while (true) yield return null;
	}
	
	public delegate bool SuperSkateHandler();
	/// <summary>
	/// Events stay unbound until SuperSkateFalldown rebinds them.
	/// </summary>
	public void BeginSuperSkate(SuperSkateHandler finished, float superSkateMessageDuration)
	{
		UnbindPlayer();
		fiber.Start(SuperSkate(finished, superSkateMessageDuration));
	}
	
	public void EndSuperSkate(SuperSkateHandler finished)
	{
		fiber.Start(SuperSkateFalldown(finished));
	}
	
	private IEnumerator SuperSkate(SuperSkateHandler finished, float superSkateMessageDuration)
	{
		animPlayer.Play(feverReactionStart);
		animPlayer.Play(feverReactionMiddle, true);
		
		// Stretches the reaction to the message duration; for example, 2 seconds gives a TimeScale
		// of 0.33.
		animPlayer.TimeScale = 0.66f / superSkateMessageDuration;
		yield return FiberHelper.Wait(superSkateMessageDuration);
		animPlayer.TimeScale = 1;

		while (finished()) yield return null;
		
		animPlayer.Play(feverReactionEnd);
		yield return new Fiber.Wait(feverReactionEnd.clip.length);
		
		bool isGrinding = false;

		// Picks a fever clip each frame from grinding and vertical speed. The 0.02 threshold is an
		// absolute speed, not scaled by deltaTime as in Grounded. Grind particles are toggled only
		// when the grinding flag changes.
		while (true) {
			
			if (isGrinding != player.IsGrinding) {
				isGrinding = player.IsGrinding;
				if (isGrinding) {
					grindParticleEffect.Play();
				} else {
					grindParticleEffect.Stop();
				}
			}
			
			if (player.IsGrinding) {
				animPlayer.Play(grindMiddle);
			} else if (Mathf.Abs(player.Velocity.y) < 0.02f) {
				animPlayer.Play(feverIdle);
			} else if (player.Velocity.y > 0) {
				animPlayer.Play(feverUp);
			} else {
				animPlayer.Play(feverDown);
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits while the delegate returns true, then lands into the idle and rebinds the player
	/// events that BeginSuperSkate removed.
	/// </summary>
	private IEnumerator SuperSkateFalldown(SuperSkateHandler finished)
	{
		animPlayer.Play(feverFalldownStart);
		animPlayer.Play(feverFalldownMiddle, true);
		
		while (finished()) yield return null;
		
		animPlayer.Play(feverFalldownEnd);
		PlayIdle(true);
		
		BindPlayer();
		
		yield break;
	}
	
	public void StartFallingDown()
	{
		UnbindPlayer();
		fiber.Start(FallingDown());
		// Stepping right away starts the falling clip this frame instead of on the next
		// UpdateAnimation.
		fiber.Step();
	}
	
	public IEnumerator StopFallingDown()
	{
		yield break;
	}
	
	public void EndFallingDown()
	{
		// Reset also rebinds the events that StartFallingDown removed.
		Reset();
	}
	
	public IEnumerator FallingDown()
	{
		animPlayer.Stop();
		animPlayer.Play(fallingDown);
		// The loop clip is optional; when a skin lacks it, the falling clip plays alone.
		if (fallingDownLoop != null) {
			animPlayer.Play(fallingDownLoop, true);
		}
		yield break;
	}
	
	public void PlayFallingDownSound()
	{
		PlayYellSound();
	}
	
	private IEnumerator Flying()
	{
		animPlayer.Play(powerupRocket);
		
		while (player.IsFlying) yield return null;
		
		// Postponed because this line runs inside the main fiber, which Reset would terminate.
		PostponeReset();
		
		yield break;
	}
	
	private void PlayYellSound()
	{
		// Picks a per-character voice line; any character type not listed uses the default voice.
		// PlayUghSound and PlayTrickSound follow the same mapping.
		switch (player.skinner.skin.characterType) {
		case CharacterType.Barry:
			game.Director.Sounds.barryYell.Play();
			break;
		case CharacterType.Mia:
			game.Director.Sounds.girlYell.Play();
			break;
		case CharacterType.Christy:
			game.Director.Sounds.christyYell.Play();
			break;
		case CharacterType.Pepe:
			game.Director.Sounds.pepeYell.Play();
			break;
		case CharacterType.Kuro:
			game.Director.Sounds.kuroYell.Play();
			break;
		case CharacterType.Lara:
			game.Director.Sounds.laraYell.Play();
			break;
		default:
			game.Director.Sounds.boyYell.Play();
			break;
		}
	}
	
	private void PlayUghSound()
	{
		switch (player.skinner.skin.characterType) {
		case CharacterType.Barry:
			game.Director.Sounds.barryUgh.Play();
			break;
		case CharacterType.Mia:
			game.Director.Sounds.girlUgh.Play();
			break;
		case CharacterType.Christy:
			game.Director.Sounds.christyUgh.Play();
			break;
		case CharacterType.Pepe:
			game.Director.Sounds.pepeUgh.Play();
			break;
		case CharacterType.Kuro:
			game.Director.Sounds.kuroUgh.Play();
			break;
		case CharacterType.Lara:
			game.Director.Sounds.laraUgh.Play();
			break;
		default:
			game.Director.Sounds.boyUgh.Play();
			break;
		}
	}
	
	private void PlayTrickSound()
	{
		switch (player.skinner.skin.characterType) {
		case CharacterType.Barry:
			game.Director.Sounds.barryTrick.Play();
			break;
		case CharacterType.Mia:
			game.Director.Sounds.girlTrick.Play();
			break;
		case CharacterType.Christy:
			game.Director.Sounds.christyTrick.Play();
			break;
		case CharacterType.Pepe:
			game.Director.Sounds.pepeTrick.Play();
			break;
		case CharacterType.Kuro:
			game.Director.Sounds.kuroTrick.Play();
			break;
		case CharacterType.Lara:
			game.Director.Sounds.laraTrick.Play();
			break;
		default:
			game.Director.Sounds.boyTrick.Play();
			break;
		}
	}

	private delegate IEnumerator Method();

	// event handler bindings
	private Action<GamePlayer> playerCurrentStateChanged = null;
	private GamePlayer.JumpEvent playerJumped = null;
	private Action<GamePlayer> playerOnStumble = null;
	private GamePlayer.PowerupEventHandler playerPowerupUsed = null;
	private Action<GamePlayer> playerIsFlyingChanged = null;
}
