using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using XInputDotNetPure;
using Fibers;


public class Game : MonoBehaviour {

	#region Declarations

	// Assigned in editor
	public GameObject PlayerPrefab;
	public GameSettings settings;
	public GameObject menuPrefab;
	public GameObject HelicopterPrefab;
	public GameObject FalldownEnvironmentPrefab;

	public GameDirector Director;
	public MusicDatabase Music;
	public GameCamera gameCamera;

	public PrefabCache prefabCache;

	public PowerupDatabase Powerups;

	// Set by static methods to select the level
	public static Level PlayThisLevel;
	public static int StartingMeters;

	private GamePlayer player;

	private GameSession session;
	private bool paused = false;
	private GameElementDatabase GameElements;


	private Vector3 startOrigin;

	private Fiber gameLoop;

public MusicPlayer MusicPlayer { get; private set; }

	private Level currentLevel;

	private GameLevelSpawner levelSpawner;
	private GameLevelSpawner backgroundSpawner;
	private GameLevelSpawner middleGroundSpawner;
	private GameLevelSpawner cloudSpawner;
	
	private GameMenu gameMenu;
	private GameStartEnvironment startEnvironment;
	
	private ModuleDatabase modules;

	private Helicopter helicopter;

public BackgroundEffectsSpawner backgroundEffects;

	private Fiber loadingFiber;


	#endregion

	#region Events

	public delegate void GameEventHandler ( Game game );
	public event Action<Game>		PausedChanged;
	public event Action<bool>		ApplicationPaused;
	public event GameEventHandler	CurrentStateChanged;
	public event WarningEventHandler WarningEmitted;

	public delegate void WarningEventHandler ( Game game, Vector3 warningPosition );
	#endregion
	#region Properties

	// The game player for this game
	public GamePlayer Player
	{
		get { return player; }
	}

	// The settings for this game
	public GameSettings Settings
	{
		get { return settings; }
	}

	public GameSession Session 
	{
		get { return session; }
	  set { session = value; }
	}

	public bool Paused 
	{
		get { return paused; }
		set { paused = value; if (PausedChanged != null) PausedChanged(this); }
	}


	// The level spawner for this game
	public GameLevelSpawner LevelSpawner
	{
		get { return levelSpawner; }
	}

	public GameLevelSpawner BackgroundSpawner
	{
		get { return backgroundSpawner; }
	}

	public GameLevelSpawner MiddleGroundSpawner
	{
		get { return middleGroundSpawner; }
	}


	public GameMenu GameMenu {
		get { return gameMenu; }
	}

	public GameStartEnvironment StartEnvironment {
		get { return startEnvironment; }
	}

	public Helicopter Helicopter {
		get { return helicopter; }
	}

	#endregion

	#region MonoBehaviour

	public bool ControlsEnabled{ get; set; }
	public float MovementMultiplier{ get; set; }

	void OnApplicationPause( bool pause )
	{
		if(ApplicationPaused != null )
		{
			ApplicationPaused(pause);
		}
	}
	#endregion

	#region Initialization


	public void LoadGameElementAtlasAccordingToTime() {
		var shouldUseNightAtlas = ShouldUseNightAtlas();
		shouldUseNightAtlas = true;
		GameElements.LoadAtlasTexture(shouldUseNightAtlas);
        string skyboxToLoad = shouldUseNightAtlas ? settings.gradientSkyboxNight : settings.gradientSkyboxDay;
        if (settings.gradientMaterial.mainTexture == null || skyboxToLoad != lastLoadedSkybox)
		{
			Resources.UnloadAsset(settings.gradientMaterial.mainTexture);
			settings.gradientMaterial.mainTexture = Resources.Load("Textures/Skybox/" + skyboxToLoad, typeof(Texture2D)) as Texture2D ;
			lastLoadedSkybox = skyboxToLoad;
			settings.SetTime(!shouldUseNightAtlas);
		}
	}

	private string lastLoadedSkybox;

	public bool DisableCurrecyNotification { get; set; }

