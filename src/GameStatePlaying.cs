/*
 * Runs the in-game play state. On enable it either builds a fresh session and player setup, or,
 * when a resurrection is pending, keeps the existing session and only re-shows the HUD. Logic owns
 * a manually stepped Fiber and advances it once per unpaused frame. The fiber starts in
 * NormalMode, which may first play the helicopter reveal, the tutorial or boost selection, then
 * loops over input, player, scoring and camera. Collecting every super-skate letter hands the
 * fiber SuperSkateMode, which returns to NormalMode by Goto. A failed death check nests DeathMode
 * and EndGame, which lead to falling down, game over or RessurectGame re-entering Playing.
 */
using System.Collections;
using UnityEngine;
using Fibers;
using P31Core.Core.Library;

public class GameStatePlaying : GameState
{
	GameSession session;
	Fiber gameLoop;
	/// <summary>
	/// Horizontal distance of the camera from the player. MoveCamera eases it toward +1 while the
	/// player lives and toward -1 once dead, so the camera swings to the other side on death.
	/// </summary>
	float cameraOffset;
	/// <summary>
	/// Blend weight that counts down from 1 toward 0 in seconds. While above 0 it pulls the camera
	/// back toward cameraStartPosition. It is set to 1 only when Game.PlayThisLevel is null, so
	/// level-test runs start without the blend.
	/// </summary>
	float cameraOffsetToEnvCamera;
	Vector3 cameraStartPosition;
	AnimationCurve cameraStartOffsetCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	PetBehaviour pet;
	/// <summary>
	/// isRessurecting makes OnEnabled and NormalMode take the resume path.
	/// isRessurectingFromContinue records whether a continue purchase caused it.
	/// isRessurectedByBoost marks resurrections that came from a boost cancelling the game over.
	/// </summary>
	bool isRessurecting;
	bool isRessurectingFromContinue;
	bool isRessurectedByBoost;
	/// <summary>
	/// Refreshed every alive frame in NormalMode from the player's last grounded position.
	/// RessurectGame places the player one unit above it when asked to reposition.
	/// </summary>
	Vector3 lastAlivePosition;
	/// <summary>
	/// Number of hard-currency continues bought this run. Each one doubles the next continue's
	/// diamond price in EndGame. It is reset only when a new game is created, not on resurrection.
	/// </summary>
	int continuePriceFactor;
	/// <summary>
	/// Set by any UI press event and cleared at the end of every UpdateControls call. A tap on a
	/// button therefore does not also trigger a jump in that frame.
	/// </summary>
	bool uiWasPressed;
	/// <summary>
	/// Last score display value seen by UpdatePlayer. Score events fire only when the value
	/// changes, and they report the difference from this value.
	/// </summary>
	int lastScore = 0;
	/// <summary>
	/// Reused buffer that DeathMode clears and refills with the bounds of the cloud bridges
	/// currently spawned.
	/// </summary>
	BetterList<Boundable> cloudBridges = new BetterList<Boundable>();
	/// <summary>
	/// Module seen on the previous CheckForModuleChange call, so the chopper rule is re-evaluated
	/// only when the current module changes.
	/// </summary>
	Module lastModule;

	/// <summary>
	/// Reports the continue count, clamped so a negative stored value reads as 0.
	/// </summary>
	public int ContinuePriceFactor { get { return continuePriceFactor < 0 ? 0 : continuePriceFactor; } }

	/// <summary>
	/// Gives the player the PlayerMovementSpeed method rather than a number, so the speed is
	/// recomputed from the current session and stumble state whenever the player asks for it.
	/// </summary>
	protected override void Initialize(Game game)
	{
		game.Player.MovementSpeed = PlayerMovementSpeed;
		isRessurecting = false;
	}
	
	void ApplicationWillEnterForeground()
	{
	}

	/// <summary>
	/// Opens the pause menu only when the application is being paused, the player is alive, boost
	/// selection is not running and the game is not already paused. Resuming the application does
	/// nothing here.
	/// </summary>
	void ApplicationPaused(bool paused)
	{
		if (!paused) {
			return;
		}
		if (game.Player.IsDead) {
			return;
		}
		if (game.InBoostSelectionMode) {
			return;
		}
		if (game.Paused) {
			return;
		}
		game.GameMenu.OverlayViews.ShowView<PauseMenuView>().Show();
	}

	/// <summary>
	/// With distanceToSkate &lt;= 0 the player is level with or ahead of the camera and runs at
	/// base speed; a positive value means lagging, which adds the catch-up multiplier. During the
	/// first 20% of a stumble the catch-up is skipped and speed ramps from 75% to 100%. For
	/// example, StumblingProgress 0.1 gives Lerp(0.75, 1, 0.5) = 0.875 of base speed.
	/// </summary>
	private float PlayerMovementSpeed()
	{
		float distanceToSkate = game.Session.CameraDistance - game.Session.SkateDistance;
		bool ignoreSlowdown = game.Player.IsStumbling && game.Player.StumblingProgress < 0.2f;
		if (distanceToSkate <= 0 || ignoreSlowdown) {
			return game.Settings.SkateSpeed * game.MovementMultiplier * (ignoreSlowdown ? Mathf.Lerp(0.75f, 1f, game.Player.StumblingProgress / 0.2f) : 1f);
		}
		return game.Settings.SkateSpeed * game.Settings.SkateSpeedCatchUpMultiplier * game.MovementMultiplier;
	}

	/// <summary>
	/// The player counts as dead when flagged dead or when lagging the camera by more than 3 units.
	/// Super skate skips the lag test. For example, camera distance 103 and skate distance 99.5
	/// give a lag of 3.5, which counts as dead.
	/// </summary>
	bool IsPlayerDead()
	{
		if (game.Player.IsDead) {
			return true;
		}
		if (IsSuperSkate) {
			return false;
		}
		float lagBehindCamera = (session.CameraDistance - session.SkateDistance);
		return lagBehindCamera > 3;
	}

	/// <summary>
	/// True once the player drops below the level spawner's bottom anchor. NormalMode treats this
	/// as death, and DeathMode uses it to skip the cloud-bridge window.
	/// </summary>
	bool HasPlayerFallen
	{
		get
		{
			return game.Player.transform.position.y < game.LevelSpawner.BottomAnchor;
		}
	}

	/// <summary>
	/// Subscribes the five handlers that OnDisabled removes again. A pending resurrection keeps the
	/// current session, price factor and pet and only re-enables the camera and HUD. Otherwise a
	/// whole new run is set up.
	/// </summary>
	protected override void OnEnabled()
	{
		game.gameCamera.Reset();
		game.PausedChanged += PauseChanged;
		game.Player.Jumped += HandleGamePlayerJumped;
		UIGlobalEvents.OnPress += HandleUIGlobalEventsOnPress;
		ActivityManager.onNewIntentEvent += ApplicationWillEnterForeground;
		game.ApplicationPaused += ApplicationPaused;
		if (isRessurecting) {
			game.gameCamera.SetEnabled(true);
			game.GameMenu.MainViews.ShowView<InGameView>().Begin();
		} else {
			continuePriceFactor = 0;
			isRessurectedByBoost = false;
			// Only a normal run starts with the camera blended back to its previous position;
			// level-test runs start at full follow.
			cameraOffsetToEnvCamera = Game.PlayThisLevel == null ? 1f : 0f;
			cameraStartPosition = game.gameCamera.transform.position;
			CreateNewGame();
			// Resets any slow-motion or speed-up left over from the previous run before the new
			// one begins.
			Time.timeScale = 1f;
			pet = game.Director.UserSettings.Pets.CurrentPet;

			if (pet != null) {
				pet.Begin(game, game.Player);
			}
			game.MusicPlayer.StartGame(game.Music);
			game.GameMenu.GetView<BoostView>().Show();
			game.Director.UserSettings.Tokens.BeginRun(game);
		}
	}

