/*
 * Runs the main menu screen. Initialize connects the tab pages, the character and board panels,
 * the currency bar and the play button to the game and its managers, and subscribes to state,
 * configuration, tournament, league and resume events. Show refreshes the panels each time the
 * menu appears and may jump to a tab. TryShowAnyPopups chains the login bonus, review, nag,
 * starter pack and ad popups. Tab changes move the start environment camera and keep the
 * right-hand menu in step. Tournament and league results are shown by coroutines that wait until
 * no overlay view is active.
 */
using UnityEngine;
using System;
using System.Collections;

public class MainMenuView : View, IGameView
{
	/// <summary>
	/// These are indices into tabs.tabs, so they depend on the tab order set on the tabs component.
	/// </summary>
	const int EVENT_TAB = 4;
	const int DAILY_EVENT_TAB = 6;
	const int TOURNAMENT_TAB = 0;
	const int LEAGUE_TAB = 5;
	const int CHARACTER_TAB = 3;
	
	public MainMenuCharacters characters;
	public MainMenuCharactersTab charactersTab;
	
	public MainMenuBoards boards;
	public MainMenuAllShop allShop;
	public MainMenuLeague league;
	public ActivityView activity;
	
	public MainMenuTabs rightMenu;
	public Instantiator2 currencyBar;
    
    public MainMenuTabs tabs;

	public PlayButton playButton;
	public GameObject playButtonPivot;
	public GameObject highestScore;
	
    private Game game;
    private GameMenu gameMenu;
	private float lastTabClickedTimeStamp;
	
	/// <summary>
	/// Set to true when TryShowAnyPopups runs, and to false in Initialize and PlayClicked. It is
	/// static, so other code can read it without holding a reference to this view.
	/// </summary>
	public static bool IsMainMenuActive = false;
	/// <summary>
	/// Blocks repeated play presses while DelayedPlay fades the camera. It is cleared by Show and
	/// at the end of DelayedPlay.
	/// </summary>
	bool isPlayclicked = false;
	bool tournamentEnded = false;
	/// <summary>
	/// Makes UpdateLeague start only one refresh per league end. It is reset once a league with
	/// time remaining is seen.
	/// </summary>
	bool leagueEnded = false;
	
	/// <summary>
	/// A tab name that the next Show uses once and then clears.
	/// </summary>
	public string TabToFocus { get; set; }
	
	/// <summary>
	/// Must run before Show or TryShowAnyPopups, because it assigns the game and gameMenu fields
	/// they use. TabChanged is subscribed only after the SelectedTab assignments made during setup.
	/// Show calls HandleTabsTabChanged directly to apply the first tab's camera and menu state.
	/// </summary>
	public void Initialize(GameMenu gameMenu)
    {
		DeveloperMenuView.StaticInitialize();
		
        this.gameMenu = gameMenu;
        game = gameMenu.Game;
		game.CurrentStateChanged += HandleGameCurrentStateChanged;
		
		characters.Initialize(gameMenu.Game);
		charactersTab.Initialize(gameMenu.Game);
		boards.Initialize(this.gameMenu);
		allShop.Initialize(game);

		league.Initialize(game);
		league.EquipButtonClicked += HandleScooterEquipButtonClicked;
		MainMenuTournament tournament = tabs.GetTab<MainMenuTournament>();
		tournament.Initialize(game);
		tournament.EquipButtonClicked += HandleSkateboardEquipButtonClicked;
		playButton.Initialize(game);
		playButton.PlayClicked += PlayClicked;
		playButton.ScooterMustBeEquipped += HandleScooterEquipButtonClicked;
		playButton.SkateboardMustBeEquipped += HandleSkateboardEquipButtonClicked;
		
		activity.Initialize(game);

        currencyBar.DisableAutomaticInstanceCreation = true;
        currencyBar.GetInstanceAs<CurrencyBar>().Initialize(game, game.Director.UserSettings.Currency, gameMenu.OverlayViews, false);
        
		characters.CharacterUpdated += HandleCharactersCharacterUpdated;

		game.Director.ConfigurationManager.ConfigurationUpdated += HandleConfigurationUpdated;
		
		rightMenu.InitializePages(game);
		
		tabs.SelectedTab = TOURNAMENT_TAB;
		
        // The hidden flags are written directly before the pages are initialized. Later
        // configuration changes go through SetTabHidden in HandleConfigurationUpdated instead.
        tabs.tabs[EVENT_TAB].hidden = ShouldHideEventTab();
		tabs.tabs[DAILY_EVENT_TAB].hidden = ShouldHideDailyEventTab();
        
        tabs.InitializePages(game);
		
		rightMenu.SelectedTab = 0;
		// Fading stays off until the end of the first Show, which turns it back on.
		tabs.DisableFade = true;
        tabs.TabChanged += HandleTabsTabChanged;
        
		boards.BuyButtonClicked += BoardsBuyButtonClicked;
		
		game.Director.TournamentManager.LastTournamentDataAvailable += HandleLastTournamentDataAvailable;
		game.Director.LeagueManager.LastLeagueDataAvailable += HandleLastLeagueDataAvailable;

		TabToFocus = null;
		
		// On resume, the handler shows the session interstitial again. While the menu is the
		// current state, it also shows the login bonus and any competition results.
		ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
		
		// Starting at -1 makes the first tab change count as slow, because Time.time minus -1 is
		// at least 1 second, which exceeds 0.5.
		lastTabClickedTimeStamp = -1f;
		
		IsMainMenuActive = false;
		
		InitializeTabButtons();
    }
	
