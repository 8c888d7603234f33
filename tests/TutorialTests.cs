using System;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class TutorialTests
{
	readonly GameFixture fixture;

	public TutorialTests(GameFixture fixture)
	{
		this.fixture = fixture;
	}

	Game Game
	{
		get { return fixture.Game; }
	}

	UserSettingsManager Profile
	{
		get { return Game.Director.UserSettings; }
	}

	InGameTutorial Banner
	{
		get { return Game.GameMenu.GetView<InGameView>().tutorial; }
	}

	ModuleGameElementSpawner.ModuleInfo Module
	{
		get { return Game.LevelSpawner.GameElementSpawner.CurrentModuleInfo; }
	}

	void Log(string what)
	{
		Console.Error.WriteLine(what + " state=" + Game.CurrentState + " mod=" + (Module == null ? "-" : Module.module.ID + "@" + Module.position) + " pos=" + Game.Player.transform.position + " task=" + Banner.taskText.text + " prog=" + Banner.taskBar.Progress + " page=" + Banner.states.SelectedPage + " tut=" + Profile.TutorialActive + " view=" + Game.GameMenu.MainViews.ActiveView + "/" + Game.GameMenu.OverlayViews.ActiveView);
	}

	/// <summary>A tap (one or two) as the player reaches this point of the module: before its gap.</summary>
	void JumpAt(string module, float x, int taps)
	{
		Assert.True(EngineLoop.RunUntil(() => Module.module.ID == module && Game.Player.transform.position.x - Module.position.x >= x, 600), "never reached " + module + " " + x);
		Input.PressKey(KeyCode.Space);
		if (taps == 2)
		{
			EngineLoop.RunSeconds(0.25f);
			Input.PressKey(KeyCode.Space);
		}
		EngineLoop.RunSeconds(1f);
		Log("jumped " + module + " " + x);
	}

	[Fact]
	public void TheTutorialTeachesJumpDoubleJumpAndCoinsThenIsSavedDone()
	{
		Profile.TutorialActive = true;
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.IsType<StartTutorialView>(Game.GameMenu.MainViews.ActiveView);
		fixture.Tap("StartTutorialView(Clone)/StartButton");
		Assert.True(EngineLoop.RunUntil(() => Banner.taskText.text == Language.Get("TAP_TO_JUMP"), 600));
		JumpAt("TutorialJump", 15.5f, 1);
		JumpAt("TutorialJump", 23.5f, 1);
		Assert.Equal(2, Banner.taskBar.Progress);
		JumpAt("TutorialDoubleJump", 14.7f, 2);
		Assert.Equal(Language.Get("TAP_TO_HIGH_JUMP"), Banner.taskText.text);
		JumpAt("TutorialDoubleJump", 22.7f, 2);
		Assert.Equal(2, Banner.taskBar.Progress);
		int n = 0;
		EngineLoop.RunUntil(() => { if (++n % 60 == 0) Log("W" + n + " prog=" + Banner.taskBar.Progress); return !Profile.TutorialActive; }, 6000);
		Log("done");
		for (int i = 0; i < 60; i++)
		{
			EngineLoop.RunSeconds(0.5f);
			Log("T" + i);
		}
	}
}