	void HandleGamePlayerJumped(GamePlayer player, int jumpCounter)
	{
		game.Director.GameEventManager.FireEvent(player.DoubleJump ? GameEventType.DoubleJump : GameEventType.Jump);
	}

	void HandleUIGlobalEventsOnPress(GameObject gameObject, object value)
	{
		uiWasPressed = true;
	}

	/// <summary>
	/// Removes every handler added in OnEnabled and restores normal time scale. The background
	/// effects are left five units below the last spawned element height.
	/// </summary>
	protected override void OnDisabled()
	{
		UIGlobalEvents.OnPress -= HandleUIGlobalEventsOnPress;
		game.PausedChanged -= PauseChanged;
		game.Player.Jumped -= HandleGamePlayerJumped;
		game.gameCamera.SetEnabled(false);
		Time.timeScale = 1f;
		if (pet != null) {
			pet.End();
		}
		ActivityManager.onNewIntentEvent -= ApplicationWillEnterForeground;
		game.ApplicationPaused -= ApplicationPaused;
		if (game.backgroundEffects != null) {
			game.backgroundEffects.SetPosition(5f, game.LevelSpawner.GameElementSpawner.SpawnedPosition.y - 5f);
		}
	}

	/// <summary>
	/// Freezes the player's skin animation while the game is paused and restores normal speed when
	/// it resumes.
	/// </summary>
	void PauseChanged(Game game)
	{
		game.Player.skinner.skin.animationPlayer.TimeScale = game.Paused ? 0f : 1f;
	}

