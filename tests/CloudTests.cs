using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CloudTests : GameTest
{
	public CloudTests(GameFixture fixture) : base(fixture)
	{
	}

	private GameObject TournamentTab
	{
		get { return GameObject.Find("MainMenuView(Clone)/Tabs/TournamentFriends"); }
	}

	/// <summary>Logged in through the main menu's Facebook button, in a cloud week of its own, synced, no pop-up open.</summary>
	private void LoggedInInAFreshWeek()
	{
		ReenterMainMenu(5);
		// Login only happens when no valid user is held yet; otherwise the user already logged in
		// is kept.
		if (!Game.Director.CloudClient.HasValidUser)
		{
			Tap("MainMenuView(Clone)/FacebookLoginButton");
			EngineLoop.RunUntil(() => Game.Director.CloudClient.HasValidUser, 20000);
		}
		// Next's upper bound is exclusive, so the offset is between 10 and 9,999 whole weeks.
		CloudServer.TimeOffset = TimeSpan.FromDays(7 * new System.Random().Next(10, 10000));
		// Integer division of the elapsed ticks by the period length gives the server's current
		// period index; for example, 100.5 days since the epoch with a 7-day period gives 14.
		int week = (int)((DateTime.UtcNow + CloudServer.TimeOffset - DateTime.UnixEpoch).Ticks / CloudServer.PeriodLength.Ticks);
		// Waits until the game holds the tournament of that period and its league is either not
		// valid yet or of the same period.
		Sync(() => Game.Director.TournamentManager.ActiveTournament.TournamentId == week
			&& (!Game.Director.LeagueManager.ActiveLeague.IsValid || Game.Director.LeagueManager.ActiveLeague.PeriodId == week));
		ReenterMainMenu(5);
	}

	/// <summary>
	/// Asserts only when done is given and is not met within the limit; without it, the sync is
	/// only started and the loop runs on a fixed count.
	/// </summary>
	private void Sync(Func<bool> done = null)
	{
		Game.Director.SyncCloud(true);
		if (done != null)
		{
			Assert.True(EngineLoop.RunUntil(done, 20000), "cloud sync did not finish");
		}
		EngineLoop.Run(30);
	}

	private static void RunToEnd(IEnumerator routine)
	{
		Fibers.Fiber fiber = new Fibers.Fiber(routine, Fibers.FiberBucket.Manual);
		// The fiber is stepped each time RunUntil checks its condition, so the routine advances
		// with the engine loop until Step reports it has finished.
		Assert.True(EngineLoop.RunUntil(() => !fiber.Step(), 20000));
	}

	private string Rival(string name)
	{
		// The returned value is used as the rival's cloud id, as GetUserForCloudId(rival) below
		// shows.
		return StandInServers.Cloud.AddUser("fb-" + Guid.NewGuid().ToString("N"), name, FacebookClient.LocalUser.Id);
	}

	private void ShowTab(string button)
	{
		Tap("MainMenuView(Clone)/Tabs/BoardsTabButton");
		Tap("MainMenuView(Clone)/Tabs/" + button);
		EngineLoop.Run(5);
	}

	/// <summary>The ranked scoreboard rows shown (friends with a score this week), top first: "rank name score".</summary>
	private static string[] Rows(GameObject tab)
	{
		// Only rows under ScrollRoot with a visible rank label count; ordering by descending y
		// puts the top of the board first.
		return tab.GetComponentsInChildren<MainMenuScoreBoardItem>().Where(i => i.transform.parent.name == "ScrollRoot" && i.rankLabel.gameObject.activeSelf)
			.OrderByDescending(i => i.transform.localPosition.y).Select(i => i.rankLabel.text + " " + i.nameLabel.text + " " + i.scoreLabel.text).ToArray();
	}

	private TournamentEndedView WaitForEndedView()
	{
		EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is TournamentEndedView, 20000);
		return Assert.IsType<TournamentEndedView>(Game.GameMenu.OverlayViews.ActiveView);
	}

	private void ClaimEndedPrize()
	{
		Tap("TournamentEndedView(Clone)/ClaimButton");
		Tap("GearBoxView(Clone)/OpenButton");
		Tap("GearBoxView(Clone)/OpenButton");
		EngineLoop.Run(10);
	}

	[Fact]
	public void FriendsTournamentRanksTheScoresSentAndPaysThePlacementPrizeOnceWhenTheWeekEnds()
	{
		LoggedInInAFreshWeek();
		string rival = Rival("Rival Rider");
		StandInServers.Cloud.AddTournamentScore(rival, 5000);
		Game.Director.TournamentManager.SubmitScore(3000);
		// Waits until the manager marks the local score as sent, so the server holds both scores
		// before the sync.
		Assert.True(EngineLoop.RunUntil(() => Game.Director.TournamentManager.LocalScore.SubmittedToCloud, 20000));
		// Also waits until the client knows the rival's user by cloud id, not just the score
		// count.
		Sync(() => Game.Director.TournamentManager.ActiveTournament.Scores.Count == 2 && Game.Director.CloudClient.GetUserForCloudId(rival) != null);
		ShowTab("TournamentFriendsTabButton");
		// Rows show the rank, the first word of the name and the score with a thousands separator,
		// the higher score first.
		Assert.Equal(new[] { "1 Rival 5,000", "2 Local 3,000" }, Rows(TournamentTab));

		// One run is recorded so the check below can see the participation count go back to zero
		// when the week ends.
		Game.Director.UserSettings.TournamentParticipationRewards.MarkRun();
		// Moving the server clock one period on ends the tournament, and the next sync is expected
		// to open the ended view.
		CloudServer.TimeOffset += CloudServer.PeriodLength;
		Sync(() => Game.GameMenu.OverlayViews.ActiveView is TournamentEndedView);
		TournamentEndedView ended = WaitForEndedView();
		Assert.Equal("2", ended.placementLabel.text);
		Assert.True(ended.tournamentPivot.activeSelf);
		Assert.Equal(0, Game.Director.UserSettings.TournamentParticipationRewards.Runs);
		int coins = Currency.Coins;
		ClaimEndedPrize();
		// The second place is expected to pay 1,000 coins, counted after the claim and both taps
		// of the gear box's open button.
		Assert.Equal(coins + 1000, Currency.Coins);

		// Re-entering the menu, syncing, refreshing the last tournament and resuming the app must
		// neither show the ended view again nor pay the prize twice.
		ReenterMainMenu(5);
		Sync();
		RunToEnd(Game.Director.TournamentManager.UpdateLastTournamentCr());
		ActivityManager.OnResume();
		EngineLoop.Run(60);
		Assert.False(Game.GameMenu.OverlayViews.ActiveView is TournamentEndedView);
		Assert.Equal(coins + 1000, Currency.Coins);
	}

	[Fact]
	public void CloudLeagueRanksTheScoresSentAndPaysItsPrizeWhenTheWeekEnds()
	{
		LoggedInInAFreshWeek();
		string rival = Rival("League Rival");
		StandInServers.Cloud.AddLeagueScore(rival, 2000);
		Game.Director.LeagueManager.SubmitScore(800);
		Assert.True(EngineLoop.RunUntil(() => Game.Director.LeagueManager.LocalScore.SubmittedToCloud, 20000));
		Sync(() => Game.Director.LeagueManager.ActiveLeague.Scores.Count == 2);
		Assert.Equal(new[] { 2000, 800 }, Game.Director.LeagueManager.ActiveLeague.Scores.Select(s => s.Score));
		// The league expected for this player is Junior.
		Assert.Equal(LeagueManager.LeagueType.Junior, Game.Director.LeagueManager.ActiveLeague.LeagueType);

		CloudServer.TimeOffset += CloudServer.PeriodLength;
		Sync(() => Game.GameMenu.OverlayViews.ActiveView is TournamentEndedView);
		TournamentEndedView ended = WaitForEndedView();
		Assert.Equal("2", ended.placementLabel.text);
		Assert.True(ended.leaguePivot.activeSelf);
		int coins = Currency.Coins;
		ClaimEndedPrize();
		Assert.Equal(coins + 1000, Currency.Coins);
		RunToEnd(Game.Director.LeagueManager.UpdateLastLeagueCr());
		// Once the prize is claimed, refreshing the last league leaves it with no scores.
		Assert.Empty(Game.Director.LeagueManager.LastLeague.Scores);
	}

	[Fact]
	public void ParticipationRewardIsClaimedOnceAfterEnoughRuns()
	{
		LoggedInInAFreshWeek();
		ParticipationRewardManager rewards = Game.Director.UserSettings.TournamentParticipationRewards;
		// Reset and then three runs, so the reward for three runs is claimable; Single fails
		// unless exactly one item has RunCount 3.
		rewards.Reset();
		for (int i = 0; i < 3; i++)
		{
			rewards.MarkRun();
		}
		ShowTab("TournamentFriendsTabButton");
		ParticipationRewardItem item = TournamentTab.GetComponentsInChildren<ParticipationRewardItem>().Single(i => i.Reward.RunCount == 3);
		Assert.True(item.claimPivot.activeSelf);
		int coins = Currency.Coins;
		// The claim is sent as an OnClick message to the pivot rather than through Tap.
		item.claimPivot.SendMessage("OnClick");
		EngineLoop.Run(2);
		Tap("GearBoxView(Clone)/OpenButton");
		Tap("GearBoxView(Clone)/OpenButton");
		Assert.Equal(coins + 1000, Currency.Coins);
		Assert.False(item.claimPivot.activeSelf);
		Assert.False(rewards.IsThereAnythingThatNeedsClaiming());

		// One more run in a later menu visit must not bring back any claim nor change the coins.
		ReenterMainMenu(5);
		rewards.MarkRun();
		ShowTab("TournamentFriendsTabButton");
		Assert.DoesNotContain(TournamentTab.GetComponentsInChildren<ParticipationRewardItem>(), i => i.claimPivot.activeSelf);
		Assert.Equal(coins + 1000, Currency.Coins);
	}

	[Fact]
	public void ScoreMadeWhileTheCloudIsDownIsKeptAndSentOnTheNextSync()
	{
		LoggedInInAFreshWeek();
		TournamentManager tournament = Game.Director.TournamentManager;
		// With the server down, both routines are run to completion so their failures are already
		// handled before the checks.
		StandInServers.Cloud.Unavailable = true;
		tournament.SubmitScore(4200);
		RunToEnd(tournament.SubmitLocalScoreCr());
		RunToEnd(tournament.UpdateActiveTournamentCr());
		EngineLoop.Run(10);
		StandInServers.Cloud.Unavailable = false;
		// The score stays unsent but is kept as the active score and shown alone in first place.
		Assert.False(tournament.LocalScore.SubmittedToCloud);
		Assert.Equal(4200, tournament.GetActiveTournamentScore().Score);
		ShowTab("TournamentFriendsTabButton");
		Assert.Contains("1 Local 4,200", Rows(TournamentTab));

		// The next sync, with the server back, sends the score kept from before.
		Sync(() => tournament.LocalScore.SubmittedToCloud);
		Assert.True(tournament.LocalScore.SubmittedToCloud);
		string rival = Rival("Late Rival");
		// The rival is added only after the local score is sent, with 4,100, to rank below it.
		StandInServers.Cloud.AddTournamentScore(rival, 4100);
		Sync(() => tournament.ActiveTournament.Scores.Count == 2 && Game.Director.CloudClient.GetUserForCloudId(rival) != null);
		ShowTab("TournamentFriendsTabButton");
		Assert.Equal(new[] { "1 Local 4,200", "2 Late 4,100" }, Rows(TournamentTab));
	}

	[Fact]
	public void InviteFriendsSendsTheFacebookInviteRequest()
	{
		LoggedInInAFreshWeek();
		ShowTab("TournamentFriendsTabButton");
		// Clearing the sent list lets Single see only the request this tap makes.
		Game.Director.FacebookClient.Sent.Clear();
		Tap("MainMenuView(Clone)/Tabs/TournamentFriends/InviteFriendsButton");
		EngineLoop.Run(5);
		string request = Assert.Single(Game.Director.FacebookClient.Sent);
		Assert.StartsWith("request AppNonUsers Send", request);
		Assert.Contains(Game.Director.CloudClient.CachedMe.CloudId, request);
	}
}
