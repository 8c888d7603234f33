/*
 * Drives the game from its main menu with simulated taps, key presses and frame steps. It checks
 * shop ads, interstitial rules, the settings toggles, profile saving, the rating prompt, the back
 * key and the developer tools. Each test that needs the menu calls ToMainMenu first, and the ad
 * tests then wait until the free-coins video is offered. The class shares the "Game" collection
 * fixture with other test classes, so the static flags, profile fields and config values a test
 * changes are put back in finally blocks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class OtherTests : GameTest
{
	public OtherTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>
	/// Brings the game to an idle main menu. It switches the tutorial off, sets up the ad
	/// providers, initializes the director and sets the state, then steps up to 300 frames until
	/// MainMenuView is active. Leftover overlays are cleared and two more frames let the menu
	/// settle.
	/// </summary>
	void ToMainMenu()
	{
		Profile.TutorialActive = false;
		Game.Director.InitializeAdProviders();
		Game.Director.Initialize();
		Game.CurrentState = Game.State.MainMenu;
		Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.MainViews.ActiveView is MainMenuView, 300));
		Game.GameMenu.OverlayViews.ClearViews();
		EngineLoop.Run(2);
	}

	void TapNamed(View view, string child)
	{
		// The true argument includes inactive objects, so a child is found by name even while it
		// is hidden; when names repeat, the first match in hierarchy order wins.
		Transform target = view.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == child);
		Assert.True(target != null, "no " + child + " in " + view.name);
		Tap(target.gameObject);
	}

	bool ClickPlaying()
	{
		// True while any audio source in the scene plays the first clip of the button-click sound,
		// which is how the settings test tells whether a tap made a sound.
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip == Game.Director.Sounds.buttonClick.clips[0]);
	}

	void WaitForCoinsVideo()
	{
		AdProviderManager ads = Game.Director.AdProviderManager;
		// Availability is polled for up to 600 frames rather than checked once, giving the
		// provider setup started in ToMainMenu time to finish.
		Assert.True(EngineLoop.RunUntil(() => ads.IsFreeCoinsVideoAvailable(false), 600), "the server's priorities never named the ad provider");
	}

	/// <summary>
	/// Buys the shop's watch-ad item and returns how many coins that added; for example, 500 coins
	/// before and 600 after gives 100. Setting the last-seen day to yesterday makes today's video
	/// count as unwatched, and a rise in the Shown counter proves a video started. Running the ad's
	/// length plus one second lets it end before the time scale is checked to be back at 1.
	/// </summary>
	int WatchAdFromTheShop()
	{
		ShopItem watchAd = Game.Director.ConfigurationManager.Config.ShopItems.First(i => i.Type == ShopItemType.WatchAd);
		Profile.DailyVideoLastSeenDay = DateHelper.GetDayID() - 1;
		int coins = Profile.Currency.Coins;
		int shown = AmazonAds.Shown;
		FiberCtrl.Pool.Run(watchAd.Purchase(Game), false);
		Assert.True(EngineLoop.RunUntil(() => AmazonAds.Shown > shown, 100));
		EngineLoop.RunSeconds(AmazonAds.AdSeconds + 1f);
		Assert.Equal(1f, Time.timeScale);
		return Profile.Currency.Coins - coins;
	}

	[Fact]
	public void WatchingTheShopsAdToTheEndGivesItsCoinsAndMarksTheDay()
	{
		ToMainMenu();
		WaitForCoinsVideo();
		// A full view pays 100 coins and records today's day id both in the live profile and in
		// the saved copy that Load reads back.
		Assert.Equal(100, WatchAdFromTheShop());
		Assert.Equal(DateHelper.GetDayID(), Profile.DailyVideoLastSeenDay);
		Assert.Equal(DateHelper.GetDayID(), UserSettingsManager.Load(out bool loaded).DailyVideoLastSeenDay);
	}

	[Fact]
	public void AnAdClosedEarlyOrNotAvailableGivesNothing()
	{
		ToMainMenu();
		WaitForCoinsVideo();
		try
		{
			// With WatchedToEnd off the ad closes early, so the purchase still shows it but the
			// coin difference is 0.
			AmazonAds.WatchedToEnd = false;
			Assert.Equal(0, WatchAdFromTheShop());
			AmazonAds.WatchedToEnd = true;
			// Once no ad is cached, availability reports false, and asking for the video anyway
			// must call back with 0 and leave the coins alone. Because reward starts at -1, a
			// callback that never fires fails the check.
			AmazonAds.Cached = false;
			Assert.False(Game.Director.AdProviderManager.IsFreeCoinsVideoAvailable(false));
			int coins = Profile.Currency.Coins;
			int reward = -1;
			FiberCtrl.Pool.Run(Game.Director.AdProviderManager.ShowFreeCoinsVideo(amount => reward = amount), false);
			EngineLoop.Run(5);
			Assert.Equal(0, reward);
			Assert.Equal(coins, Profile.Currency.Coins);
		}
		finally
		{
			// These static flags are seen by every test in the collection, so they are reset even
			// when an assertion above fails.
			AmazonAds.WatchedToEnd = true;
			AmazonAds.Cached = true;
		}
	}

	[Fact]
	public void InterstitialsSkipPayingUsersLowRanksAndNewInstalls()
	{
		ToMainMenu();
		AdProviderManager ads = Game.Director.AdProviderManager;
		bool? shown = null;
		// Requests an interstitial for the scene-transition location and steps up to 200 frames
		// for its callback. If no callback arrives, shown stays null and the Assert.True or
		// Assert.False on the returned value fails.
		Func<bool?> show = () =>
		{
			shown = null;
			FiberCtrl.Pool.Run(ads.ShowInterstitial(AdProviderManager.SCENE_TRANSITIONS_LOCATION, 5, 3, true, s => shown = s), false);
			EngineLoop.RunUntil(() => shown != null, 200);
			return shown;
		};
		Configuration config = Game.Director.ConfigurationManager.Config;
		// The configured delay is kept here so the finally block can put it back.
		int wait = config.MinSecondsBeforeFirstAd;
		try
		{
			// While the delay is still set, ads are off and the request is refused; a delay of -1
			// switches them on.
			Assert.False(ads.AreAdsEnabled);
			Assert.False(show());
			config.MinSecondsBeforeFirstAd = -1;
			Assert.True(ads.AreAdsEnabled);
			// Paying users get no interstitial even with ads on.
			Profile.PayingUser = true;
			Assert.False(show());
			Profile.PayingUser = false;
			shown = null;
			// The same request with 2 in place of 5 is answered false within two frames. The call
			// with 5 right after shows an ad and raises Shown by exactly one, and repeating it
			// straight away is refused again.
			FiberCtrl.Pool.Run(ads.ShowInterstitial(AdProviderManager.SCENE_TRANSITIONS_LOCATION, 2, 3, true, s => shown = s), false);
			EngineLoop.Run(2);
			Assert.False(shown);
			int before = AmazonAds.Shown;
			Assert.True(show());
			Assert.Equal(before + 1, AmazonAds.Shown);
			Assert.False(show());
		}
		finally
		{
			config.MinSecondsBeforeFirstAd = wait;
			Profile.PayingUser = false;
		}
	}

	[Fact]
	public void SettingsTogglesSaveAtOnceAndTheMusicAndSoundsFollow()
	{
		ToMainMenu();
		TapNamed(Game.GameMenu.GetView<MainMenuView>(), "SettingsButton");
		SettingsView settings = Game.GameMenu.OverlayViews.ActiveView as SettingsView;
		Assert.NotNull(settings);
		try
		{
			// Each toggle must take effect in the profile, in the live player and in the saved
			// settings at once, with no separate save step.
			TapNamed(settings, "music");
			Assert.False(Profile.Settings.MusicEnabled);
			Assert.False(Game.MusicPlayer.IsEnabled);
			Assert.False(UserSettingsManager.Load(out bool loaded).Settings.MusicEnabled);
			TapNamed(settings, "sound");
			Assert.False(UserSettingsManager.Load(out loaded).Settings.SoundsEnabled);
			// The half-second wait lets any click already playing finish, so the ClickPlaying
			// check after the notifications tap only sees a click that tap itself would start.
			EngineLoop.RunSeconds(0.5f);
			TapNamed(settings, "notifications");
			Assert.False(LocalNotificationManager.Enabled);
			Assert.False(ClickPlaying());
			TapNamed(settings, "CreditsButton");
			Assert.NotNull(Overlay<CreditsView>());
			Game.GameMenu.OverlayViews.PopView();
			TapNamed(settings, "ShowGameAboutButton");
			Assert.NotNull(Overlay<AboutView>());
			Game.GameMenu.OverlayViews.PopView();
			// Tapping the three toggles again turns them back on, and with sounds enabled the tap
			// now plays the click.
			TapNamed(settings, "music");
			TapNamed(settings, "sound");
			TapNamed(settings, "notifications");
			Assert.True(Game.MusicPlayer.IsEnabled);
			Assert.True(UserSettingsManager.Load(out loaded).Settings.SoundsEnabled);
			Assert.True(ClickPlaying());
			TapNamed(settings, "CloseButton");
			EngineLoop.Run(2);
			Assert.True(Game.GameMenu.OverlayViews.NoViewShown);
		}
		finally
		{
			Profile.Settings.MusicEnabled = true;
			Profile.Settings.SoundsEnabled = true;
			LocalNotificationManager.Enabled = true;
			Game.GameMenu.OverlayViews.ClearViews();
		}
	}

	[Fact]
	public void AProfileSurvivesARestartOnTheSameDataFolder()
	{
		// Coins are saved under the current data folder. Load against a different folder still
		// returns a profile but reports false for loaded, so nothing is found there. Switching
		// back must load the saved profile with the same coins, diamonds, best score, tutorial
		// flag, characters and boards.
		string folder = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		Profile.Currency.Coins = 4321;
		Game.SaveUserSettings();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder + "-elsewhere");
		Assert.False(UserSettingsManager.Load(out bool elsewhere) == null);
		Assert.False(elsewhere);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
		UserSettingsManager reloaded = UserSettingsManager.Load(out bool loaded);
		Assert.True(loaded);
		Assert.Equal(4321, reloaded.Currency.Coins);
		Assert.Equal(Profile.Currency.Diamonds, reloaded.Currency.Diamonds);
		Assert.Equal(Profile.Stats.BestScore, reloaded.Stats.BestScore);
		Assert.Equal(Profile.TutorialActive, reloaded.TutorialActive);
		Assert.Equal(Profile.Characters.Entities.Select(c => c.DefinitionID), reloaded.Characters.Entities.Select(c => c.DefinitionID));
		Assert.Equal(Profile.Characters.CurrentID, reloaded.Characters.CurrentID);
		Assert.Equal(Profile.Boards.Entities.Select(b => b.DefinitionID), reloaded.Boards.Entities.Select(b => b.DefinitionID));
	}

	[Fact]
	public void TheReviewPromptAsksEveryTenthRunAndFiveStarsOpensTheStore()
	{
		ToMainMenu();
		// Deleting these prefs keys resets the run counter and the last-ask data, so the count
		// below starts from zero.
		foreach (string key in new[] { "ReviewManagerRunsCount", "ReviewManagerLastAskTime", "ReviewManagerShouldAskAgain" })
			TactilePlayerPrefs.DeleteKey(key);
		MainMenuView menu = Game.GameMenu.GetView<MainMenuView>();
		// The first AskForReviewEveryNthRun - 1 calls are refused and the next one shows the
		// prompt; for example, with 10 the calls for runs 1 to 9 return false and the tenth
		// returns true.
		for (int run = 1; run < Game.Director.ConfigurationManager.Config.AskForReviewEveryNthRun; run++)
			Assert.False(menu.ShowAskForReview());
		Assert.True(menu.ShowAskForReview());
		EngineLoop.Run(2);
		RatingView rating = Overlay<RatingView>();
		Assert.NotNull(rating);
		// The five-star answer opens a store URL with the expected prefix and closes the overlay.
		// The twelve calls after it must all be refused.
		TapNamed(rating, "Return0Button");
		EngineLoop.Run(3);
		Assert.Contains(Application.OpenedURLs, u => u.StartsWith("amzn://apps/android?p="));
		Assert.True(Game.GameMenu.OverlayViews.NoViewShown);
		for (int run = 0; run < 12; run++)
			Assert.False(menu.ShowAskForReview());
	}

	[Fact]
	public void TheBackKeyAsksToExitAndQuitsOnlyWhenConfirmed()
	{
		ToMainMenu();
		try
		{
			// With ConfirmExit false the exit question is declined, so Escape leaves the game
			// running. With it true, the same key ends in a quit request.
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Run(2);
			Assert.False(EngineLoop.QuitRequested);
			AndroidPluginManager.ConfirmExit = true;
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Run(2);
			Assert.True(EngineLoop.QuitRequested);
		}
		finally
		{
			AndroidPluginManager.ConfirmExit = false;
			EngineLoop.QuitRequested = false;
		}
		// After the flags are reset, two more frames must leave the game in the main menu.
		EngineLoop.Run(2);
		Assert.Equal(Game.State.MainMenu, Game.CurrentState);
	}

	[Fact]
	public void TheDeveloperToolsAreJoinedAsTheCodeJoinsThem()
	{
		ToMainMenu();
		WaitForCoinsVideo();
		TapNamed(Game.GameMenu.GetView<MainMenuView>(), "SettingsButton");
		SettingsView settings = Overlay<SettingsView>();
		// The settings screen keeps its developer button hidden, yet the developer menu view still
		// exists in the menu.
		Assert.False(settings.devButton.activeSelf);
		Assert.NotNull(Game.GameMenu.GetView<DeveloperMenuView>());
		Game.GameMenu.OverlayViews.ClearViews();
		try
		{
			DeveloperMenuView.ShowDeveloperHUD = true;
			Game.gameCamera.SetEnabled(true);
			Assert.True(Game.gameCamera.debugView.enabled);
			int shown = AmazonAds.Shown;
			// The AdTester component is driven directly by sending it the same message its coins
			// button would, and it must start a coins ad.
			GameObject tester = new GameObject("AdTester", typeof(AdTester));
			tester.SendMessage("CoinsClicked", default(UIEvent));
			Assert.True(EngineLoop.RunUntil(() => AmazonAds.Shown > shown, 100));
			EngineLoop.RunSeconds(AmazonAds.AdSeconds + 1f);
			UnityEngine.Object.Destroy(tester);
		}
		finally
		{
			DeveloperMenuView.ShowDeveloperHUD = false;
			Game.gameCamera.SetEnabled(false);
		}
	}
}
