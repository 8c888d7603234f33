/*
 * Acts as the game's central service holder: it keeps the data assets assigned in the Inspector
 * and builds the player's saved settings plus the online, social, purchase and event managers in
 * several initialization stages. The stages depend on each other's state: LoadUserSettings sets
 * UserSettings, InitializeUserSettings creates GameEventManager, InitializeMenuDependentManagers
 * creates the cloud and configuration managers, and Initialize then wires handlers onto them.
 * Cloud synchronization runs as a coroutine on one shared Fiber and pauses at each step until the
 * game is back in the main menu. It also schedules end-of-event local notifications and runs
 * coroutines that show rating, feedback and push views.
 */
using System;
using System.Collections;
using Fibers;
using com.synoza.memory;
using UnityEngine;

public class GameDirector : MonoBehaviour
{
	/// <summary>
	/// Key of the persisted flag behind InitialRemoteRegistrationCompleted; it is stored with
	/// TactilePlayerPrefs, so it outlives the session, unlike
	/// registeredForRemoteNotificationsThisSession.
	/// </summary>
	private const string PREFS_INITIAL_REMOTE_REGISTRATION_COMPLETED = "initialRemoteRegistrationCompleted";
	
	public MissionDatabase missionDatabase;
	public RankDatabase rankDatabase;
	public CharacterDatabase characterDatabase;

	public GameObject mainMenuCharacterPrefab;

	private SoundDatabase sounds = null;
	public SoundDatabase Sounds
	{
		get
		{
			// Loaded on first access only, and Initialize receives the current game, so SetGame
			// must already have been called when Sounds is first read.
			if(sounds == null)
			{
				sounds = Resources.Load<SoundDatabase>("SoundDatabase");
				sounds.Initialize(game);
			}

			return sounds;
		}
	}

	public BoardDatabase boardDatabase;
	public BoostDatabase boostDatabase;
	public ParticleEffectsDatabase ParticleEffects;
	public InterfaceSettings interfaceSettings;
	public MissionDatabase achievementsDatabase;
	public AbilityDatabase abilityDatabase;

	private Game game;
	public Game Game
	{
		get
		{
			return this.game;
		}
	}

	public void SetGame(Game game)
	{
		this.game = game;
	}


	private Analytics analytics;
	public Analytics Analytics
	{
		get
		{
			return this.analytics;
		}
	}

	private FacebookClient facebookClient;
	public FacebookClient FacebookClient
	{
		get
		{
			return this.facebookClient;
		}
	}

	private FacebookOpenGraphManager facebookOpenGraphManager;
	public FacebookOpenGraphManager FacebookOpenGraphManager
	{
		get
		{
			return this.facebookOpenGraphManager;
		}
	}

	private FacebookLoginNagManager facebookLoginNagManager;
	public FacebookLoginNagManager FacebookLoginNagManager
	{
		get
		{
			return this.facebookLoginNagManager;
		}
	}

	private GameThrive gameThrive;
	public GameThrive GameThrive
	{
		get
		{
			return this.gameThrive;
		}
	}

	private CloudClient cloudClient;
	public CloudClient CloudClient
	{
		get
		{
			return this.cloudClient;
		}
	}

	private TournamentManager tournamentManager;
	public TournamentManager TournamentManager
	{
		get
		{
			return this.tournamentManager;
		}
	}

	private LeagueManager leagueManager;
	public LeagueManager LeagueManager
	{
		get
		{
			return this.leagueManager;
		}
	}

	private ConfigurationManager configurationManager;
	public ConfigurationManager ConfigurationManager
	{
		get
		{
			return this.configurationManager;
		}
	}

	private SpecialEventImageManager specialEventImageManager;
	public SpecialEventImageManager SpecialEventImageManager
	{
		get
		{
			return this.specialEventImageManager;
		}
	}

	private InAppPurchaseManager iapManager;
	public InAppPurchaseManager InAppPurchaseManager
	{
		get
		{
			return this.iapManager;
		}
	}

	public BuyManager BuyManager
	{
		get;
		private set;
	}

