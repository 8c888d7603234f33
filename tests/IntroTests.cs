using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class IntroTests
{
	readonly GameFixture fixture;

	public IntroTests(GameFixture fixture)
	{
		this.fixture = fixture;
	}

	Game Game
	{
		get { return fixture.Game; }
	}

	[Fact]
	public void SkippingTheIntroReachesTheMainMenuBeforeTheFlyInEnds()
	{
		Game.CurrentState = Game.State.Intro;
		EngineLoop.Run(5);
		Assert.Equal(Game.State.Intro, Game.CurrentState);
		fixture.Tap("IntroView(Clone)/SkipButton");
		EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu, 30);
		Assert.Equal(Game.State.MainMenu, Game.CurrentState);
	}
}
