using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class InRunTests
{
	readonly GameFixture fixture;
	readonly ITestOutputHelper output;

	public InRunTests(GameFixture fixture, ITestOutputHelper output)
	{
		this.fixture = fixture;
		this.output = output;
	}

	Game Game { get { return fixture.Game; } }
	UserSettingsManager Profile { get { return Game.Director.UserSettings; } }

	void Tap(Component view, string path)
	{
		Transform target = view.transform.Find(path);
		Assert.True(target != null, "no object " + path);
		target.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(2);
	}

	void StartRun()
	{
		if (Game.CurrentState != Game.State.MainMenu)
		{
			Game.CurrentState = Game.State.MainMenu;
			EngineLoop.Run(5);
		}
		Profile.TutorialActive = false;
		Game.CurrentState = Game.State.Playing;
		Assert.True(EngineLoop.RunUntil(() => Game.InBoostSelectionMode, 600));
	}

	int Saved(string boostId)
	{
		bool ok;
		return UserSettingsManager.Load(out ok).Boosts.Entities.First(b => b.DefinitionID == boostId).Amount;
	}

	[Fact]
	public void ChosenBoostsAreSpentSavedAndStartInTheRun()
	{
		foreach (Boost boost in Profile.Boosts.Entities)
		{
			boost.Amount = 2;
			boost.IsActivated = false;
		}
		StartRun();
		BoostView view = Game.GameMenu.GetView<BoostView>();
		Tap(view, "BoostMenu/Headstart");
		Tap(view, "BoostMenu/Shield");
		Assert.Equal("2", view.transform.Find("BoostMenu/Headstart/Amount").GetComponent<UILabel>().text);
		Tap(view, "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
		Assert.Equal(1, Saved("headstart"));
		Assert.Equal(1, Saved("shield"));
		Assert.Equal(2, Saved("finalblast"));
		Assert.NotNull(Game.Player.GetActiveBoost<HeadStart>());
		Assert.NotNull(Game.Player.GetActiveBoost<ShieldBoost>());
		Assert.Null(Game.Player.GetActiveBoost<FinalBlast>());
		EngineLoop.RunSeconds(1f);
		Assert.True(Game.MovementMultiplier > 2f);
		output.WriteLine("mm " + Game.MovementMultiplier + " pos " + Game.Player.transform.position);
	}
}