	private ReviewManager reviewManager;
	public ReviewManager ReviewManager
	{
		get
		{
			return this.reviewManager;
		}
	}

	private AdProviderManager adProviderManager;
	public AdProviderManager AdProviderManager
	{
		get
		{
			return this.adProviderManager;
		}
	}


	private GameCenterClient gameCenterClient;
	public GameCenterClient GameCenterClient
	{
		get
		{
			// Created on first access rather than during the initialization stages, so this client
			// can be used before any of them has run.
			if(this.gameCenterClient == null)
			{
				this.gameCenterClient = new GameCenterClient();
			}

			return this.gameCenterClient;
		}
	}

	private GooglePlayClient googlePlayClient;
	public GooglePlayClient GooglePlayClient
	{
		get
		{
			if(this.googlePlayClient == null)
			{
				this.googlePlayClient = new GooglePlayClient();
			}
			
			return this.googlePlayClient;
		}
	}

	private DailyLoginManager dailyLoginManager;
	public DailyLoginManager DailyLoginManager
	{
		get
		{
			return this.dailyLoginManager;
		}
	}


	private SuperSkateDatabase superSkateDatabase;
	public SuperSkateDatabase SuperSkateDatabase
	{
		get
		{
			return this.superSkateDatabase;
		}
	}

	/// <summary>
	/// Static copy of UserSettings, set in InitializeUserSettings, for code with no GameDirector
	/// reference; it stays null until then.
	/// </summary>
	public static UserSettingsManager StaticUserSettings { get; private set; }

	public GameActivityManager gameActivityManager { get; set; }

	/// <summary>
	/// Must run before InitializeUserSettings, which reads both UserSettings and
	/// wasUsersettingsLoaded set here.
	/// </summary>
	public void LoadUserSettings()
	{
		UserSettings = UserSettingsManager.Load(out wasUsersettingsLoaded);
		// No saved settings were found, so a new player gets the starting currency, free gear
		// boxes and tutorial, saved at once so the next launch takes the loaded branch.
		if(!wasUsersettingsLoaded)
		{
			UserSettings.Currency.Coins = 1000;
			UserSettings.Currency.Diamonds = 5;
            UserSettings.FreeGearBoxeS.NumGearBoxFree = UserSettings.vip.EnableVip?3:1;
            UserSettings.FreeGearBoxeS.FirstGetTime = 0;
			UserSettings.TutorialActive = true;
			UserSettings.Save();
		}
        else
        {
            // Refills the free gear boxes once at least one day ID has passed since FirstGetTime;
            // for example FirstGetTime 100 and today 101 gives 1, so a VIP player gets 3 and any
            // other player 1. FirstGetTime of 0 means none was taken yet, so no refill happens;
            // FirstGetTime itself is not changed here.
            if (UserSettings.FreeGearBoxeS.FirstGetTime > 0 && DateHelper.GetDayID() - UserSettings.FreeGearBoxeS.FirstGetTime >= 1)
            {
                UserSettings.FreeGearBoxeS.NumGearBoxFree = UserSettings.vip.EnableVip ? 3 : 1;
            }
        }
		
	}

	public void InitializeAnalytics()
	{
        // Configures TactileRequest with a predicate that reads game.CurrentState, so game must be
        // set before any request checks it.
        TactileRequest.Configure(()=>game.CurrentState == Game.State.Playing, 30f, 2);
        using (new BasicProfilerTimer("GameDirector 1.1"))
		{
			this.analytics = new Analytics(game);
		}
	}

