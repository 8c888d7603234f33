/*
 * Checks the startup state recorded by the shared fixture: loading finished, the intro was seen,
 * and the fresh profile's currency, tutorial flag and starting items are as listed. It also checks
 * the main menu's best-score label and how often a logged-out player is asked to log in.
 */
using UnityEngine;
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

	[Fact]
	public void TheMainMenuShowsTheBestScoreAndNagsALoggedOutPlayerEveryNthVisit()
	{
		AtMainMenu();
		if (Game.Director.FacebookClient.IsSessionValid)
			LogOut();
		// Raising the best score by 4321 ensures a new value. Toggling the menu off and on
		// refreshes its label, which uses invariant grouping, so 12345 shows as "12,345".
		int best = Profile.Stats.BestScore + 4321;
		Profile.Stats.RunCompleted(best, 10, 0);
		Menu.gameObject.SetActive(false);
		Menu.gameObject.SetActive(true);
		Assert.Equal(best.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture), Menu.highestScore.GetComponent<UILabel>().text);

		Configuration config = Game.Director.ConfigurationManager.Config;
		// Clears the nag history and sets the run count to two below the interval. By the asserts,
		// the first call does not nag, the second shows LoginNagView, and the third does not.
		PlayerPrefs.DeleteKey("FacebookLoginNagManagerAskCount");
		PlayerPrefs.DeleteKey("FacebookLoginNagManagerLastAskTime");
		PlayerPrefs.SetInt("FacebookLoginNagManagerRunsCount", config.LoginNagEveryNthRun - 2);
		Assert.False(Menu.ShowNagScreen());
		Assert.Null(Overlay<LoginNagView>());
		Assert.True(Menu.ShowNagScreen());
		Assert.NotNull(Overlay<LoginNagView>());
		Assert.False(Menu.ShowNagScreen());
		Game.GameMenu.OverlayViews.ClearViews();
	}
}