	private void OnEnable()
    {
		// Skips the best-score label until Initialize has assigned game.
		if(game)
        {
			UserSettingsManager settings = game.Director.UserSettings;
			highestScore.GetComponent<UILabel>().text = Language.FormatNumber(settings.Stats.BestScore);
		}
	}
	
	
	bool ShouldHideEventTab()
	{
        int hideValue;
        if (game.Director.ConfigurationManager.Config.EnableSpecialEvent)
        {
            hideValue = 1;
        }
        else
        {
            hideValue = 1;
        }
        
        return hideValue != 0;
	}
	
	/// <summary>
	/// The daily event tab is hidden when EnableSpecialEvent is true and shown when it is false.
	/// </summary>
	bool ShouldHideDailyEventTab()
	{
		return game.Director.ConfigurationManager.Config.EnableSpecialEvent;
	}

	/// <summary>
	/// Reapplies the tab visibility rules and the boards sale sticker each time the configuration
	/// is refreshed.
	/// </summary>
	void HandleConfigurationUpdated (Configuration obj)
	{
		tabs.SetTabHidden(EVENT_TAB, ShouldHideEventTab());
		tabs.SetTabHidden(DAILY_EVENT_TAB, ShouldHideDailyEventTab());
		
		boards.UpdateSaleSticker();
	}

	void HandleCharactersCharacterUpdated (CharacterDefinition obj)
	{
		tabs.ShowTab("Characters");
	}

    /// <summary>
    /// The result pops only while the menu is the current state. Otherwise the next
    /// TryShowAnyPopups call or foreground resume runs the same coroutine.
    /// </summary>
    void HandleLastTournamentDataAvailable ()
    {
    	if(game.CurrentState == Game.State.MainMenu)
		{
			FiberCtrl.Pool.Run(ShowWeeklyTournamentEnded(), false);
		}
    }
    
    void HandleLastLeagueDataAvailable ()
    {
    	if(game.CurrentState == Game.State.MainMenu)
		{
			FiberCtrl.Pool.Run(ShowLeagueEnded(), false);
		}
    }