	private bool wasUsersettingsLoaded = false;
	/// <summary>
	/// Needs UserSettings from LoadUserSettings; it creates GameEventManager, which
	/// InitializeMenuDependentManagers later binds to the game.
	/// </summary>
	public void InitializeUserSettings()
	{
		this.GameEventManager = new GameEventManager();

        using (new BasicProfilerTimer("characterDatabase.LoadSkins();"))
        {
            characterDatabase.LoadSkins();
            characterDatabase.ApplyDefaultOutfitsForNonPurchasedCharacters(UserSettings.Characters);
        }

		using(new BasicProfilerTimer("GameDirector 2.1"))
		{
			// Set in LoadUserSettings: true only when no saved settings existed.
			bool isFirstTimeAccess = wasUsersettingsLoaded == false;

			UserSettings.Characters.SetMissionAndGameEventManagers(missionDatabase, GameEventManager, rankDatabase);
			UserSettings.Characters.Initialize(this.characterDatabase);
			UserSettings.Boards.Initialize(this.boardDatabase);
			UserSettings.Boosts.Initialize(this.boostDatabase);
			UserSettings.Achievements.SetDatabaseAndEventManager(this.achievementsDatabase, this.GameEventManager);
			UserSettings.Achievements.ActivateAllMissionsDefined();
			UserSettings.DailyEvent.Missions.SetDatabaseAndEventManager(this.missionDatabase, this.GameEventManager);
		
			// The lambdas read configurationManager when they are invoked, not now; that field is
			// first assigned in InitializeMenuDependentManagers, so the rewards must not be
			// evaluated before that stage runs.
			UserSettings.LeagueParticipationRewards.Initialize(() => configurationManager.Config.LeagueParticipationRewards);
			UserSettings.TournamentParticipationRewards.Initialize(() => configurationManager.Config.TournamentParticipationRewards);
	
			StaticUserSettings = UserSettings;
	
			// A new player gets two characters and two boards from fixed database indexes; these
			// databases must therefore hold at least 9 characters and 15 boards.
			if(isFirstTimeAccess)
			{
				UserSettings.Characters.Create(this.characterDatabase.entities[0]);
				UserSettings.Characters.Create(this.characterDatabase.entities[8]);
				UserSettings.Boards.Create(boardDatabase.entities[0]);
                UserSettings.Boards.Create(boardDatabase.entities[14]);
				UserSettings.Save();
			}
			// Also covers loaded saves with no owned characters or boards, giving them the same
			// starting entities as a new player.
			if(UserSettings.Characters.Entities.Count == 0)
			{
				UserSettings.Characters.Create(this.characterDatabase.entities[0]);
				UserSettings.Characters.Create(this.characterDatabase.entities[8]);
				UserSettings.Save();
			}
	
	
			if(UserSettings.Boards.Entities.Count == 0)
			{
				UserSettings.Boards.Create(boardDatabase.entities[0]); 
                UserSettings.Boards.Create(boardDatabase.entities[14]);
				UserSettings.Save();
			}
		}
	}

	public static void OpenURL(string normalUrl, string appUrl)
	{
		EtceteraAndroid.showWebView(normalUrl);
	}

	/// <summary>
	/// Idempotent: returns at once if the manager already exists, so providers are set up only
	/// once.
	/// </summary>
	public void InitializeAdProviders()
	{
		if(this.adProviderManager != null) return;
		using (new BasicProfilerTimer("GameDirector InitializeAdProviders"))
		{
			this.adProviderManager = new AdProviderManager(this.game);
			this.adProviderManager.EnsureProvidersInitialized();
		}
	}

