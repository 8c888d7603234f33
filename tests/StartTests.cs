using Xunit;

[Collection("Game")]
public class StartTests : GameTest
{
	public StartTests(GameFixture fixture) : base(fixture)
	{
	}

	[Fact]
	public void LoadingReachesIntroThenTheMainMenuWithAFreshProfile()
	{
		Assert.True(fixture.Loading == null);
		Assert.True(fixture.SawIntro);
		Assert.Equal(Game.State.MainMenu, fixture.Game.CurrentState);
		Assert.Equal(1000, fixture.FreshCoins);
		Assert.Equal(5, fixture.FreshDiamonds);
		Assert.True(fixture.FreshTutorial);
		Assert.Equal(new[] { "0", "8" }, fixture.FreshCharacters);
		Assert.Equal(new[] { "0", "14" }, fixture.FreshBoards);
	}
}