    /// <summary>
    /// The Event, DailyEvent, AllShop, ActivityView and League tabs select right-menu page 2 and
    /// hide the play button. Boards selects page 1, and any other tab selects page 0. The start
    /// environment camera follows the same grouping. Example: Boards gives page 1, the BoardCamera,
    /// and a visible play button.
    /// </summary>
    void HandleTabsTabChanged(MainMenuTabs tabs)
	{
        bool boardsTabSelected = tabs.SelectedTabName == "Boards";
        bool eventTabSelected = tabs.SelectedTabName == "Event" || tabs.SelectedTabName == "DailyEvent"
			|| tabs.SelectedTabName == "AllShop" || tabs.SelectedTabName == "ActivityView"
			|| tabs.SelectedTabName == "League";
		rightMenu.SelectedTab = eventTabSelected ? 2 : boardsTabSelected ? 1 : 0;
		playButtonPivot.gameObject.SetActive(!eventTabSelected);
		
		if(boardsTabSelected)
		{
			game.StartEnvironment.FadeToCamera(game.StartEnvironment.BoardCamera);
		}
		else if(eventTabSelected)
		{
			game.StartEnvironment.FadeToCamera(game.StartEnvironment.EventCamera);
		}
		else
		{
			game.StartEnvironment.FadeToCamera(game.StartEnvironment.IdleCamera);
		}
		
		// Two tab changes less than half a second apart fire SwitchMainMenuTabFast with 1.
		// Example: changes at 10.0 s and 10.3 s differ by 0.3, which is under 0.5. Slower changes
		// fire the event with 0.
		if(Time.time - lastTabClickedTimeStamp < 0.5f)
		{
			game.Director.GameEventManager.FireEvent(GameEventType.SwitchMainMenuTabFast, 1, false);
		}
		else
		{
			game.Director.GameEventManager.FireEvent(GameEventType.SwitchMainMenuTabFast, 0, true);
		}
		lastTabClickedTimeStamp = Time.time;
	}
    
    public bool ShouldShowEventTab()
    {
        return false;
    }

    /// <summary>
    /// Refreshes the play button and characters, reapplies the current tab's camera and menu state,
    /// and clears the play guard. A pending TabToFocus takes priority. Otherwise, on a show that is
    /// not the first and with a top character rank of at least 2, it opens AllShop focused on
    /// powerups while any powerup is locked, or TournamentFriends when none is.
    /// </summary>
    public void Show(bool isFirstTime)
    {
		playButton.Refresh();
        characters.Refresh();
        
        HandleTabsTabChanged(tabs);
		isPlayclicked = false;
		
		if(currencyBar.GetInstanceAs<CurrencyBar>() != null)
		{
            currencyBar.GetInstanceAs<CurrencyBar>().ForceUpdate();
		}
		
		ShowTokenPrizes();

		if(!string.IsNullOrEmpty(TabToFocus))
		{
			tabs.ShowTab(TabToFocus);
			TabToFocus = null;
		}
		else if(!isFirstTime)
		{
			int maximumRankOfAnyCharacter = game.Director.UserSettings.Characters.GetMaximumRankOfAnyCharacter(game.Director.rankDatabase);
			if(maximumRankOfAnyCharacter >= 2)
			{
                if(game.Director.UserSettings.Powerups.IsAnyPowerupsLocked())
				{
					MainMenuShop tab = tabs.GetTab<MainMenuShop>();
					if(tab != null) tab.PrepareFocusOnPowerus();
					tabs.ShowTab("AllShop");
				}
				else
				{
					tabs.ShowTab("TournamentFriends");
				}
			}
		}
        
        tabs.DisableFade = false;
        HandleFacebookLogin();
		
		// The daily event tab badge follows the NeedBadge setting each time the menu is shown.
		tabs.tabs[DAILY_EVENT_TAB].button.badge.SetActive(game.Director.UserSettings.DailyEvent.NeedBadge);
    }

    /// <summary>
    /// Returns true when an interstitial was requested. On a later show with no login bonus, it
    /// tries the review, nag, starter pack and best-distance video popups in that order and stops
    /// at the first one that shows. If none shows and an ad manager exists, a post-level
    /// interstitial runs. Competition result coroutines are queued on every call, and the first
    /// show requests the start-session interstitial.
    /// </summary>
    public bool TryShowAnyPopups(bool isFirstTime)
    {
    	IsMainMenuActive = true;
    	
		bool didShowFullscreenAd = false;
		bool shownLoginBonus = ShowLoginBonus(); // load before ShowStartSessionInterstitial
       
		if(!shownLoginBonus && !isFirstTime)
		{
			if(!ShowAskForReview() && !ShowNagScreen() && !ShowStarterPack())
			{
				if(gameMenu.Game.Director.AdProviderManager != null && !gameMenu.Game.Director.AdProviderManager.ShowBestDistanceVideo())
				{
					ShowPostLevelInterstitial();
					didShowFullscreenAd = true;
				}
			}
		}
			
    	FiberCtrl.Pool.Run(ShowWeeklyTournamentEnded(), false);
    	FiberCtrl.Pool.Run(ShowLeagueEnded(), false);
    		
		if(isFirstTime)
		{
			bool bCenterAuth = game.Director.GameCenterClient.IsPlayerAuthenticated;
			ShowStartSessionInterstitial();
			didShowFullscreenAd = true;
		}
		
		game.Director.EnsureLoggedInItemsAreGiven(game.Director.FacebookClient.IsSessionValid);
		
		return didShowFullscreenAd;
    }