	/// <summary>
	/// Needs UserSettings and GameEventManager from the earlier stages; the managers created here
	/// are used by Initialize, so this must run first.
	/// </summary>
	public void InitializeMenuDependentManagers()
	{
		using(new BasicProfilerTimer("GameDirector 3"))
		{
			this.BuyManager = new BuyManager(this.UserSettings.Currency);
		}

        FacebookClient.EditorConfig editorConfig = null;

        using (new BasicProfilerTimer("GameDirector 4"))
        {
            this.facebookClient = new FacebookClient(Constants.FACEBOOK_APP_ID, Constants.FACEBOOK_APP_NAMESPACE, Constants.FACEBOOK_URL_SUFFIX, Constants.FACEBOOK_REDIRECT_URL, editorConfig);
        }

        using (new BasicProfilerTimer("GameDirector 5"))
        {
            this.cloudClient = new CloudClient(this.facebookClient);
        }

		using(new BasicProfilerTimer("GameDirector 9.1"))
		{
			this.tournamentManager = new TournamentManager(this.cloudClient);
		}

		using(new BasicProfilerTimer("GameDirector 9.2"))
		{
			this.leagueManager = new LeagueManager(this.cloudClient);
		}

        using (new BasicProfilerTimer("GameDirector 10"))
        {
            // The tokens, daily event and databases below all take configurationManager, so it has
            // to be constructed before them within this block.
            this.configurationManager = new ConfigurationManager(this.cloudClient);

            UserSettings.Tokens.Initialize(configurationManager, UserSettings.Characters, UserSettings.Boards);
            UserSettings.DailyEvent.Initialize(configurationManager, UserSettings.Tokens);

            this.boardDatabase.Initialize(this.configurationManager);
            this.characterDatabase.Initialize(this.configurationManager);
            boostDatabase.Initialize(this.configurationManager);
        }

        using (new BasicProfilerTimer("GameDirector 17"))
        {
            superSkateDatabase = new SuperSkateDatabase();
        }

        using (new BasicProfilerTimer("GameDirector 18"))
        {
            // Shuffled with a random seed from 0 to 999999, so word order differs between
            // sessions.
            superSkateDatabase.ShuffleWords(UnityEngine.Random.Range(0, 1000000));
        }

		using(new BasicProfilerTimer("GameDirector 20"))
		{
			this.GameEventManager.BindToGame(game);
		}

		using(new BasicProfilerTimer("GameDirector 12"))
		{
			this.iapManager = new InAppPurchaseManager(this);
		}

		using(new BasicProfilerTimer("GameDirector 11"))
		{
			this.specialEventImageManager = new SpecialEventImageManager(this.configurationManager);
		}

		using(new BasicProfilerTimer("GameDirector 11"))
		{
			this.gameThrive = new GameThrive(Constants.GAMETHRIVE_APP_ID);
		}

        using (new BasicProfilerTimer("GameDirector 11.9"))
        {
            gameActivityManager = new GameActivityManager();
        }
        gameActivityManager.loadActivity(game);

		using (new BasicProfilerTimer("GameDirector 21"))
		{

			League.getRank ();

			// Fires a server-time request in the background; the stored "current_activity_time" is
			// cleared first, so a failed request or empty reply leaves it empty rather than stale.
			FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate(WWW request) {
				TactilePlayerPrefs.SetString ("current_activity_time",string.Empty);
				if (request.error != null)
				{
					return;
				}
				
				Hashtable result = (Hashtable)MiniJSON.jsonDecode(request.text);
				
				if(result != null)
				{
					// The reply's "time" field is read as a Unix timestamp in seconds and stored
					// as a DateTime string.
					DateTime nowTime = UnixTime.UnixTimestampToDateTime((double)result["time"]);
					TactilePlayerPrefs.SetString("current_activity_time",nowTime.ToString());
				}
			}));
		}



        using (new BasicProfilerTimer("GameDirector 1.2"))
        {
            // Resuming the app triggers a forced full cloud sync through
            // ApplicationWillEnterForeground; opened URLs go to OnOpenUrl.
            ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
            ActivityManager.onOpenUrlEvent += OnOpenUrl;

            FiberCtrl.Pool.Run(RegisterForAndroidPush());

            // A status of 2 turns sounds and music off and 1 turns them on, each saved at once;
            // any other value leaves the player's settings unchanged.
            int skySoundStatus = AndroidPluginManager.getSkynetSoundStatus();
            switch (skySoundStatus)
            {
                case 2:
                    UserSettingsManager mutedSettings = Game.Director.UserSettings;
                    mutedSettings.Settings.SoundsEnabled = false;
                    mutedSettings.Settings.MusicEnabled = false;
                    mutedSettings.Save();
                    break;
                case 1:
                    UserSettingsManager unmutedSettings = Game.Director.UserSettings;
                    unmutedSettings.Settings.SoundsEnabled = true;
                    unmutedSettings.Settings.MusicEnabled = true;
                    unmutedSettings.Save();
                    break;
            }
        } 
	}

	/// <summary>
	/// Resets the per-session flags so a sync can start and remote-notification registration can
	/// run once again.
	/// </summary>
	public void InitializePostMenus()
	{
		using(new BasicProfilerTimer("GameDirector 1"))
		{
			this.syncCloudInProgress = false;
			registeredForRemoteNotificationsThisSession = false;
		}
	}

	private bool isFullyInitialized = false;
	public bool IsFullyInitialized
	{
		get
		{
			return this.isFullyInitialized;
		}
	}
	
	public void Initialize()
	{
		// Guarded by isFullyInitialized, which is set before any work, so a second call returns
		// even if the first one failed partway.
		if(this.isFullyInitialized) return;
		this.isFullyInitialized = true;


		using(new BasicProfilerTimer("GameDirector 7"))
		{
			this.facebookOpenGraphManager = new FacebookOpenGraphManager(this.game.Director);
		}

		using(new BasicProfilerTimer("GameDirector 8"))
		{
			this.facebookLoginNagManager = new FacebookLoginNagManager();
		}

		using(new BasicProfilerTimer("GameDirector 13"))
		{
			this.reviewManager = new ReviewManager(Constants.ITUNES_ID, ShowRatingView, ShowFeedbackView, Constants.REVIEW_FEEDBACK_EMAIL, Constants.REVIEW_FEEDBACK_EMAIL_SUBJECT, Constants.REVIEW_FEEDBACK_EMAIL_BODY, this.configurationManager, this.cloudClient);
		}

		using(new BasicProfilerTimer("GameDirector 16"))
		{
			this.dailyLoginManager = new DailyLoginManager();
		}

		using(new BasicProfilerTimer("GameDirector 21"))
		{
			this.hasSyncedFullThisSession = false;
			// hasSyncedFullThisSession is cleared just before, so this first sync always takes the
			// full path.
			this.SyncCloud();
     
			this.facebookClient.FacebookLogin += this.HandleFacebookLogin;
			this.tournamentManager.ActiveTournamentChanged += this.HandleActiveTournamentChanged;
			this.leagueManager.ActiveLeagueChanged += this.HandleActiveLeagueChanged;
		}
	}


	private void HandleActiveTournamentChanged()
	{
		// Schedules reminders only when more than 12 hours remain; for an end 20 hours away they
		// fire 8 and 19 hours from now, while an end 10 hours away schedules neither.
		if(this.tournamentManager.ActiveTournament.UtcEndTime - DateTime.UtcNow > TimeSpan.FromHours(12))
		{
			DateTime twelveHoursBeforeEnd = this.tournamentManager.ActiveTournament.UtcEndTime - TimeSpan.FromHours(12);
			LocalNotificationManager.Schedule("tournamentEndsIn12Hours", new LocalNotificationManager.Notification() {
				WhenEpochSeconds = twelveHoursBeforeEnd.ToUtcEpoch(),
				AlertBody = Language.Get("TOURNAMENT_ENDS_12"),
				AlertAction = Language.Get("PLAY_NOW"),
				BadgeCount = 1
			});


			DateTime oneHourBeforeEnd = this.tournamentManager.ActiveTournament.UtcEndTime - TimeSpan.FromHours(1);
			LocalNotificationManager.Schedule("tournamentEndsIn1Hour", new LocalNotificationManager.Notification() {
				WhenEpochSeconds = oneHourBeforeEnd.ToUtcEpoch(),
				AlertBody = Language.Get("TOURNAMENT_ENDS_1"),
				AlertAction = Language.Get("PLAY_NOW"),
				BadgeCount = 1
			});
		}
	}

	private void HandleActiveLeagueChanged()
	{
		// Same 12-hour and 1-hour reminder rule as tournaments, under league notification keys.
		if(this.leagueManager.ActiveLeague.UtcEndTime - DateTime.UtcNow > TimeSpan.FromHours(12))
		{
			DateTime twelveHoursBeforeEnd = this.leagueManager.ActiveLeague.UtcEndTime - TimeSpan.FromHours(12);
			LocalNotificationManager.Schedule("leagueEndsIn12Hours", new LocalNotificationManager.Notification() {
				WhenEpochSeconds = twelveHoursBeforeEnd.ToUtcEpoch(),
				AlertBody = Language.Get("LEAGUE_ENDS_12"),
				AlertAction = Language.Get("PLAY_NOW"),
				BadgeCount = 1
			});


			DateTime oneHourBeforeEnd = this.leagueManager.ActiveLeague.UtcEndTime - TimeSpan.FromHours(1);
			LocalNotificationManager.Schedule("leagueEndsIn1Hour", new LocalNotificationManager.Notification() {
				WhenEpochSeconds = oneHourBeforeEnd.ToUtcEpoch(),
				AlertBody = Language.Get("LEAGUE_ENDS_1"),
				AlertAction = Language.Get("PLAY_NOW"),
				BadgeCount = 1
			});
		}
	}

	private void HandleFacebookLogin()
	{
		// Resets the daily login timer only when the login left a valid session.
		if(this.facebookClient.IsSessionValid)
		{
			this.dailyLoginManager.ResetTimer();
		}
	}

    private IEnumerator ShowRatingView(Action<RatingViewResult> callback)
    {
        RatingView view = this.game.GameMenu.OverlayViews.PushView<RatingView>();
        view.Show(this.UserSettings);
        // Stops waiting when the view reports Finished or is deactivated, and passes the view's
        // result to callback in either case.
        while (!view.Finished && view.gameObject.activeSelf)
        {
            yield return null;
        }
        callback(view.RatingViewResult);
    }

	private IEnumerator ShowFeedbackView(Action<int> callback)
	{
		// The message box's ExitCode is passed through as an object and cast to int for callback.
		yield return this.MessageBoxRunner(Language.Get("FEEDBACK"), Language.Get("WHAT_WOULD_IT_TAKE"), Language.Get("EMAIL_US_BTN"), Language.Get("NOT_NOW_BTN"), delegate(object obj) {
			callback.Invoke((int)obj);
		});
	}

	/// <summary>
	/// Always invokes callback (when not null): with 1 when no view is shown, otherwise with the
	/// view's ExitCode after it finishes.
	/// </summary>
	public IEnumerator ShowGamePushView(GamePushView.PushWindow ePushWindow, Action<int> callback)
	{
        // Seconds since LoadingView.START_TIME; the configured delay is in minutes and is raised
        // to at least 1. With a delay of 0, it becomes 1, so for deltaTime 45 no view is shown
        // because 45 <= 60.
        int deltaTime = UnixTime.getNowTimeInt() - LoadingView.START_TIME;
        int delayTime = game.Director.UserSettings.gamePushSettings != null ? game.Director.UserSettings.gamePushSettings.DelayTimeInMin : 1;
        delayTime = delayTime >= 1 ? delayTime : 1;

        // User will not receive push until the delay since game start has passed
        if(deltaTime <= delayTime * 60)
        {
            if(callback != null)
            {
                callback.Invoke(1);
            }
            yield return null;
        }
        else
        {
            // A view counts as free when the reward flag for its window is false; windows other
            // than these three are never free.
            bool isFreePush = false;
            if(game.Director.UserSettings.freePushSetting != null)
            {
                if(ePushWindow == GamePushView.PushWindow.openBoards)
                {
                    isFreePush = !game.Director.UserSettings.freePushSetting.LuckyReward;
                }
                else if(ePushWindow == GamePushView.PushWindow.openActivity)
                {
                    isFreePush = !game.Director.UserSettings.freePushSetting.EncourageReward;
                }
                else if(ePushWindow == GamePushView.PushWindow.openLeague)
                {
                    isFreePush = !game.Director.UserSettings.freePushSetting.FirstStartReward;
                }
            }

            // random value compared against PushRate in server config
            int random_Value = UnityEngine.Random.Range(0, 100);
            // Free views always show; otherwise push must be enabled and Range(0, 100) gives 0 to
            // 99, so PushRate 30 passes values 0 to 30, 31 chances in 100.
            if(isFreePush || (game.Director.UserSettings.gamePushSettings != null && game.Director.UserSettings.gamePushSettings.GamePushEnabled && random_Value <= game.Director.UserSettings.gamePushSettings.PushRate))
            {
                GamePushView pushView = game.GameMenu.GetView<GamePushView>();
				pushView.Show(ePushWindow, game, ()=>{}, isFreePush);
    
                while (!pushView.Finished)
                {
                    yield return null;
                }
    
                if (callback != null)
                {
                    callback.Invoke(pushView.ExitCode);
                }
            }
            else
            {
                if (callback != null)
                {
                    callback.Invoke(1);
                }
                yield return null;
            }
        }
	}

	/// <summary>
	/// Waits one more frame after the view finishes before invoking callback with ExitCode; title
	/// is not passed to the view.
	/// </summary>
	private IEnumerator MessageBoxRunner(string title, string text, string button0Text, string button1Text, Action<object> callback)
	{
		MessageBoxView view = this.game.GameMenu.OverlayViews.PushView<MessageBoxView>();
		view.ShowMessage(text, button0Text, button1Text, false);
		while (!view.Finished && view.gameObject.activeSelf)
		{
			yield return null;
		}
		yield return null;
		callback.Invoke(view.ExitCode);
		yield break;
	}

	/// <summary>
	/// Returns at once in the main menu, otherwise yields each frame until that state is reached;
	/// the sync coroutines call it before each network step.
	/// </summary>
	private IEnumerator WaitWhileGamePlaying()
	{
		while(this.game.CurrentState != Game.State.MainMenu)
		{
			yield return null;
		}
	}

	private bool syncCloudInProgress = false;
	private bool hasSyncedFullThisSession = false;
	private Fiber syncCloudFiber = new Fiber();
	/// <summary>
	/// A sync already in progress blocks a new one unless forceNewFiber is true. The fast path
	/// needs a completed full sync this session, a valid Facebook session and a valid cloud user;
	/// otherwise the full sync runs.
	/// </summary>
	public void SyncCloud(bool forceNewFiber = false)
	{
		if(this.FacebookClient.IsSessionValid && this.CloudClient.HasValidUser)
		{
			this.analytics.LogUserRegistered(false, this.FacebookClient.CachedMe);
		}

		if(this.syncCloudInProgress == false || forceNewFiber)
		{
			if(this.hasSyncedFullThisSession && this.FacebookClient.IsSessionValid && this.CloudClient.HasValidUser == true)
			{
				this.syncCloudFiber.Start(this.SyncCloudFastCr());
			}
			else
			{
				this.syncCloudFiber.Start(this.SyncCloudFullCr());
			}
		}
	}

	private IEnumerator SyncCloudFullCr()
	{
		this.syncCloudInProgress = true;
		// The OnExit handler clears syncCloudInProgress when the fiber exits.
		yield return new Fiber.OnExit(delegate {
			this.syncCloudInProgress = false;
		});

		yield return this.WaitWhileGamePlaying();
		// League and tournament updates run on separate pooled fibers, so this sync does not wait
		// for them to finish.
		FiberCtrl.Pool.Run(this.LeagueManager.UpdateActiveLeagueCr());

		if(this.FacebookClient.IsSessionValid && this.CloudClient.HasValidUser == true)
		{
			yield return this.WaitWhileGamePlaying();
			FiberCtrl.Pool.Run(this.TournamentManager.UpdateActiveTournamentCr());
		}

		yield return this.WaitWhileGamePlaying();
		if(this.FacebookClient.IsSessionValid)
		{
			yield return this.FacebookClient.Update();
		}
		else if(this.CloudClient.HasValidUser)
		{
			this.CloudClient.ClearCachedAndPersistedUserData();
		}

        if (cloudClient.HasValidUser)
        {
            yield return WaitWhileGamePlaying();
            yield return WaitWhileGamePlaying();
            yield return this.LeagueManager.SubmitLocalScoreCr();
            yield return WaitWhileGamePlaying();
            yield return this.TournamentManager.SubmitLocalScoreCr();
        }
        else
        {
            yield return WaitWhileGamePlaying();
        }

        // The configuration is reloaded only when a cached device exists.
        if (cloudClient.CachedDevice != null)
        {
            yield return WaitWhileGamePlaying();
            yield return this.ConfigurationManager.LoadConfigurationCr();
        }

        // Reached only at the end of a full sync, so later calls to SyncCloud can take the fast
        // path.
        hasSyncedFullThisSession = true;
	}

	/// <summary>
	/// Like the full sync, but skips clearing user data and reloading configuration, and does
	/// nothing beyond the league update without a valid Facebook session.
	/// </summary>
	private IEnumerator SyncCloudFastCr()
	{
		this.syncCloudInProgress = true;
		yield return new Fiber.OnExit(delegate {
			this.syncCloudInProgress = false;
		});
		

		yield return this.WaitWhileGamePlaying();
		FiberCtrl.Pool.Run(this.LeagueManager.UpdateActiveLeagueCr());

		if(this.FacebookClient.IsSessionValid)
		{
			if(this.CloudClient.HasValidUser == true)
			{
				yield return this.WaitWhileGamePlaying();
				FiberCtrl.Pool.Run(this.TournamentManager.UpdateActiveTournamentCr());
			}

			yield return this.WaitWhileGamePlaying();
			yield return this.FacebookClient.Update ();

			if(this.CloudClient.HasValidUser)
			{
				yield return this.WaitWhileGamePlaying();
				yield return this.WaitWhileGamePlaying();
				yield return this.LeagueManager.SubmitLocalScoreCr();
				yield return this.WaitWhileGamePlaying();
				yield return this.TournamentManager.SubmitLocalScoreCr();
			}
		}
	}

	private IEnumerator GameCenterSubmitAll()
	{
		if(this.game.Director.AdProviderManager != null)
		{
			yield return this.game.Director.AdProviderManager.WaitForInterstitialToFinish();
		}
		this.GameCenterClient.SubmitAllUnsubmittedData();
	}

	/// <summary>
	/// Static, so it is shared across instances; InitializePostMenus clears it to allow one
	/// registration per session.
	/// </summary>
	private static bool registeredForRemoteNotificationsThisSession = false;
	public void RegisterForRemoteNotifications()
	{
		if(registeredForRemoteNotificationsThisSession) return;
		registeredForRemoteNotificationsThisSession = true;

		GameDirector.InitialRemoteRegistrationCompleted = true;
	}
    
	public UserSettingsManager UserSettings { get; set; }
	public GameEventManager GameEventManager { get; set; }


	private void ApplicationWillEnterForeground()
	{
		// Clearing this flag makes the forced sync below a full one.
		this.hasSyncedFullThisSession = false;
		this.SyncCloud(true);
		FiberCtrl.Pool.Run(RegisterForAndroidPush());

		ClearNotifications();
	}

	private void OnOpenUrl(string url)
	{
		// Opens the currency purchase view only for the exact "<scheme>://store" URL and only once
		// the menu's overlay views exist.
		if(url == Constants.GAME_URL_SCHEME + "://store" && this.Game != null && this.Game.GameMenu != null && this.Game.GameMenu.OverlayViews != null)
		{
			this.Game.GameMenu.OverlayViews.PushView<BuyCurrencyView>();
		}
	}

	
	public void ClearNotifications()
	{
	}


	private IEnumerator RegisterForAndroidPush()
	{
        yield return null;
	}


	public static bool InitialRemoteRegistrationCompleted
	{
		get
		{
			return TactilePlayerPrefs.GetBool(PREFS_INITIAL_REMOTE_REGISTRATION_COMPLETED, false);
		}
		set
		{
			TactilePlayerPrefs.SetBool(PREFS_INITIAL_REMOTE_REGISTRATION_COMPLETED, value);
		}
	}


	/// <summary>
	/// Idempotent: the board named "Social Blast" is created only if the player does not already
	/// own it, so repeated calls grant it once.
	/// </summary>
	public void EnsureLoggedInItemsAreGiven(bool isLoggedIn)
	{
		if(isLoggedIn == false) return;

		// Give Facebook Login reward
		var facebookLoginBoardDef = this.game.Director.boardDatabase.GetBoardFromName("Social Blast");
		var facebookLoginBoard    = this.game.Director.UserSettings.Boards.GetEntityFromDefinition(facebookLoginBoardDef);
		if(facebookLoginBoard == null)
		{
			this.game.Director.UserSettings.Boards.Create(facebookLoginBoardDef);
		}
	}
}
