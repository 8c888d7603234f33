/*
 * Plays the in-game tutorial with simulated space-key taps timed by the player's position inside
 * each tutorial module, checking the banner text and task progress along the way. One test
 * completes the tutorial and checks that completion is saved and the award shown. The other misses
 * a jump and checks that the step restarts with its count reset. StartTutorial must run first,
 * JumpAt drives play, and ToMainMenu restores the menu.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TutorialTests : GameTest
{
	public TutorialTests(GameFixture fixture) : base(fixture)
	{
	}

	InGameTutorial Banner
	{
		get { return Game.GameMenu.GetView<InGameView>().tutorial; }
	}

	/// <summary>
	/// The position of the current module is the origin for the offsets given to JumpAt.
	/// </summary>
	ModuleGameElementSpawner.ModuleInfo Module
	{
		get { return Game.LevelSpawner.GameElementSpawner.CurrentModuleInfo; }
	}

	/// <summary>A tap (one or two) as the player reaches this point of the module: before its gap.</summary>
	void JumpAt(string module, float x, int taps)
	{
		// Waits up to 600 loop steps until the player is at least x past the start of the named
		// module, failing with a message that names both.
		Assert.True(EngineLoop.RunUntil(() => Module.module.ID == module && Game.Player.transform.position.x - Module.position.x >= x, 600), "never reached " + module + " " + x);
		Input.PressKey(KeyCode.Space);
		// A second tap 0.25 s later makes a double jump. The final second lets the jump play out
		// before the caller checks anything.
		if (taps == 2)
		{
			EngineLoop.RunSeconds(0.25f);
			Input.PressKey(KeyCode.Space);
		}
		EngineLoop.RunSeconds(1f);
	}

	/// <summary>A profile with the tutorial on, at the view the main menu shows it, then Start.</summary>
	void StartTutorial()
	{
		Profile.TutorialActive = true;
		// Forcing the main menu state with the tutorial flag on makes the menu show
		// StartTutorialView instead of the normal menu.
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.IsType<StartTutorialView>(Game.GameMenu.MainViews.ActiveView);
		Tap("StartTutorialView(Clone)/StartButton");
		Assert.True(EngineLoop.RunUntil(() => Banner.taskText.text == Language.Get("TAP_TO_JUMP"), 600));
	}

	/// <summary>Back to the menu past the tutorial, with what the game over starts for such a profile.</summary>
	void ToMainMenu()
	{
		// Reinitializes the ad providers and the director before returning to the menu, so later
		// tests in the shared game find the main menu active.
		Game.Director.InitializeAdProviders();
		Game.Director.Initialize();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(10);
		Assert.IsType<MainMenuView>(Game.GameMenu.MainViews.ActiveView);
	}

	[Fact]
	public void TheTutorialTeachesJumpDoubleJumpAndCoinsThenIsSavedDone()
	{
		StartTutorial();
		JumpAt("TutorialJump", 15.5f, 1);
		JumpAt("TutorialJump", 23.5f, 1);
		// Two successful jumps fill the step's progress and show "GREAT".
		Assert.True(Banner.taskBar.Progress >= 2);
		Assert.Equal(Language.Get("GREAT"), Banner.succeedText.text);
		JumpAt("TutorialDoubleJump", 14.7f, 2);
		Assert.Equal(Language.Get("TAP_TO_HIGH_JUMP"), Banner.taskText.text);
		JumpAt("TutorialDoubleJump", 22.7f, 2);
		Assert.True(Banner.taskBar.Progress >= 2);
		Assert.Equal(Language.Get("NICE"), Banner.succeedText.text);
		Assert.True(EngineLoop.RunUntil(() => Banner.taskText.text == string.Format(Language.Get("COLLECT_COINS"), 3), 300));
		// Waits up to 3000 loop steps for the coin step to finish and clear the tutorial flag.
		Assert.True(EngineLoop.RunUntil(() => !Profile.TutorialActive, 3000));
		Assert.Equal(Language.Get("GREAT_JOB"), Banner.succeedText.text);
		Assert.True(Profile.Characters.Current.Missions.Enabled);
		// Loads the settings from storage to confirm that completion was persisted, not only set
		// in memory.
		Assert.False(UserSettingsManager.Load(out bool loaded).TutorialActive);
		Assert.IsType<GetAwardView>(Game.GameMenu.OverlayViews.ActiveView);
		Assert.Equal(new[] { "1", "Shield" }, Overlay<GetAwardView>().GetComponentsInChildren<UILabel>().Select(l => l.text));
		Tap("GetAwardView(Clone)/GetButton");
		EngineLoop.RunSeconds(2);
		// Taking the award resumes normal play with the banner hidden.
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.False(Banner.gameObject.activeSelf);
		ToMainMenu();
	}

	[Fact]
	public void FallingInTheTutorialRetriesTheStepWithItsCountReset()
	{
		StartTutorial();
		JumpAt("TutorialJump", 15.5f, 1);
		Assert.True(Banner.taskBar.Progress >= 1);
		// No jump is made at the second gap, so the player falls and the banner switches to its
		// failure page.
		Assert.True(EngineLoop.RunUntil(() => Banner.states.SelectedPage == 1, 600));
		Assert.Equal(Language.Get("TRY_AGAIN"), Banner.failText.text);
		Assert.Equal(0, Banner.taskBar.Progress);
		Assert.Equal("TutorialJump", Module.module.ID);
		Assert.True(Profile.TutorialActive);
		// The tutorial was not finished, so its flags are set by hand before returning to the
		// menu.
		Profile.TutorialActive = false;
		Profile.Characters.Current.Missions.Enabled = true;
		ToMainMenu();
	}
}