	void ApplicationWillEnterForeground ()
	{
		ShowStartSessionInterstitial();

		// The login bonus and competition results pop only while the menu is the current game
		// state.
		if(game.CurrentState == Game.State.MainMenu)
		{
			ShowLoginBonus();
			FiberCtrl.Pool.Run(ShowWeeklyTournamentEnded(), false);
			FiberCtrl.Pool.Run(ShowLeagueEnded(), false);
		}
	}

	/// <summary>
	/// Registers for remote notifications only after fading in. Controller input groups are
	/// refreshed after a fade in either direction.
	/// </summary>
	protected override void OnFadeDone(IViewFadeDirection direction)
	{
		if(direction == IViewFadeDirection.In)
		{
			game.Director.RegisterForRemoteNotifications();
		}
		
		ControllerInputManager.Instance.RefreshGroups();
	}
	
    void HandleFacebookLogin()
    {
    }

    /// <summary>
    /// Listens for Facebook login events only while the game is in the main menu state, and
    /// unsubscribes when it leaves that state.
    /// </summary>
    void HandleGameCurrentStateChanged(Game game)
    {
		bool gameMenuActive = game.CurrentState == Game.State.MainMenu;
		if(gameMenuActive)
        {
			game.Director.FacebookClient.FacebookLogin += HandleFacebookLogin;
		}
        else
        {
			game.Director.FacebookClient.FacebookLogin -= HandleFacebookLogin;
        }
	}

