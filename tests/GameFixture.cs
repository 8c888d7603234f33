using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the game once, as the start program does, on a fresh data folder.</summary>
public class GameFixture : IDisposable
{
	public LoadingView Loading;
	public Game Game;
	public bool SawIntro;
	public int FreshCoins, FreshDiamonds;
	public bool FreshTutorial;
	public List<string> FreshCharacters, FreshBoards;

	public GameFixture()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "skate-tests-" + Guid.NewGuid().ToString("N")));
		StandInServers.StartAll();
		// Push windows come after a minute of wall-clock time; only the push test turns them on.
		StandInServers.Game.GamePushData = new Hashtable();
		Loading = Program.Boot();
		EngineLoop.RunUntil(() =>
		{
			if (Game == null)
				Game = UnityEngine.Object.FindObjectOfType<Game>();
			if (Game != null && Loading == null && Game.CurrentState == Game.State.Intro)
				SawIntro = true;
			return SawIntro && Game.CurrentState == Game.State.MainMenu;
		}, 3000);
		UserSettingsManager profile = Game.Director.UserSettings;
		FreshCoins = profile.Currency.Coins;
		FreshDiamonds = profile.Currency.Diamonds;
		FreshTutorial = profile.TutorialActive;
		FreshCharacters = profile.Characters.Entities.Select(c => c.DefinitionID).ToList();
		FreshBoards = profile.Boards.Entities.Select(b => b.DefinitionID).ToList();
	}

	public void Dispose()
	{
		StandInServers.StopAll();
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

/// <summary>What the game tests share: the loaded game, its profile and menus, and the steps that reach them.</summary>
public abstract class GameTest
{
	protected readonly GameFixture fixture;

	protected GameTest(GameFixture fixture)
	{
		this.fixture = fixture;
	}

	protected Game Game
	{
		get { return fixture.Game; }
	}

	protected UserSettingsManager Profile
	{
		get { return Game.Director.UserSettings; }
	}

	protected CurrencyManager Currency
	{
		get { return Profile.Currency; }
	}

	protected MainMenuView Menu
	{
		get { return Game.GameMenu.GetView<MainMenuView>(); }
	}

	protected T Overlay<T>() where T : View
	{
		return Game.GameMenu.OverlayViews.ActiveView as T;
	}

	protected static UserSettingsManager Saved()
	{
		bool ok;
		return UserSettingsManager.Load(out ok);
	}

	protected void Wallet(int coins, int diamonds)
	{
		Currency.Coins = coins;
		Currency.Diamonds = diamonds;
	}

	/// <summary>The click NGUI would deliver to this button, then some frames.</summary>
	protected static void Tap(GameObject button, int frames = 2)
	{
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(frames);
	}

	protected static void Tap(string path)
	{
		GameObject target = GameObject.Find(path);
		Assert.True(target != null, "no object " + path);
		Tap(target);
	}

	protected static void Tap(Component parent, string path, int frames = 2)
	{
		Transform target = parent.transform.Find(path);
		Assert.True(target != null, "no object " + path);
		Tap(target.gameObject, frames);
	}

	/// <summary>A tap on a button that must be on screen.</summary>
	protected static void TapShown(GameObject button, int frames = 10)
	{
		Assert.True(button != null && button.activeInHierarchy, (button != null ? button.name : "button") + " hidden");
		Tap(button, frames);
	}

	protected static void TapShown(Component parent, string path, int frames = 10)
	{
		TapShown(parent.transform.Find(path).gameObject, frames);
	}

	/// <summary>The stand-in has no logout: drop the session, the cloud user and the board a login grants, so later tests see a player who never logged in.</summary>
	protected void LogOut()
	{
		typeof(FacebookClient).GetField("permissions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Game.Director.FacebookClient, null);
		PlayerPrefs.DeleteKey((string)typeof(FacebookClient).GetField("PREFS_PERMISSIONS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
		Game.Director.CloudClient.ClearCachedAndPersistedUserData();
		Profile.Boards.Entities.Remove(Profile.Boards.GetEntityFromDefinition(Game.Director.boardDatabase.GetBoardFromName("Social Blast")));
	}

	/// <summary>The main menu past the tutorial, entered only if not shown, no pop-up open, then some frames.</summary>
	protected void AtMainMenu(int frames = 2, bool initialize = false)
	{
		Profile.TutorialActive = false;
		if (initialize)
			Game.Director.Initialize();
		Game.Director.InitializeAdProviders();
		if (!(Game.GameMenu.MainViews.ActiveView is MainMenuView) || Game.CurrentState != Game.State.MainMenu)
		{
			Game.Director.Initialize();
			Game.CurrentState = Game.State.MainMenu;
			Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.MainViews.ActiveView is MainMenuView, 300));
		}
		Game.GameMenu.OverlayViews.ClearViews();
		EngineLoop.Run(frames);
	}

	/// <summary>The main menu entered again as after the first run: tutorial done, the post-tutorial managers up, pop-ups closed one by one.</summary>
	protected void ReenterMainMenu(int popFrames)
	{
		Profile.TutorialActive = false;
		Game.Director.InitializeAdProviders();
		Game.Director.Initialize();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(10);
		while (Game.GameMenu.OverlayViews.ActiveView != null)
		{
			Game.GameMenu.OverlayViews.PopView();
			EngineLoop.Run(popFrames);
		}
	}

	/// <summary>The main menu view shown once the game reached the menu, without the post-tutorial managers.</summary>
	protected void ShowMainMenuView()
	{
		EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu, 600);
		if (!Menu.gameObject.activeInHierarchy)
		{
			Profile.TutorialActive = false;
			Game.Director.InitializeAdProviders();
			Game.GameMenu.MainViews.ShowView<MainMenuView>().Show(false);
			EngineLoop.Run(10);
		}
	}

	/// <summary>The main menu tab holding this page.</summary>
	protected void ShowTab(Component page)
	{
		MainMenuTabs tabs = Menu.tabs;
		int index = Array.FindIndex(tabs.tabs, t => t.tab != null && Holds(t.tab.transform, page.transform));
		Assert.True(index >= 0, "no tab holds " + page.name);
		tabs.SelectedTab = index;
		EngineLoop.Run(10);
		Assert.True(page.gameObject.activeInHierarchy);
	}

	static bool Holds(Transform parent, Transform child)
	{
		for (; child != null; child = child.parent)
			if (child == parent)
				return true;
		return false;
	}

	/// <summary>A handler of a menu script called as its button would, then some frames.</summary>
	protected static void Call(Component target, string handler)
	{
		target.gameObject.SendMessage(handler, default(UIEvent));
		EngineLoop.Run(10);
	}

	/// <summary>The characters tab browsed to this character.</summary>
	protected void SelectCharacter(string id)
	{
		ShowTab(Menu.characters);
		GameStateMainMenu state = Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		for (int i = 0; i < 12 && state.SelectedCharacter.ID != id; i++)
		{
			Call(Menu.characters, "NextClicked");
			EngineLoop.RunSeconds(1f);
		}
		Assert.Equal(id, state.SelectedCharacter.ID);
	}

	/// <summary>Play from the main menu with the first character and board and no boosts, through the chopper reveal and the boost selection, until the player skates.</summary>
	protected void StartRun()
	{
		AtMainMenu();
		Profile.Characters.Current = Profile.Characters.Entities.First(c => c.DefinitionID == "0");
		Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).FocusCharacter(Profile.Characters.Current);
		Profile.Boards.Current = Profile.Boards.Entities.First(b => b.DefinitionID == "0");
		foreach (Boost boost in Profile.Boosts.Entities)
			boost.IsActivated = false;
		EngineLoop.Run(2);
		Tap(Menu.playButton.gameObject);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.MainViews.ActiveView is InGameView && !Game.InBoostSelectionMode && Game.Session.SkateDistance > 8f, 900));
	}

	/// <summary>Play from the main menu with no boost chosen yet, up to the boost selection.</summary>
	protected void ToBoostSelection()
	{
		AtMainMenu(0, true);
		foreach (Boost boost in Profile.Boosts.Entities)
			boost.IsActivated = false;
		Tap(Menu, "PlayButton");
		Assert.True(EngineLoop.RunUntil(() => Game.InBoostSelectionMode, 600));
	}

	/// <summary>The boost selection closed with Go, into the run.</summary>
	protected void Go()
	{
		Tap(Game.GameMenu.GetView<BoostView>(), "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
	}

	/// <summary>Skates on as a player would until done: a jump where the ground ahead ends or an enemy is close ahead, a second one when falling over the hole or the enemy.</summary>
	protected bool SkateUntil(Func<bool> done, int frames)
	{
		float lastY = 0f;
		return EngineLoop.RunUntil(() =>
		{
			Vector3 p = Game.Player.transform.position;
			bool enemy = EnemyAhead(1.4f) != null;
			if (Game.Player.controller.isGrounded ? !Ground(p.x + 1f) || enemy : p.y < lastY && (p.y < 0.5f && !Ground(p.x + 0.5f) || enemy))
				Input.PressKey(KeyCode.Space);
			lastY = p.y;
			return done();
		}, frames);
	}

	/// <summary>The first spawned enemy in front of the player, no further ahead than within.</summary>
	protected GameElementTraits EnemyAhead(float within)
	{
		float x = Game.Player.transform.position.x;
		return Game.LevelSpawner.GameElementSpawner.SpawnedElements.ToList().FirstOrDefault(e => e is IEnemy && e.transform.position.x > x && e.transform.position.x < x + within);
	}

	static bool Ground(float x)
	{
		return Physics.Linecast(new Vector3(x, 0.1f, 0f), new Vector3(x, -0.5f, 0f));
	}
}