	public IEnumerator Load( System.Action<float> progress )
	{
		if( IsLoading == true )
			yield break;
		IsLoading = true;



		float progressCounter = 0f;
		float progressStep = 1.0f/20.0f;
		float adProvidersLoadingPercentage = 0.3f;
		using(new BasicProfilerTimer("Resources.Load<GameObject>('Game/GameDirector')")) {
			Director = Resources.Load<GameDirector>("Game/GameDirector");
			// We need to do it here because some properties needed for loader initialization
			Director.SetGame( this );
		}
		Director.LoadUserSettings();
		if( Director.UserSettings.TutorialActive == false)
		{
			progressStep = (1f - adProvidersLoadingPercentage)/ 20f;
			// Initialize ads after user settings loading
			Director.InitializeAdProviders();
		}
		QualitySettings.blendWeights = SystemInfoHelper.IsLowPerformanceDevice() ? BlendWeights.OneBone : BlendWeights.TwoBones;
		using(new BasicProfilerTimer("Resources.Load<GameObject>('GamePlayer')")) {
			PlayerPrefab = Resources.Load<GameObject>("GamePlayer");
		}
		using(new BasicProfilerTimer("Resources.Load<GameSettings>('Game/GameSettings')")) {
			settings = GameSettings.GetSettings();
			if (settings.backgroundEffects != null && (!SystemInfoHelper.IsLowPerformanceDevice()))
			{
				GameObject backgroundEffectsGO = (GameObject) Instantiate(settings.backgroundEffects);
				backgroundEffects = backgroundEffectsGO.GetComponent<BackgroundEffectsSpawner>();
				backgroundEffects.Initialize(this);
				backgroundEffectsGO.SetActive(true);
			}
		}
		using(new BasicProfilerTimer("Resources.Load<GameObject>('Game/GameMenu')")) {
			menuPrefab = Resources.Load<GameObject>("Game/GameMenu");
		}
		using(new BasicProfilerTimer("Resources.Load<GameObject>('Helicopter')")) {
			HelicopterPrefab = Resources.Load<GameObject>("Helicopter");
		}
		using(new BasicProfilerTimer("Resources.Load<GameObject>('MusicDatabase')")) {
			Music = Resources.Load<MusicDatabase>( "MusicDatabase" );
		}
		using(new BasicProfilerTimer("Game.Load")) {
			using(new BasicProfilerTimer("Director.InitializeAnalytics()")) {
				Director.InitializeAnalytics();
			}
			using(new BasicProfilerTimer("NGUILocalizationProvider.Init()")) {
				NGUILocalizationProvider.Init();
				yield return new Fiber.OnExit( () => {
					IsLoading = false;
				});
				progress(progressCounter += progressStep);
				yield return null;
			}
			using(new BasicProfilerTimer("gameCamera.Initialize()")) {
				gameCamera.Initialize ( this );
				progress(progressCounter += progressStep);
				yield return null;
			}
			using(new BasicProfilerTimer("AudioPool.InitializePool(5)")) {
				AudioPool.InitializePool(5);
				MovementMultiplier = 1.0f;
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Resources.Load('Game/GameElementDatabase'")) {
			currentLevel = PlayThisLevel;

			if( currentLevel == null ) {
				// get last played level
				currentLevel = settings.PlayingLevel;
			}

			if( currentLevel == null ) {
				// Get the level - this is just for testing
				currentLevel = new Level();

				currentLevel.pools = new List< ModulePool >();
				ModulePool pool = new ModulePool();
				pool.modules = new List< ModulePoolItem >();
				pool.modules.Add( new ModulePoolItem{module = "TestModule"} );
				currentLevel.pools.Add( pool );
			}
			GameElements = GameElementDatabase.GetDatabase();


			progress(progressCounter += progressStep);
					yield return null;
				}
				// LoadGameElementAtlasAccordingToTime depends on GameElements
			using( new BasicProfilerTimer( "LoadGameElementAtlasAccordingToTime()" ) ) {
				LoadGameElementAtlasAccordingToTime();
				progress(progressCounter += progressStep);
				yield return null;
			}

using(new BasicProfilerTimer("GameElementDatabase.CreateObjects")) {
					GameObject root = new GameObject( "GameElementPool" );
					root.transform.parent = this.transform;
	#if UNITY_EDITOR
		GameElements.CreateObjects ( root.transform, 0 );
	#else
        GameElements.CreateObjects ( root.transform, 0 );
	#endif

				PowerupDatabase powerupDatabase = PowerupDatabase.GetDatabase();
				powerupDatabase.CreatePools();

				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("ModuleDatabase.LoadModuleDatabase")) {
				if(SystemInfoHelper.IsLowPerformanceDevice()) {
					modules = ModuleDatabase.LoadModuleDatabase ("ModuleDatabaseBinary_lowMemory", GameElements);
				} else {
					modules = ModuleDatabase.LoadModuleDatabase ("ModuleDatabaseBinary", GameElements);
				}
				// if we failed, let's resort to loading this from resources
				if ( modules == null ) {
					modules = (ModuleDatabase)Resources.Load("ModuleDatabase", typeof(ModuleDatabase));
					GameElements.FindPoolsForSerializedModules ( modules );
				}
				yield return Resources.UnloadUnusedAssets();
				GC.Collect();

				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("GameObject.Instantiate(PlayerPrefab)")) {
				RenderSettings.fog = false;
				// Set the frame rate to something reasonable when inside the game
				Application.targetFrameRate = 60;
				//Instantiate the player as soon as the game is loaded.
				GameObject go = (GameObject)Instantiate (PlayerPrefab);
				player = go.GetComponent<GamePlayer>();
				player.Initialize ( this );

				progress(progressCounter += progressStep);
				yield return null;
			}

			GameObject startEnvironmentGO = null;
using(new BasicProfilerTimer("Load GameStartEnvironment")) {
		GameObject bakedAsset = Resources.Load("BakedScenes/GameStartScene", typeof(GameObject)) as GameObject;
        if (bakedAsset != null)
		{
            startEnvironmentGO = Instantiate(bakedAsset) as GameObject;
		}

		startEnvironmentGO.transform.position = Vector3.zero;
		startEnvironmentGO.transform.rotation = Quaternion.identity;
		progress(progressCounter += progressStep);
		yield return null;
	}
using(new BasicProfilerTimer("startEnvironment.Initialize()")) {
				startEnvironment = startEnvironmentGO.GetComponent<GameStartEnvironment>();
				startEnvironment.camera.CopyFrom( gameCamera.camera );

				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Instantiate(HelicopterPrefab)")) {
				GameObject heli = (GameObject)Instantiate( HelicopterPrefab );
				helicopter = heli.GetComponent<Helicopter>();
				helicopter.Initialize( this );
		heli.SetActive(false);
		progress(progressCounter += progressStep);
				yield return null;
			}
				// Create the spawners
using(new BasicProfilerTimer("Create spawners")) {
				levelSpawner = new GameLevelSpawner( this, GameElements, currentLevel, modules, startEnvironment.ModuleSpawnLocation.position, -4.0f, 14.0f, 0 );
				middleGroundSpawner = new GameLevelSpawner( this, GameElements, settings.MiddleGroundLevel, modules, startEnvironment.ModuleSpawnLocation.position + new Vector3(10.0f,0,0), -15.0f, 35.0f, 5 );
				if (!SystemInfoHelper.IsLowMemoryDevice())
				{
					backgroundSpawner = new GameLevelSpawner( this, GameElements, settings.BackgroundLevel, modules, startEnvironment.ModuleSpawnLocation.position + new Vector3(10.0f,0,0), -50.0f, 160.0f, 	10 );
					backgroundSpawner.GameElementSpawner.DrawBoxes = false;
				}

				// Create the cloud layer
				if(!SystemInfoHelper.IsLowPerformanceDevice())
				{
					cloudSpawner = new GameLevelSpawner( this, GameElements, settings.CloudLayerLevel, modules, startEnvironment.ModuleSpawnLocation.position + new Vector3(10.0f,0,0), -60.0f, 160.0f, 	0 );
					cloudSpawner.GameElementSpawner.DrawBoxes = false;
				}
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Instantiate(menuPrefab)")) {
				GameObject menuObject = (GameObject)Instantiate(menuPrefab);
				gameMenu = menuObject.GetComponent<GameMenu>();
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Director.InitializeUserSettings")) {
				Director.InitializeUserSettings();
				Director.InitializeMenuDependentManagers();
				Director.UserSettings.Characters.MissionComplete += HandleDirectorUserSettingsMissionsMissionComplete;
				Director.UserSettings.Achievements.MissionComplete += HandleAchievementComplete;
				Director.UserSettings.DailyEvent.Missions.MissionComplete += HandleDailyEventComplete;
				startEnvironment.Initialize( this );

				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("MusicPlayer.Initialize(this)")) {
				MusicPlayer = new GameObject().AddComponent<MusicPlayer>();
				MusicPlayer.name = "MusicPlayer";
				MusicPlayer.Initialize( this );
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Director.ParticleEffects.Initialize")) {
                periodicTextureCheck.Start(PeriodicTextureCheckFlow());


				prefabCache.Initialize();
				Director.ParticleEffects.Initialize( prefabCache );
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("Create GameStates")) {
				gameLoop = new Fiber(FiberBucket.Manual);
				gameStates = new Dictionary<State, GameState>();
				gameStates.Add ( State.Intro, new GameStateIntro() );
				gameStates.Add ( State.Playing, new GameStatePlaying() );
				gameStates.Add ( State.GameOver, new GameStateGameOver() );
				gameStates.Add ( State.MainMenu, new GameStateMainMenu() );
				gameStates.Add ( State.FallingDown, new GameStateFallingDown() );
				foreach( var item in gameStates ) {
					item.Value.Create( this );
				}
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("gameMenu.Initialize(this)")) {
				gameMenu.Initialize( this );
				menuPrefab = null;

				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer("gameMenu.Initialize(this), release resources")) {
				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}
using(new BasicProfilerTimer("Director.Initialize")) {
				Director.InitializePostMenus();
				if(Director.UserSettings.TutorialActive == false)
				{
					Director.Initialize();
				}
				SoundDatabase sounds = Director.Sounds;
				progress(progressCounter += progressStep);
				yield return null;
			}
using(new BasicProfilerTimer(" Resources.UnloadUnusedAssets(), GC.Collect()")) {
				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();

			progress(progressCounter += progressStep);
				yield return null;

		}
		}//end basic profiler wrapper

		Director.UserSettings.Currency.CoinsChanged += HandleCoinsChanged;
		Director.UserSettings.Currency.DiamondChanged += HandleDiamondChanged;
		Director.gameActivityManager.addProgress(ActivityConstants.Login_Type,1,true);

//Hide all game elements until module selector at the end of the intro
		Shader.WarmupAllShaders ();
		HookManagers ();
		GameElements.HideAll ();
		yield return WaitForAdsToBeAvailable (3f, 1 - adProvidersLoadingPercentage, 1, progress);

		CurrentState = State.Intro;
	}
	private IEnumerator WaitForAdsToBeAvailable(float maxDurationToWait, float source, float dest, Action<float> progress){
		if(Director.AdProviderManager == null)
		{
			yield break;
		}
		float timer = 0f;
		while(Director.AdProviderManager.AreAnyAdsCaching())
		{
			timer += Time.deltaTime;
			if(timer > maxDurationToWait)
			{
				break;
			}
			progress(source + (dest - source) * Mathf.Clamp01(timer/maxDurationToWait));
			yield return null;
		}
	}

	void HandleDirectorUserSettingsMissionsMissionComplete (MissionManager manager, Mission mission)
	{
		gameMenu.Notification.ShowView<NotificationView>().ShowNotification( NGUILocalization.Get("MISSION_COMPLETE"), mission.Definition.FormattedTitle);
		Director.GameEventManager.FireEvent(GameEventType.CompleteMission);
	}

	void HandleCoinsChanged (CurrencyManager currencyManager, int previous, int current)
	{
		if(DisableCurrecyNotification)
			return;

		if(current < previous) 
			return;

		int amountToDisplay = current - previous;

		gameMenu.Notification.ShowView<NotificationView>().ShowNotification( string.Format("+{0}", Language.FormatNumber(amountToDisplay)), 
            string.Empty, 
            NotificationView.MessageType.Coins, 
            2f, 
            "gui_currency_soft");
	}

	void HandleDiamondChanged (CurrencyManager currencyManager, int previous, int current)
	{
		GameOverView gameOverView = gameMenu.Game.GameMenu.GetView<GameOverView>();

		if(gameOverView != null && gameOverView.enabled)
		{
			gameOverView.currencyBar.GetInstanceAs<CurrencyBar>().forceUpdateCoinBucks(Director.UserSettings.Currency);
		}

		MainMenuView mainMenuView = gameMenu.Game.GameMenu.GetView<MainMenuView>();

		if(mainMenuView != null && mainMenuView.enabled)
		{
			mainMenuView.currencyBar.GetInstanceAs<CurrencyBar>().forceUpdateCoinBucks(Director.UserSettings.Currency);
		}

		ContinueView continueView = gameMenu.Game.GameMenu.GetView<ContinueView>();

		if(continueView != null && continueView.enabled)
		{
			continueView.currencyBar.GetInstanceAs<CurrencyBar>().forceUpdateCoinBucks(Director.UserSettings.Currency);
		}

		BoostView boostView = gameMenu.Game.GameMenu.GetView<BoostView>();

		if(boostView != null && boostView.enabled)
		{
			BoostMenu boostMenu = boostView.boostMenu;

			if(boostMenu != null)
				boostMenu.currencyBar.GetInstanceAs<CurrencyBar>().forceUpdateCoinBucks(Director.UserSettings.Currency);
		}

        if (DisableCurrecyNotification)
        {
            return;
        }

        if (current < previous) 
			return;

		int amountToDisplay = current-previous;

		gameMenu.Notification.ShowView<NotificationView>().ShowNotification( string.Format("+{0}", Language.FormatNumber(amountToDisplay)), 
            string.Empty, 
            NotificationView.MessageType.Bucks);
	}

	void HandleAchievementComplete (MissionManager manager, Mission mission)
	{
		gameMenu.Notification.ShowView<NotificationView>().ShowNotification( NGUILocalization.Get("ACHIEVEMENT_COMPLETE"),
            mission.Definition.FormattedTitle, NotificationView.MessageType.Achievement, 3.5f);
		Director.UserSettings.Achievements.CompleteMission(mission);
		SaveUserSettings();
	}

	void HandleDailyEventComplete (MissionManager manager, Mission mission)
	{

		bool eventIsFinished = Director.UserSettings.DailyEvent.IsCompleted;

		gameMenu.Notification.ShowView<NotificationView>().ShowNotification(NGUILocalization.Get("DAILY_EVENT_MISSION_COMPLETE"), mission.Definition.FormattedTitle, NotificationView.MessageType.DailyEvent, eventIsFinished ? 1.5f: 3.5f, "gui_icon_owned_large");

		if(eventIsFinished)
			gameMenu.Notification.ShowView<NotificationView>().ShowNotification(NGUILocalization.Get("DAILY_EVENT_COMPLETE"), NGUILocalization.Get("CLAIM_YOUR_DAILY_EVENT_PRIZE"), NotificationView.MessageType.DailyEvent, 3.5f, "gui_icon_owned_large");
	}

	void HookManagers ()
	{
		Director.UserSettings.Characters.OnEntityCreated += (m, e) => {
			if (m.AllEntitiesCreated()) {
                Director.GameEventManager.FireEvent(GameEventType.UnlockEveryCharacter);
            }
		};
		Director.UserSettings.Boards.OnEntityCreated += (m, e) => {
			if (m.AllEntitiesCreated()) {
                Director.GameEventManager.FireEvent(GameEventType.UnlockEveryBoard);
            }
		};
	}

	#endregion

	#region Game States

	// The current state of the game
	public enum State
	{
		Intro,
		MainMenu,
		Playing,
		GameOver,
		FallingDown,
	}

	public State CurrentState {
		get { return currentState; }
		set {
			WantedState = value;
			gameStates[currentState].Enabled = false;	
			oldState = currentState;
			currentState = value; 
			gameStates[currentState].Enabled = true;
			gameLoop.Terminate();
			gameLoop.Start( gameStates[currentState].GetLogic() );
			gameLoop.Step();
			if (CurrentStateChanged != null)
				CurrentStateChanged( this );
		}
	}

	public State OldState { get { return oldState; } }

	public State WantedState { get; set; }

	// Updates the state machines
	void Update()
	{
		if(IsLoading)
			return;

			if( gameLoop != null ) {
				gameLoop.Step();

				if( gameLoop.IsTerminated ) {
					gameLoop.Start( gameStates[currentState].GetLogic() );
					gameLoop.Step();
				}
			}
		}

    public void Reset()
    {
        CurrentState = State.Playing;
    }

    private IEnumerator PeriodicTextureCheckFlow()
    {
        while (true)
        {
            if (CurrentState == State.MainMenu)
            {
                LoadGameElementAtlasAccordingToTime();
            }

            yield return FiberHelper.Wait(5.0f);
        }
    }
	#endregion

	#region Level Spawning

    public void ResetModules(bool onlyLevelSpawner = false) {

		levelSpawner.Reset();
		if(!onlyLevelSpawner)
		{
			middleGroundSpawner.Reset();
			
			if (backgroundSpawner != null)
				backgroundSpawner.Reset();

			if (cloudSpawner != null)
				cloudSpawner.Reset();
		}

		if(PlayThisLevel == null)
		{
			if(Director.UserSettings.TutorialActive)
			{
				levelSpawner.PushLevel(settings.TutorialLevels[0], 1);
			}
			else
			{
			levelSpawner.PushLevel( settings.BoostLevel, 1 );
			}
		}
	}

	// Update module generation from camera
	public void UpdateModulesFromCamera( Camera camera, float currentPosition, bool adjustForLevelSpawnerPosition )
	{
		if(DebugView.layers[3])
		levelSpawner.Update( camera, currentPosition );

		if (adjustForLevelSpawnerPosition)
		{
			middleGroundSpawner.GameElementSpawner.SetYSpawnPosition(levelSpawner.GameElementSpawner.SpawnedPosition.y);

			if (cloudSpawner != null)
				cloudSpawner.GameElementSpawner.SetYSpawnPosition(levelSpawner.GameElementSpawner.SpawnedPosition.y);
		}

		if(DebugView.layers[0])
			middleGroundSpawner.Update( camera, currentPosition );
		if(DebugView.layers[1])
		if (backgroundSpawner != null)
			backgroundSpawner.Update( camera, currentPosition );

		if(DebugView.layers[2])
		if (cloudSpawner != null)
		{
			cloudSpawner.Update( camera, currentPosition );
		}

		if (backgroundEffects != null)
			backgroundEffects.SetPosition(currentPosition  + 5.0f, levelSpawner.GameElementSpawner.SpawnedPosition.y - 5);
	}


	public void ResetCameraAroundPlayer()
	{
		gameCamera.transform.position = player.transform.position + new Vector3(1.0f, 0.0f, 0.0f);
	}
	#endregion

	#region Events

	#region WarningEmitted

	public void EmitWarning ( Vector3 warningPosition )
	{
		Director.Sounds.missileWarning.Play();
		if (WarningEmitted != null)
			WarningEmitted( this, warningPosition );
	}

	#endregion

	#endregion

	#region Powerups

	private HashSet<PowerupType> activePowerupTypesHashSet;
	
	public Powerup UsePowerup( string guid, GamePlayer player )
	{
		if (player.PowerupAllowed)
		{
			Powerup powerup = Powerups.CreatePowerUp(guid);
			player.UsePowerup(this, powerup);


			if((player.ActivePowerups != null) && (player.ActivePowerups.Count > 1))
			{
				if(activePowerupTypesHashSet == null)
				{
					activePowerupTypesHashSet = new HashSet<PowerupType>();
				}
				else
				{
					activePowerupTypesHashSet.Clear();
				}

				for(int i = 0; i < player.ActivePowerups.Count; i++)
				{
					activePowerupTypesHashSet.Add(player.ActivePowerups[i].powerupType);
				}

				if(activePowerupTypesHashSet.Count > 1)
				{
					Director.GameEventManager.FireEvent(GameEventType.MultiplePowerupsActivated);
				}
			}

			return powerup;
		}

		return null;
	}

	public T GetGameState<T>( State state ) 
		where T : GameState
	{
		return gameStates[state] as T;
	}
	#endregion

	private Dictionary<State,GameState> gameStates;
	State currentState;
	State oldState;

	#region Boost selection state

	public bool InBoostSelectionMode {
		get { 
			return inBoostSelectionMode;
		}
		set { 
			if (inBoostSelectionMode != value)
			{
				inBoostSelectionMode = value;
				if (InBoostSelectionModeChanged != null)
					InBoostSelectionModeChanged( this );
			}
		}	
	}

	#endregion

	bool inBoostSelectionMode;

    private Fiber periodicTextureCheck = new Fiber();

	public void SaveUserSettings() {
		Director.UserSettings.Save();
	}


	public event Action<Game> InBoostSelectionModeChanged;

	public event Action GameEventEmitted;

	public void EmitGameEvent()
	{
		if(GameEventEmitted != null)
			GameEventEmitted();
	}


	public bool IsSpecialAbilityActive( SpecialAbility specialAbility )
	{
		if( Director.UserSettings.Boards.Current.Definition.ability == specialAbility )
			return true;

		if( Director.UserSettings.Characters.Current.Definition.Ability == specialAbility )
			return true;

		return false;
	}

	public bool ShouldUseNightAtlas(){
		return true;
	}

	public bool IsLoading {
		get;
		set;
	}

}