	/// <summary>
	/// From the Boards tab, it focuses the current character, clears the main views and lets
	/// DelayedPlay fade to the idle camera before switching to Playing. isPlayclicked ignores
	/// further presses during that fade. From any other tab, the state switches at once.
	/// </summary>
	void PlayClicked()
	{
		if(isPlayclicked) return;
		
		game.Paused = false;
		
		IsMainMenuActive = false;
		
		if(tabs.SelectedTabName == "Boards")
		{
			boards.CheckForBoardReload();
        	isPlayclicked = true;
			game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).FocusCharacter(game.Director.UserSettings.Characters.Current);
			
			game.GameMenu.MainViews.ClearViews();
			FiberCtrl.Pool.Run(DelayedPlay(), false);
		}
		else
		{
			game.CurrentState = Game.State.Playing;
		}
	}

	void UpdateTournament()
	{
		TimeSpan remaining;
	}
	
	/// <summary>
	/// Once the active league's end time has passed, it starts one UpdateActiveLeagueCr refresh.
	/// Example: with 3 s past the end and leagueEnded false, it refreshes and sets the flag; a
	/// later call 4 s past the end does nothing until a league with time left resets the flag.
	/// </summary>
	void UpdateLeague()
	{
		if(game.Director.LeagueManager.ActiveLeague.IsValid)
		{
			TimeSpan remaining = game.Director.LeagueManager.ActiveLeague.UtcEndTime - DateTime.UtcNow;
			if(remaining.TotalSeconds <= 0 && !leagueEnded)
			{
				leagueEnded = true;
				FiberCtrl.Pool.Run(game.Director.LeagueManager.UpdateActiveLeagueCr(), false);
			}
			else if(remaining.TotalSeconds > 0)
			{
				leagueEnded = false;
			}
		}
	}
	
	void Update()
	{
		if(!Application.isPlaying)
		{
			return;
		}
		
		// Escape or joystick button 1 starts the SDK exit flow, but only when no overlay view is
		// shown.
		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown("joystick button 1"))
        {
			if(gameMenu.OverlayViews.NoViewShown)
             {
				onShowExit();
			}
		}
	}
	
	public void onShowExit() {
		SdkWorkManager.instance.onExit(onShowExitCallback);
	}
    
    /// <summary>
    /// Quits only when the SDK callback reports confirmation.
    /// </summary>
    public void onShowExitCallback(bool confirmed)
    {
        if(confirmed)
        {
            Application.Quit();
        }
    }
	
	/// <summary>
	/// Shows a quit message box and checks each frame until it finishes. Exit code 0 corresponds to
	/// the quit button, which is passed as the first button, and quits the application.
	/// </summary>
	IEnumerator ReallyQuit()
	{
		string message = Language.Get("QUIT_QUESTION");
		string button0 = Language.Get("QUIT_BTN");
		string button1 = Language.Get("CANCEL_BTN");
		
		MessageBoxView view = gameMenu.OverlayViews.PushView<MessageBoxView>();
		view.ShowMessage(message, button0, button1, true);
		
		while(!view.Finished)
		{
			yield return null;
		}
		
		if(view.ExitCode == 0)
		{
			UnityEngine.Application.Quit();
		}
	}

	/// <summary>
	/// Waits for the camera fade to the idle view, then enters Playing and releases the play guard.
	/// </summary>
	IEnumerator DelayedPlay()
	{
		yield return game.StartEnvironment.FadeCamera(game.StartEnvironment.IdleCamera);
		game.CurrentState = Game.State.Playing;
		isPlayclicked = false;
	}
	
	public void FacebookLoginClicked(UIEvent e)
	{
		// Presses are ignored while a login is in progress, so a second login coroutine is not
		// started meanwhile.
		if(game.Director.FacebookClient.LoginInProgress)
		{
			return;
		}
		
		FiberCtrl.Pool.Run(FacebookUtils.EnsureLoggedInAndUserRegistered(game, game.Director.FacebookClient, game.Director.CloudClient), false);
	}

    void BoardsBuyButtonClicked()
    {
        tabs.ShowTab("allShop");
    }

    void SettingsButtonClicked(UIEvent e)
	{
        game.GameMenu.OverlayViews.ShowView<SettingsView>().Show(game);
	}

    /// <summary>
    /// The main menu view never reports itself as finished.
    /// </summary>
    public bool Finished
    {
        get
        {
            return false;
        }
    }
	
	// The next daily login bonus:
    bool ShowLoginBonus()
    {
		// Because && short-circuits, MarkLogin is called only when the Facebook session is valid.
		// The bonus view is pushed only when both conditions hold, and the return value tells
		// whether it was shown.
		if(game.Director.FacebookClient.IsSessionValid && game.Director.DailyLoginManager.MarkLogin())
        {
			game.GameMenu.OverlayViews.PushView<DailyLoginBonusView>().Show(1);
			return true;
        }
        return false;
    }

    /// <summary>
    /// A logged-in user is never nagged. For other users, the nag manager decides using the
    /// configured every-Nth-run, minimum interval and maximum count values.
    /// </summary>
    public bool ShowNagScreen()
    {
		if(game.Director.FacebookClient.IsSessionValid)
		{
			return false;
		}
				
		Configuration config = game.Director.ConfigurationManager.Config;
		if(game.Director.FacebookLoginNagManager.MarkRun(config.LoginNagEveryNthRun, config.LoginNagMinInterval, config.LoginNagMaxTimes))
		{
			game.GameMenu.OverlayViews.PushView<LoginNagView>().Show();
			return true;
		}
		return false;
	}

	public void ShowPostLevelInterstitial()
	{
		// This app has no adProviderManager.  
		if(game.Director.AdProviderManager == null)
			return;
		
		// The ad manager receives the highest character rank plus one. Example: a highest rank of
		// 2 passes 3.
		int highestCharacterRank = game.Director.UserSettings.Characters.GetMaximumRankOfAnyCharacter(game.Director.rankDatabase);
		// The completion callback ignores whether the ad was actually shown.
		FiberCtrl.Pool.Run(game.Director.AdProviderManager.ShowSceneTransitionsInterstitial(highestCharacterRank + 1, didShow =>
		{
		}), false);
	}

	public void ShowStartSessionInterstitial()
	{
		// This app has no adProviderManager.  
		if(game.Director.AdProviderManager == null)
			return;
		
		// The same rank-plus-one value is passed here as for the post-level interstitial.
		int highestCharacterRank = game.Director.UserSettings.Characters.GetMaximumRankOfAnyCharacter(game.Director.rankDatabase);
		FiberCtrl.Pool.Run(game.Director.AdProviderManager.ShowStartSessionInterstitial(highestCharacterRank + 1, didShow =>
		{
		}), false);
	}
	
	
	/// <summary>
	/// Reports whether the review manager's MarkRun returned true. This method shows nothing
	/// itself.
	/// </summary>
	public bool ShowAskForReview()
	{
		if(game.Director.ReviewManager.MarkRun())
        {
            return true;
        }
        
        return false;
	}
	
	/// <summary>
	/// Waits frame by frame until no overlay view is active. Then, for a signed-in user with
	/// last-tournament scores, it finds the user's entry by cloud id. Placement is the 1-based
	/// position in Scores. The prize tier depends on the number of entries, and the placement prize
	/// is looked up with a 0-based index. Example: third of 20 entries uses the tier for 20 and
	/// prize index 2.
	/// </summary>
	public IEnumerator ShowWeeklyTournamentEnded()
    {
    	while(game.GameMenu.OverlayViews.ActiveView != null)
    	{
    		yield return null;
    	}
    	
    	int placement = 1;
		
		// Stop popping if not logged in (should we "hold" the event until login?)
		if(game.Director.CloudClient.HasValidUser && game.Director.TournamentManager.LastTournament.Scores.Count > 0)
        {
        	
			foreach(CloudScore score in game.Director.TournamentManager.LastTournament.Scores)
			{
				if(score.UserId == game.Director.CloudClient.CachedMe.CloudId)
				{
					CompetitionPrizeTier tier = game.Director.ConfigurationManager.Config.TournamentPrizes.GetPrizeTier(game.Director.TournamentManager.LastTournament.Scores.Count);
					CompetitionPlacementPrize prize = tier.GetPlacementPrize(placement - 1); 
    				game.GameMenu.OverlayViews.PushView<TournamentEndedView>()
						.Show(score.Score, placement, TournamentEndedView.GameMode.Tournament, prize);
		        	break; 
				}
				placement++;
			}
    		
    		// The last tournament is cleared whether or not the user's score was found.
    		game.Director.TournamentManager.ClearLastTournament();
    	}
    }
    
    /// <summary>
    /// Uses the same wait and placement counting as the tournament popup, but ownership comes from
    /// IsOwnScore and there is no sign-in check. Prizes come from LeaguePrizes, indexed by league
    /// type.
    /// </summary>
    public IEnumerator ShowLeagueEnded()
    {
    	while(game.GameMenu.OverlayViews.ActiveView != null)
    	{
    		yield return null;
    	}
    	
    	int placement = 1;
		
		if(game.Director.LeagueManager.LastLeague.Scores.Count > 0)
        {
			foreach(CloudScore score in game.Director.LeagueManager.LastLeague.Scores)
			{
				if(game.Director.LeagueManager.IsOwnScore(score))
				{
					CompetitionPlacementPrize prize = null;
					LeagueManager.LeagueState league = game.Director.LeagueManager.LastLeague;
					int leagueTypeIndex = (int)league.LeagueType;
					// Example: league type 1 with two configured entries reads LeaguePrizes[1],
					// while type 2 gives null, so the view is shown without a prize.
					CompetitionPrizes prizes = (leagueTypeIndex >= 0 && leagueTypeIndex < game.Director.ConfigurationManager.Config.LeaguePrizes.Count) ? game.Director.ConfigurationManager.Config.LeaguePrizes[leagueTypeIndex] : null;
					
					if(prizes != null)
					{
						CompetitionPrizeTier tier = prizes.GetPrizeTier(league.Scores.Count);
						prize = tier.GetPlacementPrize(placement - 1);
					}
					
    				game.GameMenu.OverlayViews.PushView<TournamentEndedView>()
						.Show(score.Score, placement, TournamentEndedView.GameMode.League, prize);
		        	break; 
				}
				placement++;
			}
    		
    		game.Director.LeagueManager.ClearLastLeague();
    	}
    }

	/// <summary>
	/// Skipped when PackNumber is above zero. Otherwise it counts runs in player prefs and shows
	/// the pack when the count reaches StarterPackNagEveryNth, then stores 0. Example: with a value
	/// of 3, runs 1 and 2 are saved, and the third run shows the pack and stores 0.
	/// </summary>
	bool ShowStarterPack()
	{
		if(game.Director.UserSettings.PackNumber > 0)
		{
			return false;
		}
		
		int runs = TactilePlayerPrefs.GetInt("StarterPackRunPrefs", 0);
		++runs;
		bool show = false;
		if(runs >= game.Director.ConfigurationManager.Config.StarterPackNagEveryNth)
		{
			runs = 0;
			show = true;
		}
		TactilePlayerPrefs.SetInt("StarterPackRunPrefs", runs);
		
		if(show)
		{
			gameMenu.OverlayViews.PushView<StarterPackView>().Show();
		}
		
		return show;
		
	}
	
	/// <summary>
	/// Returns the token manager's prize check; Show ignores this result.
	/// </summary>
	bool ShowTokenPrizes()
	{
		return game.Director.UserSettings.Tokens.CheckForPrizes(game);
	}

    void HandleSkateboardEquipButtonClicked()
    {
        // Focuses the first board of the skateboard class in the boards panel, then opens the
        // Boards tab.
        boards.BoardToFocus = game.Director.boardDatabase.GetFirstBoardOfClass(game.Director.UserSettings.Boards, BoardDefinition.BoardClass.Skateboard);
        ShowBoardsTab();
    }

    void HandleScooterEquipButtonClicked()
    {
        boards.BoardToFocus = game.Director.boardDatabase.GetFirstBoardOfClass(game.Director.UserSettings.Boards, BoardDefinition.BoardClass.Scooter);
        ShowBoardsTab();
    }

    /// <summary>
    /// ShowTab is called only when switching tabs. If Boards is already selected, the panel
    /// refocuses directly on BoardToFocus.
    /// </summary>
    void ShowBoardsTab()
    {
        if (tabs.SelectedTabName != "Boards")
        {
            tabs.ShowTab("Boards");
        }
        else
        {
            boards.InvokeFocusBoard();
        }
    }
	
	/// <summary>
	/// Each tab button subscribes to its badge source when enabled and unsubscribes when disabled.
	/// It also syncs once on enable, so the badge is current straight away.
	/// </summary>
	void InitializeTabButtons(){
		tabs.tabs[LEAGUE_TAB].button.OnEnableHandler = ()=>
		{
			game.Director.UserSettings.LeagueParticipationRewards.ClaimingChanged += HandleLeagueClaimingChanged;
			HandleLeagueClaimingChanged(game.Director.UserSettings.LeagueParticipationRewards);
		};
		tabs.tabs[LEAGUE_TAB].button.OnDisableHandler = ()=>
		{
			game.Director.UserSettings.LeagueParticipationRewards.ClaimingChanged -= HandleLeagueClaimingChanged;
		};
		
		tabs.tabs[CHARACTER_TAB].button.OnEnableHandler = ()=>
		{
			charactersTab.outfitsButton.BadgeChanged += HandleOutfitsBadgeChanged;
			HandleOutfitsBadgeChanged(charactersTab.outfitsButton.badge.activeSelf);
		};
		tabs.tabs[CHARACTER_TAB].button.OnDisableHandler = ()=>
		{
			charactersTab.outfitsButton.BadgeChanged -= HandleOutfitsBadgeChanged;
		};
	}

	void HandleOutfitsBadgeChanged (bool obj)
	{
		// The character tab badge mirrors the outfits button badge.
		tabs.tabs[CHARACTER_TAB].button.badge.SetActive(obj);
	}

	void HandleLeagueClaimingChanged (ParticipationRewardManager obj)
	{
	}

	void HandleTournamentClaimingChanged (ParticipationRewardManager obj)
	{
	}
}
