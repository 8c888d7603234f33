/*
 * Covers the intro skip, the tutorial start, and the main menu's character and board carousels,
 * including the equip prompt raised when league or tournament mode does not suit the current
 * board. Most tests call ToMainMenu first, then tap buttons by their scene paths under the cloned
 * views and run frames so the carousels settle before labels and the profile are checked. Tests
 * that leave the menu for a run call ToMainMenu again at the end, so the next test starts from the
 * menu.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class IntroTests : GameTest
{
	public IntroTests(GameFixture fixture) : base(fixture)
	{
	}

	GameStateMainMenu MenuState
	{
		get { return Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu); }
	}

	/// <summary>The main menu of a profile past the tutorial, set up as Game.Load sets it up for one.</summary>
	void ToMainMenu()
	{
		// The managers are started only when leaving the tutorial. On a profile already past it, a
		// call only switches the state.
		if (Profile.TutorialActive)
		{
			Profile.TutorialActive = false;
			Game.Director.InitializeAdProviders();
			Game.Director.Initialize();
		}
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(10);
	}

	void FocusCharacter(string id)
	{
		Profile.Characters.Current = Profile.Characters.Entities.First(c => c.DefinitionID == id);
		MenuState.FocusCharacter(Profile.Characters.Current);
	}

	/// <summary>
	/// Thirty frames let the carousel finish moving before the caller reads its labels.
	/// </summary>
	void Browse(string button)
	{
		Tap("MainMenuView(Clone)/Characters/" + button);
		EngineLoop.Run(30);
	}

	void UseBoard(string id)
	{
		Profile.Boards.Current = Profile.Boards.Entities.First(b => b.DefinitionID == id);
	}

	void AnswerEquipView(string button)
	{
		// Waits up to 300 frames for the equip view. If a message box comes first, its first
		// button is tapped and the equip view is awaited after it. Either way, the equip view must
		// be the overlay before the given button is tapped.
		EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is EquipView || Game.GameMenu.OverlayViews.ActiveView is MessageBoxView, 300);
		if (Game.GameMenu.OverlayViews.ActiveView is MessageBoxView)
		{
			Tap("MessageBoxView(Clone)/Button0Button");
			EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is EquipView, 30);
		}
		Assert.IsType<EquipView>(Game.GameMenu.OverlayViews.ActiveView);
		Tap("EquipView(Clone)/" + button);
		EngineLoop.Run(10);
	}

	[Fact]
	public void SkippingTheIntroReachesTheMainMenuBeforeTheFlyInEnds()
	{
		// Setting the state to Intro replays the intro. It must still be in Intro after five
		// frames, so it is the skip button, not the intro's own end, that reaches MainMenu within
		// 30 frames.
		Game.CurrentState = Game.State.Intro;
		EngineLoop.Run(5);
		Assert.Equal(Game.State.Intro, Game.CurrentState);
		Tap("IntroView(Clone)/SkipButton");
		EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu, 30);
		Assert.Equal(Game.State.MainMenu, Game.CurrentState);
	}

	[Fact]
	public void StartingTheTutorialPlaysItsFirstLevel()
	{
		// With the tutorial on, entering the main menu shows the start-tutorial view instead of
		// the menu. The run then starts on the first module of the first pool of the first
		// tutorial level, and the closing ToMainMenu turns the tutorial off again.
		Profile.TutorialActive = true;
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.IsType<StartTutorialView>(Game.GameMenu.MainViews.ActiveView);
		Tap("StartTutorialView(Clone)/StartButton");
		EngineLoop.RunSeconds(1);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.True(Profile.TutorialActive);
		Assert.Equal(Game.Settings.TutorialLevels[0].pools[0].modules[0].module, Game.LevelSpawner.GameElementSpawner.CurrentModuleInfo.module.ID);
		ToMainMenu();
	}

	[Fact]
	public void BrowsingToAnOwnedCharacterMakesItCurrent()
	{
		ToMainMenu();
		// In the carousel order these tests use, Prev from character "8" reaches "0" and Next
		// reaches "7".
		FocusCharacter("8");
		Browse("PrevButton");
		Assert.Equal("0", Profile.Characters.Current.DefinitionID);
		Assert.Equal("MATT", Menu.characters.nameLabel.text);
		Assert.True(Menu.characters.playButton.activeSelf);
		Browse("NextButton");
		Assert.Equal("8", Profile.Characters.Current.DefinitionID);
		Assert.Equal("CHRISTY", Menu.characters.nameLabel.text);
	}

	[Fact]
	public void BrowsingToACharacterNotOwnedShowsItButKeepsTheCurrentOne()
	{
		ToMainMenu();
		FocusCharacter("8");
		Browse("NextButton");
		// Character "7" is shown and selected in the menu state, but the profile's current
		// character stays "8" and its play button is hidden.
		Assert.Equal("7", MenuState.SelectedCharacter.ID);
		Assert.Equal("ROCKY", Menu.characters.nameLabel.text);
		Assert.Equal("8", Profile.Characters.Current.DefinitionID);
		Assert.False(Menu.characters.playButton.activeSelf);
	}

	[Fact]
	public void TheCharacterChosenInTheMenuStartsTheRunWithItsGameAnimations()
	{
		ToMainMenu();
		FocusCharacter("8");
		// Game animations are loaded for "8" while it is focused. After browsing to "0" and
		// playing, the active character must be "0" with its own game animations loaded.
		MenuState.EnsureGameAnimationsLoadedForActiveCharacter();
		Browse("PrevButton");
		Tap("MainMenuView(Clone)/PlayButton");
		EngineLoop.Run(5);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		AnimationPlayer player = MenuState.ActiveCharacter.Character.SkinModel.animationPlayer;
		Assert.Equal("0", MenuState.ActiveCharacter.Character.ID);
		Assert.NotEmpty(player.database.GameAnimationDatabase.animations);
		ToMainMenu();
	}

	[Fact]
	public void LeagueWithASkateboardAsksForTheScooterAndEquippingItFocusesTheCarouselOnIt()
	{
		ToMainMenu();
		// With board "0", the league button raises the prompt. Equipping switches to board "14",
		// opens the Boards tab and sets league mode, all without leaving the main menu.
		UseBoard("0");
		Tap("MainMenuView(Clone)/PlayButton/LeagueButton");
		AnswerEquipView("EquipButton");
		Assert.Equal(Game.State.MainMenu, Game.CurrentState);
		Assert.Equal("Boards", Menu.tabs.SelectedTabName);
		Assert.Equal("14", Profile.Boards.Current.DefinitionID);
		Assert.Equal("KICK SCOOTER", Menu.boards.nameLabel.text);
		Assert.True(Menu.playButton.leagueMode.enabled);
	}

	[Fact]
	public void TournamentWithAScooterAsksForASkateboardAndClosingKeepsTheScooter()
	{
		ToMainMenu();
		UseBoard("14");
		Tap("MainMenuView(Clone)/PlayButton/TournamentButton");
		// Closing the prompt keeps board "14". The second attempt equips board "0" and sets
		// tournament mode.
		AnswerEquipView("CloseButton");
		Assert.Equal(Game.State.MainMenu, Game.CurrentState);
		Assert.Equal("14", Profile.Boards.Current.DefinitionID);
		Tap("MainMenuView(Clone)/PlayButton/TournamentButton");
		AnswerEquipView("EquipButton");
		Assert.Equal("0", Profile.Boards.Current.DefinitionID);
		Assert.True(Menu.playButton.tournamentMode.enabled);
	}

	[Fact]
	public void TheCarouselShowsABoardNotOwnedButKeepsTheCurrentOneAndFocusesAnEquippedOne()
	{
		ToMainMenu();
		UseBoard("14");
		Menu.tabs.ShowTab("Boards");
		EngineLoop.Run(5);
		// Scrolling down shows a board not owned: the label changes, but the current board stays
		// "14" and play is hidden. Scrolling back up shows play again.
		Tap("MainMenuView(Clone)/Boards/ScrollList/DownButton");
		EngineLoop.Run(60);
		Assert.Equal("SOCIAL BLAST", Menu.boards.nameLabel.text);
		Assert.Equal("14", Profile.Boards.Current.DefinitionID);
		Assert.False(Menu.boards.playButton.activeSelf);
		Tap("MainMenuView(Clone)/Boards/ScrollList/UpButton");
		EngineLoop.Run(60);
		Assert.Equal("KICK SCOOTER", Menu.boards.nameLabel.text);
		Assert.True(Menu.boards.playButton.activeSelf);
		Tap("MainMenuView(Clone)/PlayButton/TournamentButton");
		// Equipping from the tournament prompt moves the carousel to board "0", and the later
		// touch must not scroll it away.
		AnswerEquipView("EquipButton");
		EngineLoop.Run(60);
		Assert.Equal("0", Profile.Boards.Current.DefinitionID);
		Assert.Equal("STARTER", Menu.boards.nameLabel.text);
		TouchPanel();
		Assert.Equal("STARTER", Menu.boards.nameLabel.text);
	}

	/// <summary>A finger put on the carousel, moved a little and lifted: the buttons' scroll target is dropped.</summary>
	void TouchPanel()
	{
		GameObject panel = GameObject.Find("MainMenuView(Clone)/Boards/ScrollList/Panel");
		Input.SetMouse(new Vector3(10, 10, 0));
		EngineLoop.Run(1);
		panel.SendMessage("OnPress", true);
		// The finger moves 5% of the screen width, for example 40 pixels on an 800-pixel-wide
		// screen. It is then released at its starting point.
		Input.SetMouse(new Vector3(10, 10 + Screen.width * 0.05f, 0));
		EngineLoop.Run(1);
		panel.SendMessage("OnDrag", new Vector2(0, Screen.width * 0.05f));
		EngineLoop.Run(2);
		panel.SendMessage("OnReleaseAtPos", new Vector2(10, 10));
		EngineLoop.Run(60);
	}
}