	/// <summary>
	/// The streak multiplier starts at 1 and doubles once for a board ability and once for a
	/// character ability. Having both gives 4. The first super-skate word uses index 0. The player
	/// starts at the main-menu character's position, so the run begins where the menu character
	/// stood.
	/// </summary>
	void CreateNewGame()
	{
		session = new GameSession();
		session.StreakScoreMultiplier = 1;
		if (game.Director.UserSettings.Boards.Current.Definition.ability == SpecialAbility.StreakBonusDoubler) {
			session.StreakScoreMultiplier *= 2;
		}
		if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.StreakBonusDoubler) {
			session.StreakScoreMultiplier *= 2;
		}
		session.SuperSkate.SetWord(game.Director.SuperSkateDatabase.GetNextWord(0));
		session.SuperSkate.AllLettersCollectedChanged += HandleSessionSuperSkateAllLettersCollectedChanged;
		session.StreakCompleted += HandleSessionStreakCompleted;
		session.GrindBonusCompleted += HandleSessionGrindBonusCompleted;
		game.Session = session;
		game.LevelSpawner.GameElementSpawner.Clear(game.StartEnvironment.ModuleSpawnLocation.position);
		game.ResetModules(true);
		MainMenuCharacter activeCharacter = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).ActiveCharacter;
		game.Player.SetPosition(activeCharacter.transform.position);
		game.Player.Reset(game.Settings);

		if (game.IsSpecialAbilityActive(SpecialAbility.TripleJump)) {
			game.Player.MaxJumpCount = 3;
		}
		GameStateMainMenu gameStateMainMenu = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		gameStateMainMenu.EnsureGameAnimationsLoadedForActiveCharacter();
		game.Player.SwitchCharacter(game.Director.UserSettings.Characters.Current);
		game.Player.animator.GameStarted(game);
		game.gameCamera.transform.position = game.StartEnvironment.PlayerLocation.position;
		game.gameCamera.Reset();
		// Places the camera horizontally on the player before the modules are refreshed from the
		// camera view. Vertical movement is off for this call.
		MoveCamera(1f, false);
		UpdateCamera(false);
		game.ControlsEnabled = true;
		game.MovementMultiplier = 1f;
		cameraOffset = 1f;
		game.Director.UserSettings.Characters.GameStarted(game);
		game.Director.UserSettings.Achievements.GameStated(game);
		game.Director.GameEventManager.FireEvent(GameEventType.GameStarted);
		if (game.ShouldUseNightAtlas()) {
			game.Director.GameEventManager.FireEvent(GameEventType.StartNightGame);
		}
		// Resetting here makes the first score change of the run report its full value as the
		// difference.
		lastScore = 0;
	}

	void HandleSessionGrindBonusCompleted(GameSession session, int grindScore)
	{
		game.Director.GameEventManager.FireEvent(GameEventType.Grind, grindScore);
	}

	/// <summary>
	/// Coin streaks give no score event, but every completed streak still fires the activation
	/// event.
	/// </summary>
	void HandleSessionStreakCompleted(GameSession session, int bonusPoints, bool isCoinStreak)
	{
		if (!isCoinStreak) {
			game.Director.GameEventManager.FireEvent(GameEventType.GetStreakBonusScore, bonusPoints);
		}
		game.Director.GameEventManager.FireEvent(GameEventType.StreakBonusActivated);
	}

	/// <summary>
	/// Moves the camera with a vertical smoothing factor of 2 × deltaTime, then lets the game
	/// refresh the modules around the new camera and player x. Passing
	/// adjustForAnchorpointDifference also enables the vertical move.
	/// </summary>
	public void UpdateCamera(bool adjustForAnchorpointDifference)
	{
		MoveCamera(2f * Time.deltaTime, adjustForAnchorpointDifference);
		game.UpdateModulesFromCamera(game.gameCamera.camera, game.Player.transform.position.x, adjustForAnchorpointDifference);
	}

	/// <summary>
	/// The x position uses cameraOffset before it is eased this frame, so each easing step shows
	/// one frame later. Vertical target is the camera's zone height, falling back to the current
	/// start anchor, then to the current y (no vertical change). Near the start the result is
	/// blended toward cameraStartPosition by the eased curve. For example, a remaining weight of
	/// 0.5 gives an EaseInOut value of 0.5, a halfway blend.
	/// </summary>
	private void MoveCamera(float smooth, bool moveUpAndDown)
	{
		Vector3 position = game.gameCamera.transform.position;
		position.x = game.Player._transform.position.x + cameraOffset;
		cameraOffset = Mathf.Lerp(cameraOffset, game.Player.IsDead ? -1 : 1, Time.deltaTime * 2f);
		position.z = 0f;
		if (moveUpAndDown) {
			float zoneHeight;
			if (!game.gameCamera.GetZoneHeight(out zoneHeight)) {
				zoneHeight = (game.LevelSpawner.HasCurrentStartAnchor ? game.LevelSpawner.CurrentStartAnchor.y : position.y);
			}
			position.y = Mathf.Lerp(position.y, zoneHeight, smooth);
		}
		if (cameraOffsetToEnvCamera > 0) {
			position = Vector3.Lerp(position, cameraStartPosition, cameraStartOffsetCurve.Evaluate(cameraOffsetToEnvCamera));
			cameraOffsetToEnvCamera -= Time.deltaTime;
		}
		else {
			cameraOffsetToEnvCamera = 0;
		}
		game.gameCamera.transform.position = position;
	}

	/// <summary>
	/// The loop fiber is registered in the manual bucket, so it advances only through Step here and
	/// freezes while the game is paused. CheckForModuleChange still runs during pause. The OnExit
	/// terminates the inner fiber whenever this state's logic ends.
	/// </summary>
	protected override IEnumerator Logic()
	{
		gameLoop = new Fiber(NormalMode(true), FiberBucket.Manual);
		yield return new Fiber.OnExit(delegate()
		{
			gameLoop.Terminate();
		});
		while (true) {
			if (!game.Paused) {
				gameLoop.Step();
			}
			CheckForModuleChange();
			yield return null;
		}
	}

	/// <summary>
	/// When the current module changes to a non-null module, the helicopter is disallowed in
	/// modules that contain an office building element and allowed elsewhere.
	/// </summary>
	void CheckForModuleChange()
	{
		if (lastModule == game.LevelSpawner.GameElementSpawner.CurrentModule) {
			return;
		}
		lastModule = game.LevelSpawner.GameElementSpawner.CurrentModule;
		if (lastModule == null) {
			return;
		}
		bool chopperAllowed = !IsModuleOffice(lastModule);
		game.Helicopter.ChopperAllowed = chopperAllowed;
	}

	/// <summary>
	/// Scans the module's elements and returns true on the first one whose pool is named
	/// "BuildingOffice". Elements without a pool are skipped.
	/// </summary>
	bool IsModuleOffice(Module module)
	{
		for (int i = 0; i < module.elements.Count; i++) {
			if (module.elements[i].pool == null) {
				continue;
			}
			if (module.elements[i].pool.Name == "BuildingOffice") {
				return true;
			}
		}
		return false;
	}

	bool IsSuperSkate
	{
		get { return session.SuperSkate.AllLettersCollected; }
	}

	/// <summary>
	/// Updates the player, then the session, then grind points. The camera distance advances at
	/// base skate speed unless the player stands still; a lagging player falls further behind,
	/// which PlayerMovementSpeed answers with catch-up. Distance events fire only when the integer
	/// display distance changes. For example, 41 to 43 reports 2 meters.
	/// </summary>
	void UpdatePlayer()
	{
		game.Player.UpdatePlayer();
		game.Session.Update(game.Settings);
		if (game.Player.IsGrinding) {
			float multiplier = 1f;
			if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.GrindBonusExtra) {
				multiplier = game.Settings.GrindBonusAbilityMultiplier;
			}
			game.Session.GiveGrind(game.Settings.GrindScorePerSecond * Time.deltaTime * multiplier, game.Settings.GrindBonusPctPerSecond);
		}
		if (!game.Player.StandingStill) {
			game.Session.UpdateCameraDistance(game.Settings.SkateSpeed * game.MovementMultiplier * Time.deltaTime);
		}
		int previousSkateDistance = game.Session.SkateDistanceDisplayValue;
		game.Session.UpdateSkateDistance(game.Player.Velocity.x);
		int currentSkateDistance = game.Session.SkateDistanceDisplayValue;
		if (currentSkateDistance != previousSkateDistance) {
			int skateDifference = currentSkateDistance - previousSkateDistance;
			game.Director.GameEventManager.FireEvent(GameEventType.MeterSkated, skateDifference);
			for (int i = 0; i < game.Player.ActivePowerups.Count; i++) {
				game.Player.ActivePowerups[i].SkateDistanceChanged(skateDifference);
			}
			
			// The without-grinding counter first receives the meters just skated. While grinding
			// it is then set to an absolute 0, and the meters count as grind meters instead.
			game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithoutGrinding, skateDifference);
			if (game.Player.IsGrinding) {
				game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithoutGrinding, 0, true);
				game.Director.GameEventManager.FireEvent(GameEventType.GrindMeters, skateDifference);
			}
			// While no coin streak has been missed, the whole display distance is sent as an
			// absolute value.
			if (game.Session.CoinStreaksMissed == 0) {
				game.Director.GameEventManager.FireEvent(GameEventType.CollectEveryCoinForDistance, currentSkateDistance, true);
			}
			
		}
		// GetScore always carries the absolute score. GetScoreWithoutPower is reset to 0 while any
		// powerup is active and otherwise grows by the difference. For example, 100 to 150 with no
		// powerup adds 50.
		int scoreValue = game.Session.ScoreDisplayValue;
		if (scoreValue != lastScore)
		{
			int scoreDiff = scoreValue - lastScore;
			lastScore = scoreValue;
			game.Director.GameEventManager.FireEvent(GameEventType.GetScore, scoreValue, true);
			if (game.Player.ActivePowerups.Count > 0)
			{
				game.Director.GameEventManager.FireEvent(GameEventType.GetScoreWithoutPower, 0, true);
			}
			else
			{
				game.Director.GameEventManager.FireEvent(GameEventType.GetScoreWithoutPower, scoreDiff);
			}
		}
	}

	/// <summary>
	/// Without the HoverJump ability, a fresh press jumps. With HoverJump, holding the button while
	/// the player's DoubleJump is set keeps a minimum velocity so the player hovers; otherwise a
	/// fresh press jumps. Input is ignored in a frame where a UI element was pressed.
	/// </summary>
	void UpdateControls()
	{
		if (game.ControlsEnabled && !uiWasPressed) {
			bool isMouseButtonDown = false;
			if (!game.IsSpecialAbilityActive(SpecialAbility.HoverJump)) {
				isMouseButtonDown = Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space);
				if (isMouseButtonDown) {
                    game.Player.Jump(false);	
				}
				
			}
			else if (game.Player.DoubleJump) {
				isMouseButtonDown = Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space);
				if (isMouseButtonDown) {
					game.Player.SetMinimumVelocity(game.Settings.HoverJumpMinimumVelocity);
				}
			}
			else if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space)) {
				game.Player.Jump(false);
			}
		}
		uiWasPressed = false;
	}

	/// <summary>
	/// Logic passes true only for the first entry. The return from super skate passes false,
	/// skipping the helicopter reveal and boost selection. A resurrection skips tutorial and boosts
	/// and goes through RessurectingAndSuperSkater. Clearing isRessurecting afterwards makes later
	/// deaths end the run normally.
	/// </summary>
	IEnumerator NormalMode(bool showBoostSelection)
	{
		if ((!isRessurecting) && showBoostSelection) {
			yield return RevealChopperState();
		}
		game.Player.LimitsEnabled = false;
		game.Player.GravityMultiplier = 1f;
		if (!isRessurecting) {
			if (game.Director.UserSettings.TutorialActive) {
				yield return Tutorial();
			}
			else {
				if (showBoostSelection) {
					yield return BoostSelectionMode();
				}
			}
		}
		else {
			// Any resurrection not caused by a continue purchase counts as coming from a boost.
			// DeathMode uses this to clear boosts on the next death.
			isRessurectedByBoost = !isRessurectingFromContinue;
			RessurectingAndSuperSkater();
		}
		isRessurecting = false;
		while (true) {
			UpdateControls();
			UpdatePlayer();
			if (pet != null) {
				pet.Step();
			}
			UpdateCamera(true);
			// Time scale is 1 plus the settings curve evaluated at twice the session's time-scale
			// distance, so the game speeds up as the run lengthens. Holding T multiplies the
			// result by 5 and holding L divides it by 5.
			int scaler = Mathf.Clamp(Mathf.FloorToInt(game.Session.TimeScaleDistance / 250), 0, 5);
            float curveScale = game.settings.timeScaleCurve.Evaluate(game.Session.TimeScaleDistance * 2f);
			Time.timeScale = 1f + curveScale;
			if (Input.GetKey(KeyCode.T)) {
				Time.timeScale *= 5;
			}
			if (Input.GetKey(KeyCode.L)) {
				Time.timeScale /= 5;
			}
			// With DebugView.FlyPlayer set, the death checks and the last-alive position are both
			// skipped.
			if (!DebugView.FlyPlayer) {
				if (IsPlayerDead() || HasPlayerFallen) {
					// DeathMode runs nested inside this loop. If it resurrects rather than
					// changing state, control returns here.
					yield return DeathMode();
				}
				else {
					lastAlivePosition = game.Player.LastGroundedPosition;
				}
			}
			yield return null;
		}
	}

	void HandleSessionSuperSkateAllLettersCollectedChanged(GameSessionSuperSkate superSkate)
	{
		if (superSkate.AllLettersCollected) {
			StartSuperSkateMode();
		}
	}

	/// <summary>
	/// In level-test runs super skate starts only when forced. The resurrection path forces it.
	/// </summary>
	void StartSuperSkateMode(bool force = false, bool isRessurecting = false)
	{
		if (Game.PlayThisLevel != null && !force) {
			return;
		}
		gameLoop.Start(SuperSkateMode(isRessurecting));
	}

	/// <summary>
	/// Each frame the player and camera update normally first. The camera's vertical position is
	/// then overridden by a curve blend from source to source + moveOffset, with x following the
	/// camera. The player is held at its starting offset from the camera or, with movePlayerToTop,
	/// blended toward a point 2 units above the start camera. The loop runs one frame past duration
	/// so the blend ends at curve(1).
	/// </summary>
	IEnumerator SuperSkateMoveCamera(Vector3 moveOffset, float duration, AnimationCurve curve, bool movePlayerToTop)
	{
		Vector3 sourcePosition = game.gameCamera.transform.position;
		Vector3 destPosition = game.gameCamera.transform.position + moveOffset;
		Vector3 offset = game.Player.transform.position - sourcePosition;
		Vector3 topLeft = sourcePosition + new Vector3(0f, 2f, 0f);
		topLeft.x = game.Player.transform.position.x;
		topLeft.z =  game.Player.transform.position.z;
		Vector3 topLeftOffset = topLeft - sourcePosition;
		float timer = 0f;
		while (true) {
			float progress = curve.Evaluate(Mathf.Clamp01(timer / duration));
			UpdatePlayer();
			UpdateCamera(false);
			sourcePosition.x = game.gameCamera.transform.position.x;
			destPosition.x = sourcePosition.x;
			game.gameCamera.transform.position = Vector3.Lerp(sourcePosition, destPosition, progress);
			Vector3 playerPos = game.Player.transform.position;
			playerPos = game.gameCamera.transform.position +  (movePlayerToTop ? Vector3.Lerp(offset, topLeftOffset, progress) : offset);
			playerPos.x = game.Player.transform.position.x;
			playerPos.z = game.Player.transform.position.z;
			game.Player.transform.position = playerPos;
			game.Player.SetPosition(game.Player.transform.position);
			if (timer > duration) {
				break;
			}
			timer += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Moves the movement multiplier linearly from its current value to dest. For example, 1 to 3
	/// over 1 second gives 2 at half a second. One frame runs past the duration so dest is always
	/// reached.
	/// </summary>
	IEnumerator SetMoveSpeed(float dest, float duration)
	{
		float source = game.MovementMultiplier;
		float timer = 0f;
		while (true) {
			game.MovementMultiplier = Mathf.Lerp(source, dest, Mathf.Clamp01(timer / duration));
			if (timer > duration) {
				break;
			}
			timer += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Runs in phases. First a zoom-in while the player nearly stands still at multiplier 0.05
	/// during the super-skate view. Then a timed fly-up to a separate level 27.5 units above. Then
	/// 9.5 seconds of hold-to-rise flight and a timed landing onto the landing level. Finally a
	/// Goto back into NormalMode. Active Jet powerups are ended, and every hit's damage is zeroed
	/// for the whole mode.
	/// </summary>
	IEnumerator SuperSkateMode(bool isRessurecting = false)
	{
		game.Director.gameActivityManager.addProgress(ActivityConstants.Super_Skater_Type, 1, false);
		game.LoadGameElementAtlasAccordingToTime();
		game.LevelSpawner.ModuleGameElementSpawner.MinMaxAdjust = new Vector2(0f, 10f);
		game.MusicPlayer.PlayMusic(game.Music.SuperSkate);
		game.Director.GameEventManager.FireEvent(GameEventType.ActivateSuperSkate);
		for (int i = 0; i < game.Player.ActivePowerups.Count; i++) {
			Powerup powerup = game.Player.ActivePowerups[i];
			if (powerup is Jet) {
				powerup.End();
			}
		}
		if (game.Player.IsPowerUpActive(PowerupType.Magnet)) {
			game.Director.GameEventManager.FireEvent(GameEventType.ActivateSuperSkateWhileMagnetIsActive);
		}
		game.Player.trailEffect.gameObject.SetActive(false);
		GameEventManager.EventHandler coinPickedUpEvent = delegate(GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
		{
			if (gameEvent == GameEventType.PickupCoin) {
				manager.FireEvent(GameEventType.PickupCoinsWhileInSuperSkate);
			}
		};
		game.Director.GameEventManager.OnEvent += coinPickedUpEvent;
		GamePlayer.HitEventHandler hit = delegate(GamePlayer player, GamePlayer.HitInfo hitInfo)
		{
			hitInfo.Damage = 0;
		};
		game.Player.StopGrinding();
		game.Player.GrindingDisabled = true;
		game.Player.SuperSkateModeActive = true;
		game.Player.OnHit += hit;
		
		// Undoes the spawner adjustment, hit and coin handlers, music, grinding and mode flags
		// however the mode exits, including early termination of the fiber.
		yield return new Fiber.OnExit(delegate()
		{
			game.LevelSpawner.ModuleGameElementSpawner.MinMaxAdjust = Vector2.zero;
			game.Player.OnHit -= hit;
			game.Director.GameEventManager.OnEvent -= coinPickedUpEvent;
			game.MusicPlayer.StartGame(game.Music);
			game.Player.GrindingDisabled = false;
			game.Player.SuperSkateModeActive = false;
		});
		game.Director.Sounds.characterSuperSkateActivated.Play();
		game.Player.StandingStillDisabled = true;
		bool flyUpFinished = false;
		float zoomInDuration = 0.4f;
		SuperSkateView superSkateView = game.GameMenu.OverlayViews.PushView<SuperSkateView>();
		superSkateView.Show(0f);
		// The animator is given a predicate that stays true until the fly-up's 0.8 second event
		// sets flyUpFinished.
		game.Player.animator.BeginSuperSkate(() => !flyUpFinished, superSkateView.TotalDuration + zoomInDuration);
		game.Director.ParticleEffects.enemiesPuff.Play(game.transform.position, true);
		game.Director.ParticleEffects.shockwave.Play(game.transform.position, true);
		yield return game.gameCamera.AnimateToCamera(game.gameCamera.SuperSkateView, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), zoomInDuration, game.Player.transform.position.y + 0.8f, null);
		game.MovementMultiplier = 0.05f;
		// During the view the player may rise but never sinks below the height at which the
		// zoom-in ended.
		float minY = game.Player.transform.position.y;
		float timer = superSkateView.TotalDuration + zoomInDuration;
		while (timer > 0f) {
			timer -= Time.deltaTime;
			UpdatePlayer();
			Vector3 pos = game.Player.transform.position;
			pos.y = Mathf.Max(minY, pos.y);
			game.Player.transform.position = pos;
			UpdateCamera(false);
			yield return null;
		}
		game.MovementMultiplier = 1f;
		game.Player.ResetStumble();
		game.Player.trailEffect.TurnOn();
		Vector3 moveOffset = new Vector3(0f, 27.5f, 0f);
		Vector3 targetPosition = game.gameCamera.transform.position + moveOffset;
		// Vertical limits for the player relative to the camera's y during flight: 1 unit below to
		// 1.9 units above.
		float min = -1f;
		float max = 1.9f;
		ParticleSystem speedStreaks = null;
		// The speed-streak effect exists only after the 0.8 second event, so pauses before that
		// are ignored.
		System.Action<Game> handlePause = delegate(Game g)
		{
			if (speedStreaks == null) {
				return;
			}
			if (g.Paused) {
				speedStreaks.Pause();
				return;
			}
			speedStreaks.Play();
		};
		game.PausedChanged += handlePause;
		float superSkateDuration = 9.5f;
		game.Player.superSkateMagnetTime = superSkateDuration;
		// At 0.5 seconds the super-skate level is pushed and the spawner is cleared just ahead of
		// the raised camera position. At 0.8 seconds the speed streaks start and grinding is
		// re-enabled. A magnet is also granted, with range 2.45 on a continue resurrection or 1.45
		// for the SuperSkateMagnet ability, both with doubled acceleration.
		yield return FiberHelper.Compound(new IEnumerator[] {
			SuperSkateMoveCamera(moveOffset, 1f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), false),
			FiberHelper.Combine(new IEnumerator[]
			{
				FiberHelper.Wait(0.5f),
				game.gameCamera.AnimateToOriginal(AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), 0.5f)
			}),
			FiberAnimations.TimedEvent(0.5f, delegate()
			{
				game.LevelSpawner.PushLevel(game.Settings.SuperSkateLevel, 0);
				game.LevelSpawner.GameElementSpawner.Clear(targetPosition + new Vector3(3f, min, 0f));
				game.UpdateModulesFromCamera(game.gameCamera.camera, game.Player.transform.position.x, false);
			}),
			SetMoveSpeed(game.Settings.SuperSkateMultiplierSpeed, 1f),
			FiberAnimations.TimedEvent(0.8f, delegate()
			{
				flyUpFinished = true;
				speedStreaks = game.Director.ParticleEffects.superSkateSpeedField.Play(Vector3.zero, false);
				speedStreaks.transform.parent = game.gameCamera.transform;
				speedStreaks.transform.position = game.Player.transform.position + new Vector3(8f, 0f, 0f);
				game.Player.GrindingDisabled = false;
				if (isRessurecting) {
					Powerup powerup = game.UsePowerup(game.Powerups.GetPowerupGUIDFromType(PowerupType.Magnet), game.Player);
					Magnet magnet = powerup as Magnet;
					if (magnet != null) {
						magnet.Range = 2.45f;
						magnet.Acceleration *= 2f;
					}
				}
				else if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.SuperSkateMagnet) {
					Powerup powerup = game.UsePowerup(game.Powerups.GetPowerupGUIDFromType(PowerupType.Magnet), game.Player);
					Magnet magnet = powerup as Magnet;
					if (magnet != null) {
						magnet.Range = 1.45f;
						magnet.Acceleration *= 2f;
					}
				}

				
			})
		});
		// Gravity is switched off so that the loop below fully controls the player's vertical
		// movement.
		game.Player.GravityMultiplier = 0f;
		bool lastButtonDown = false;
		game.gameCamera.AnimateCamera(game.gameCamera.SuperSkatePlayingView, 1f, null);
		while (true) {
			game.Player.Limits = new Vector2(game.gameCamera.transform.position.y + min, game.gameCamera.transform.position.y + max);
			game.Player.LimitsEnabled = true;
			if (game.Paused && !speedStreaks.isPaused) {
				speedStreaks.Pause();
			}
			else if (!game.Paused && speedStreaks.isPaused) {
				speedStreaks.Play();
			}
			InControl.InputDevice device = InControl.InputManager.ActiveDevice;
			// A fresh press raises vertical speed to at least the impulse. Holding adds upward
			// force each frame, capped at the maximum force. Releasing adds the super-skate
			// gravity, floored at the maximum gravity value. The mode ends once 9.5 seconds of
			// scaled frame time have passed.
			bool buttonDown = Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space) || device.Action1.IsPressed;
			Vector3 movement = game.Player.Movement;
			if (buttonDown != lastButtonDown) {
				lastButtonDown = buttonDown;
				if (buttonDown) {
					movement.y = Mathf.Max(movement.y, game.Settings.SuperSkateImpulse);
				}
			}
			if (buttonDown) {
				movement.y += game.Settings.SuperSkateUpwardsForce * Time.deltaTime;
				if (movement.y > game.Settings.SuperSkateMaximumForce) {
					movement.y = game.Settings.SuperSkateMaximumForce;
				}
			}
			else {
				movement.y += game.Settings.SuperSkateGravity * Time.deltaTime;
				if (movement.y < game.Settings.SuperSkateMaximumGravity) {
					movement.y = game.Settings.SuperSkateMaximumGravity;
				}
			}
			game.Player.Movement = movement;
			UpdatePlayer();
			UpdateCamera(false);
			superSkateDuration -= Time.deltaTime;
			if (superSkateDuration < 0f) {
				break;
			}
			yield return null;
		}
		bool hasLanded = false;
		game.Player.animator.EndSuperSkate(() => !hasLanded);
		game.Player.StopGrinding();
		game.Player.animator.grindParticleEffect.Stop();
		// The landing spot is the camera position moved back down by the fly-up offset and 6 units
		// to the left.
		Vector3 endPositon = game.gameCamera.transform.position - moveOffset + new Vector3(-6f, 0f, 0f);
		game.Director.ParticleEffects.superSkateSpeedField.Despawn(speedStreaks, 0f);
		game.gameCamera.AnimateToNormal(1f);
		game.Player.trailEffect.TurnOff();
		// At 0.75 seconds into the descent the word is cleared, the super-skate level is popped,
		// and the landing level is pushed and spawned around the end position.
		yield return FiberHelper.Compound(new IEnumerator[] {
			SuperSkateMoveCamera(-moveOffset, 1f, game.Settings.SuperSkateLandCurve, true),
			FiberAnimations.TimedEvent(0.75f, delegate()
			{
				game.Session.SuperSkate.SetWord(null);
				game.LevelSpawner.PopLevel();
				game.LevelSpawner.GameElementSpawner.Clear(endPositon);
				game.LevelSpawner.PushLevel(game.Settings.SuperSkateLandingLevel, 6);
				game.LevelSpawner.Update(game.gameCamera.camera, game.Player.transform.position.x);
			}),
			SetMoveSpeed(1f, 1f)
		});
		game.Player.Movement = new Vector3(0f, -10f, 0f);
		hasLanded = true;
		game.MovementMultiplier = 1f;
		// The next word is chosen from the number of super skates activated so far. The
		// FrequentFlyer ability starts each new word with one letter already collected.
		game.Session.SuperSkate.SetWord(game.Director.SuperSkateDatabase.GetNextWord(game.Session.SuperSkate.ActivatedCounter));
		if (game.IsSpecialAbilityActive(SpecialAbility.FrequentFlyer)) {
			session.SuperSkate.CollectLetter();
		}
		game.PausedChanged -= handlePause;
		game.Player.StandingStillDisabled = false;
		// Replaces this routine with a fresh NormalMode that skips the reveal and boost selection.
		yield return new Fiber.Goto(NormalMode(false));
	}

	/// <summary>
	/// All powerups are cleared and movement stops. The OnExit restores normal movement however the
	/// routine ends. When the run had already been resurrected by a boost, its boosts are cleared
	/// before the end-game checks.
	/// </summary>
	IEnumerator DeathMode()
	{
		game.Player.ClearPowerups();
		game.MovementMultiplier = 0f;
		yield return new Fiber.OnExit(delegate()
		{
			game.MovementMultiplier = 1f;
		});
		if (isRessurectedByBoost) {
			game.Player.ClearBoosts();
		}
		game.GameMenu.MainViews.ClearViews();
		game.gameCamera.AnimateCamera(game.gameCamera.GameOverView, 1f, game.Player.transform);
		cloudBridges.Clear();
		BetterList<GameElementTraits> elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;
		for (int i = 0; i < elements.size; i++) {
			CloudBridge cloudBridge = elements[i] as CloudBridge;
			if (cloudBridge != null) {
				cloudBridges.Add(cloudBridge.GetComponent<Boundable>());
			}
		}
		// A player who did not fall below the anchor gets a 1.2 second window. If they sink more
		// than 1.6 units below the top of a cloud bridge's bounds within its x range, in the
		// bridge's local space, the state switches to FallingDown. For example, bounds max.y 2
		// gives a threshold of 0.4.
		if (!HasPlayerFallen) {
			float timer = 1.2f;
			while (timer > 0f) {
				bool insideBridge = false;
				for (int i = 0; i < cloudBridges.size; i++) {
					Boundable cb = cloudBridges[i];
					Vector3 p = cb.transform.InverseTransformPoint(game.Player.transform.position);
					if (p.y < cb.Bounds.max.y + -1.6f) {
						if (p.x >= cb.Bounds.min.x) {
							if (p.x <= cb.Bounds.max.x) {
								insideBridge = true;
								break;
							}
						}
					}
				}
				if (insideBridge) {
					game.CurrentState = Game.State.FallingDown;
					yield break;
				}
				UpdatePlayer();
				UpdateCamera(false);
				timer -= Time.deltaTime;
				yield return null;
			}
		}
		else {
			game.CurrentState = Game.State.FallingDown;
		}
		// The continue offer runs without repositioning the player and without waiting on any
		// extra condition.
		yield return EndGame(false, null);
	}

	/// <summary>
	/// Closes the shield cooldown on the HUD, which is found by its spawned object name. Only a
	/// continue purchase then also plays the continue sound and forces super skate with the
	/// resurrection magnet.
	/// </summary>
	void RessurectingAndSuperSkater()
	{
		GameObject inGameView = GameObject.Find("InGameView(Clone)");
		InGameView inGameViewScript = inGameView.GetComponent<InGameView>();
		inGameViewScript.closeShieldCD();
		if (!isRessurectingFromContinue){
			return;
		}
		game.Director.Sounds.continueClicked.Play();
		game.Player.StandingStillDisabled = true;
		StartSuperSkateMode(true, isRessurecting: true);
	}

	/// <summary>
	/// Flight-based resurrection used only after a continue. The player is shielded from hits and
	/// flown toward a point one unit above the camera at triple speed. This goes on until the
	/// current module is the landing level's first module and the player is above ground. On exit,
	/// enemies near the player are bombed and speed, flags and the rocket sound are restored.
	/// </summary>
	IEnumerator Ressurecting()
	{
		if (!isRessurectingFromContinue) {
			yield break;
		}
		FlyLogic flyLogic = new FlyLogic(game, game.Player);
		game.Director.Sounds.continueClicked.Play();
		AudioSource rocketSoundLoop = game.Director.Sounds.powerupRocketLoop.Play();
		GamePlayer.HitEventHandler hitMethod = delegate(GamePlayer player, GamePlayer.HitInfo hitInfo)
		{
			hitInfo.Damage = 0;
		};
		game.Player.OnHit += hitMethod;
		game.Player.IsResurrecting = true;
		Level levelToLandOn = game.Settings.SuperSkateLandingLevel;
		string moduleToLandOnID = levelToLandOn.pools[0].modules[0].module;
		game.LevelSpawner.PushLevel(levelToLandOn, 2);
		game.MovementMultiplier = 3f;
		yield return new Fiber.OnExit(delegate()
		{
			game.Player.OnHit -= hitMethod;
			game.Player.IsResurrecting = false;
			BombLogic bombLogic = new BombLogic(game);
			bombLogic.BombEnemies(game.Player.transform.position, 3f);
			flyLogic.End();
			game.MovementMultiplier = 1f;
			if (rocketSoundLoop != null) {
				GameObject.Destroy(rocketSoundLoop.gameObject);
				rocketSoundLoop = null;
			}
		});
		game.Player.StandingStillDisabled = true;
		UpdatePlayer();
		float timer = 3f;
		flyLogic.Begin(game.Player.transform.position, timer, true, true);
		BombLogic launchBombLogic = new BombLogic(game);
		launchBombLogic.BombEnemies(game.Player.transform.position, 9f);
		while (true) {
			UpdatePlayer();
			UpdateCamera(true);
			Vector3 wantedPlayerPosition = game.gameCamera.transform.TransformPoint(new Vector3(0f, 1f, 0f));
			flyLogic.FlyTowards(wantedPlayerPosition);
			if (game.LevelSpawner.GameElementSpawner.CurrentModule != null && game.LevelSpawner.GameElementSpawner.CurrentModule.ID == moduleToLandOnID && flyLogic.IsAboveGround()) {
				break;
			}
			timer -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Level-test runs skip boost selection. Free head-start and shield abilities add one item to
	/// the inventory before the menu buttons refresh. The timer counts scaled time, so the 3 second
	/// selection lasts longer in real time while slowed. The skip button appears after 1 second.
	/// Pressing Go fills the timer, ending the loop on its next check.
	/// </summary>
	IEnumerator BoostSelectionMode()
	{
		BoostView boostView = game.GameMenu.GetView<BoostView>();
		if (Game.PlayThisLevel != null) {
			yield break;
		}
		bool anyBoostsAdded = false;
		if (game.IsSpecialAbilityActive(SpecialAbility.FreeHeadStart)) {
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Headstart, 1);
			anyBoostsAdded = true;
		}
		if (game.IsSpecialAbilityActive(SpecialAbility.FreeShield)) {
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Shield, 1);
			anyBoostsAdded = true;
		}
		if (anyBoostsAdded) {
			boostView.boostMenu.UpdateButtons();
		}
		game.gameCamera.AnimateCamera(game.gameCamera.BoostModuleView, 1f, null);
		game.Player.Limits = new Vector2(0f, float.MaxValue);
		game.Player.LimitsEnabled = true;
		game.InBoostSelectionMode = true;
		float oldTimeScale = Time.timeScale;
		float timeScaleWhenPaused = oldTimeScale;
		// While paused, normal time scale is restored so the pause UI runs normally. The slowed
		// value is reapplied when the game resumes.
		System.Action<Game> pauseChanged = delegate(Game g)
		{
			if (g.Paused) {
				timeScaleWhenPaused = Time.timeScale;
				Time.timeScale = 1f;
			}
			else {
				Time.timeScale = timeScaleWhenPaused;
			}
		};
		game.PausedChanged += pauseChanged;
		yield return new Fiber.OnExit(delegate()
		{
			game.InBoostSelectionMode = false;
			game.gameCamera.AnimateToNormal(1f);
			game.Player.LimitsEnabled = false;
			Time.timeScale = oldTimeScale;
			game.PausedChanged -= pauseChanged;
		});
		float timeScaleTarget = 0.5f;
		float duration = 3f;
		float timer = 0f;
		boostView.OnGoClicked = delegate()
		{
			timer = duration;
			timeScaleTarget = oldTimeScale;
		};
		while (timer < duration) {
			if (timer > 1f) {
				boostView.ShowSkip();
			}
			if (Time.timeScale > 0f && timer > 0.2f) {
				// Eases time scale toward 0.5 once 0.2 seconds have passed. Dividing deltaTime by
				// the current scale converts it to real time, so the easing speed does not shrink
				// as the game slows.
				Time.timeScale = Mathf.Lerp(Time.timeScale, timeScaleTarget, 12f * (Time.deltaTime / Time.timeScale));
			}
			UpdatePlayer();
			UpdateCamera(false);
			timer += Time.deltaTime;
			yield return null;
		}
		// Each activated boost with stock is consumed once. It stays activated only if stock
		// remains: amount 2 becomes 1 and stays active, while amount 1 becomes 0 and is
		// deactivated. Settings are saved when anything was used, and an achievement fires when
		// the count reaches the number of boost types.
		int boostActivatedCounter = 0;
		for (int i = 0; i < game.Director.UserSettings.Boosts.Entities.Count; i++) {
			Boost boost = game.Director.UserSettings.Boosts.Entities[i];
			if (boost.Amount > 0 && boost.IsActivated) {
				boost.Amount--;
				boost.IsActivated = boost.Amount > 0;
				GameObject go = (GameObject)GameObject.Instantiate(boost.Definition.Prefab);
				game.Player.ActivateBoost(game, go.GetComponent<BoostBehaviour>());
				boostActivatedCounter++;
			}
		}
		if (boostActivatedCounter > 0) {
			game.SaveUserSettings();
			if (boostActivatedCounter >= game.Director.UserSettings.Boosts.Entities.Count) {
				game.Director.GameEventManager.FireEvent(GameEventType.ActivateAllBoostsInAGame);
			}
		}
		// Without an active shield, the RegenerateShield ability spawns one in its deactivated
		// state. An existing shield is activated.
		ShieldBoost shield = game.Player.GetActiveBoost<ShieldBoost>();
		if (shield == null) {
			if (game.IsSpecialAbilityActive(SpecialAbility.RegenerateShield)) {
				BoostDefinition shieldDefinition = game.Director.boostDatabase.GetDefinitionFromShopItemType(ShopItemType.Shield);
				GameObject go = (GameObject)GameObject.Instantiate(shieldDefinition.Prefab);
				shield = go.GetComponent<ShieldBoost>();
				game.Player.ActivateBoost(game, shield);
				shield.Deactivate();
			}
		}
		else {
			shield.Activate();
		}
		// Any boost tied to the current character's ability, then to the current board's ability,
		// is activated for the run.
		BoostBehaviour behaviour = game.Director.abilityDatabase.GetAbilityBoost(game.Director.UserSettings.Characters.Current.Definition.Ability);
		if (behaviour != null) {
			game.Player.ActivateBoost(game, behaviour);
		}
		behaviour = game.Director.abilityDatabase.GetAbilityBoost(game.Director.UserSettings.Boards.Current.Definition.ability);
		if (behaviour != null) {
			game.Player.ActivateBoost(game, behaviour);
		}
		if (game.IsSpecialAbilityActive(SpecialAbility.FrequentFlyer)) {
			session.SuperSkate.CollectLetter();
		}
	}

	/// <summary>
	/// Explodes every spawned enemy and picks up every spawned coin, using the false argument to
	/// Pickup.
	/// </summary>
	public void RemoveCoinsAndEnemies()
	{
		BetterList<GameElementTraits> elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;
		for (int i = 0; i < elements.size; i++) {
			GameElementTraits geTraits = elements[i];
			IEnemy enemy = geTraits as IEnemy;
			if (enemy != null) {
				enemy.Explode();
			}
			Coin coin = geTraits as Coin;
			if (coin != null) {
				coin.Pickup(false);
			}
		}
	}

	public delegate bool EndGameWaiter();

	/// <summary>
	/// Boosts get the game-over callback in descending priority order, and any of them may set
	/// shouldCancel to prevent the end. Otherwise a continue is offered at 1 diamond doubled
	/// min(continuePriceFactor, 6) times: 0 gives 1, 2 gives 4, and 6 or more gives 64. The camera
	/// keeps updating while the offer is open. A continue or a boost cancel leads to resurrection;
	/// otherwise the optional waiter must return true before game over.
	/// </summary>
	public IEnumerator EndGame(bool repositionPlayer, EndGameWaiter endGameWaiter)
	{
		bool shouldCancel = false;
		game.Player.ActiveBoosts.Sort((BoostBehaviour a, BoostBehaviour b) => b.OnGameOverPriority().CompareTo(a.OnGameOverPriority()));
		for (int i = 0; i < game.Player.ActiveBoosts.Count; i++) {
			game.Player.ActiveBoosts[i].OnGameOver(ref shouldCancel);
		}
		// The shield's visuals are hidden during the offer and shown again only if the game is
		// resurrected.
		ShieldBoost shield = game.Player.GetActiveBoost<ShieldBoost>();
		if (shield != null) {
			shield.ShowVisuals(false);
		}
		bool continueClicked = false;
		if (!shouldCancel) {
			ShopItem item = new ShopItem();
			item.Type = ShopItemType.LabelSplitter;
			item.DiamondPrice = 1;
			for (int i = 0; i < Mathf.Min(continuePriceFactor, 6); i++) {
				item.DiamondPrice *= 2;
			}
			Time.timeScale = 1f;
			bool finished = false;
			ContinueView.ContinueType continueTypeUsed = ContinueView.ContinueType.None;
			game.GameMenu.OverlayViews.ShowView<ContinueView>().Show(new System.Action<ContinueView.ContinueType>((ContinueView.ContinueType continueType) =>
			{
				continueTypeUsed = continueType;
				continueClicked = continueType != ContinueView.ContinueType.None;
				finished = true;
				if (continueType == ContinueView.ContinueType.HardCurrency)
				{
					continuePriceFactor++;
				}
			}), item);
			while (!finished) {
				UpdateCamera(false);
				yield return null;
			}
			if (continueClicked) {
				session.ContinuesUsed++;
				game.Director.Analytics.LogContinueUsed(continueTypeUsed);
				shouldCancel = true;
			}
		}
		if (!shouldCancel) {
			if (endGameWaiter != null) {
				while (true) {
					if (endGameWaiter()) {
						break;
					}
					yield return null;
				}
			}
			RemoveCoinsAndEnemies();
			game.Director.GameEventManager.FireEvent(GameEventType.DieAt, session.SkateDistanceDisplayValue);
			game.CurrentState = Game.State.GameOver;
		}
		else {
			game.Session.ResetDeathType();
			RessurectGame(repositionPlayer, continueClicked);
			if (shield != null) {
				shield.ShowVisuals(true);
			}
		}
	}

	/// <summary>
	/// Setting camera distance equal to skate distance removes the lag, so IsPlayerDead's lag test
	/// does not fire right after repositioning. The player gets one hit point, and re-entering
	/// Playing with isRessurecting set makes OnEnabled and NormalMode resume instead of starting
	/// over.
	/// </summary>
	void RessurectGame(bool repositionPlayer, bool fromContinue)
	{
		isRessurecting = true;
		isRessurectingFromContinue = fromContinue;
		if (repositionPlayer) {
			game.Player.transform.position = this.lastAlivePosition + new Vector3(0f, 1f, 0f);
			game.Session.CameraDistance = game.Session.SkateDistance;
		}
		game.Player.HitPoints = 1;
		game.CurrentState = Game.State.Playing;
	}

	/// <summary>
	/// Runs player input and updates until the tutorial's Run reports completion. The camera update
	/// is skipped on the finishing frame. The OnExit ends the tutorial however the routine stops.
	/// </summary>
	IEnumerator Tutorial()
	{
		if (Game.PlayThisLevel != null) {
			yield break;
		}
		GameTutorial tutorial = new GameTutorial();
		yield return new Fiber.OnExit(delegate()
		{
			tutorial.End();
		});
		tutorial.Start(game);
		while (true) {
			UpdateControls();
			UpdatePlayer();
			if (tutorial.Run()) {
				break;
			}
			UpdateCamera(true);
			yield return null;
		}
	}

	/// <summary>
	/// Hands rendering to the start environment's camera and disables the player controller while
	/// the menu character starts skating. Delta time is capped at 1/60 for five frames, re-applied
	/// each frame, so early steps stay small, and then restored to 0.1. Normal runs play the
	/// helicopter reveal together with the camera move; Scooter boards get no extra 0.5 seconds of
	/// camera time.
	/// </summary>
	IEnumerator RevealChopperState()
	{
		game.gameCamera.SetEnabled(false);
		game.StartEnvironment.camera.enabled = true;
		game.gameCamera.transform.position = new Vector3(2f, 0f, 0f);
		MainMenuCharacter startedCharacter = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).ActiveCharacter;
		game.GameMenu.MainViews.ClearViews();
		Time.maximumDeltaTime = 1f / 60f;
		FiberAnimations.MaxDeltaTime = 1f / 60f;
		for (int i = 0; i < 5; i++) {
			Time.maximumDeltaTime = 1f / 60f;
			FiberAnimations.MaxDeltaTime = 1f / 60f;
			yield return null;
		}
		Time.maximumDeltaTime = 0.1f;
		FiberAnimations.MaxDeltaTime = 0.1f;
		game.Player.controller.enabled = false;
		startedCharacter.StartSkating();
		if (Game.PlayThisLevel == null) {
			yield return FiberHelper.Wait(0.5f);
			float additionalTime = (game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Scooter) ? 0f : 0.5f;
			game.Helicopter.gameObject.SetActive(true);
			yield return FiberHelper.Compound(new IEnumerator[]
			{
				game.Helicopter.RevealAnimation(game.StartEnvironment.helicopterStartPosition.position, game.StartEnvironment.helicopterEndPosition.position, 1.6f),
				AnimateCamera(additionalTime)
			});
			yield return FiberHelper.Wait(0.1f);
		}
		else {
			game.Helicopter.gameObject.SetActive(true);
		}
		game.Player.controller.enabled = true;
		startedCharacter.PlayingStarted();
		game.StartEnvironment.camera.enabled = false;
		game.gameCamera.SetEnabled(true);
		game.Helicopter.GameStarted(game);
		game.GameMenu.MainViews.ShowView<InGameView>().Begin();

		// Hides the main-menu characters one second later on the shared fiber pool, independent of
		// this state's loop.
		FiberCtrl.Pool.Run(FiberAnimations.TimedEvent(1, delegate()
		    {
				game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).HideAllCharacters();
			}), false);
	}

	/// <summary>
	/// Moves the start camera from idle to looking at the chopper over 1 second, holds for 0.42
	/// seconds, then blends into the gameplay camera over 0.5 seconds plus any extra time.
	/// </summary>
	IEnumerator AnimateCamera(float additionalTime)
	{
		AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		yield return FiberAnimations.AnimateCamera(game.StartEnvironment.camera, game.StartEnvironment.IdleCamera, game.StartEnvironment.LookAtChopper, 1f, animCurve, animCurve, animCurve);
		game.StartEnvironment.LookingAtChopper();
		yield return new Fiber.Wait(0.42f);
		yield return FiberAnimations.AnimateCamera(game.StartEnvironment.camera, game.StartEnvironment.LookAtChopper, game.gameCamera.camera, 0.5f + additionalTime, animCurve, animCurve, animCurve);
	}
}
