/*
 * Plays runs with simulated key presses and frame steps and checks jumping, pausing, paid
 * continues, the game-over tally and the tournament views that follow. With the diamonds set to 0,
 * the continue offer that Die returns leads on to game over. There, NextShown clears each reward
 * popup until the next button appears. PlayToGameOverAndWaitFor and FinishGameOver chain these
 * steps for tests that need several runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class RunTests : GameTest
{
	public RunTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>
	/// Steps up to the given number of frames. Each frame it presses every visible mission claim
	/// button, plus the rank-up view's ClaimButton or the gear box's OpenButton when those views
	/// are active. It stops once the state is GameOver and the next button is shown.
	/// </summary>
	bool NextShown(GameOverView view, int frames)
	{
		return EngineLoop.RunUntil(() =>
		{
			foreach (MissionItem row in view.GetComponentsInChildren<MissionItem>())
				if (row.ClaimButton.gameObject.activeInHierarchy)
					row.ClaimButton.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			foreach (View v in new View[] { Game.GameMenu.GetView<CharacterRankUpView>(), Game.GameMenu.GetView<GearBoxView>() })
				if (v.gameObject.activeInHierarchy)
					v.transform.Find(v is GearBoxView ? "OpenButton" : "ClaimButton").gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return Game.CurrentState == Game.State.GameOver && view.nextButton.activeSelf;
		}, frames);
	}

	/// <summary>Skates on without a jump into the level's next hole, and waits for the continue offer.</summary>
	ContinueView Die()
	{
		// The offer is looked up again after the wait because RunUntil only reports whether it
		// appeared.
		Assert.True(EngineLoop.RunUntil(() => Overlay<ContinueView>() != null, 3000));
		return Overlay<ContinueView>();
	}

	/// <summary>
	/// Presses jump every half second of game time while grounded, so 15 seconds makes 30 checks.
	/// Presses are skipped in mid-air, so this never triggers a double jump.
	/// </summary>
	void RunAndJump(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.5f)
		{
			if (Game.Player.controller.isGrounded)
				Input.PressKey(KeyCode.Space);
			EngineLoop.RunSeconds(0.5f);
		}
	}

	[Fact]
	public void PlaySkatesTheModulesJumpsGrindsAndCollectsCoinsOnTheInGameLabels()
	{
		var events = new HashSet<GameEventType>();
		// Records each event type fired during the run; the set ignores repeats, so the final
		// check only needs each type to occur once.
		Game.Director.GameEventManager.OnEvent += (m, e, a, abs) => events.Add(e);
		StartRun();
		Assert.True(Game.Player.controller.isGrounded);
		float startX = Game.Player.transform.position.x;

		// The first press from the ground lifts the runner above 0.3 within six frames; the
		// second, pressed in the air, must raise DoubleJump.
		Input.PressKey(KeyCode.Space);
		EngineLoop.Run(6);
		Assert.True(Game.Player.transform.position.y > 0.3f);
		Input.PressKey(KeyCode.Space);
		EngineLoop.Run(2);
		Assert.Contains(GameEventType.DoubleJump, events);
		EngineLoop.RunUntil(() => Game.Player.controller.isGrounded, 200);
		RunAndJump(15f);

		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.False(Game.Player.IsDead);
		Assert.True(Game.Player.transform.position.x > startX + 40f);
		Assert.True(Game.Session.Coins > 0);
		Assert.True(Game.Session.GrindScore > 0);
		InGameView view = Game.GameMenu.GetView<InGameView>();
		// Twenty frames let the labels catch up with the display values before they are compared
		// as formatted numbers.
		EngineLoop.Run(20);
		Assert.Equal(Language.FormatNumber(Game.Session.ScoreDisplayValue), view.scoreLabel.text);
		Assert.Equal(Language.FormatNumber(Game.Session.SkateDistanceDisplayValue), view.distanceLabel.text);
		Assert.True(Game.Session.ScoreDisplayValue >= Game.Session.Coins);
		foreach (GameEventType e in new[] { GameEventType.GameStarted, GameEventType.Jump, GameEventType.MeterSkated, GameEventType.PickupCoin, GameEventType.GrindMeters, GameEventType.Grind, GameEventType.GetScore })
			Assert.Contains(e, events);
	}

	[Fact]
	public void PauseButtonAndApplicationPauseStopTheRunUntilBackToGameCountsDown()
	{
		StartRun();
		InGameView inGame = Game.GameMenu.GetView<InGameView>();
		Tap(inGame, "PauseButton");
		PauseMenuView pause = Overlay<PauseMenuView>();
		Assert.NotNull(pause);
		Assert.True(Game.Paused);
		// While paused, the runner's x stays exactly the same over 30 frames.
		float x = Game.Player.transform.position.x;
		EngineLoop.Run(30);
		Assert.Equal(x, Game.Player.transform.position.x);

		// Closing the pause menu starts a countdown view; the game stays paused through it, for at
		// most 200 frames.
		Tap(pause, "CloseButton");
		Assert.NotNull(Overlay<BackToGameView>());
		Assert.True(Game.Paused);
		Assert.True(EngineLoop.RunUntil(() => !Game.Paused, 200));
		EngineLoop.Run(10);
		Assert.True(Game.Player.transform.position.x > x);

		// An application pause during play opens the same pause menu as the button.
		EngineLoop.SendApplicationPause(true);
		EngineLoop.Run(2);
		Assert.NotNull(Overlay<PauseMenuView>());
		Assert.True(Game.Paused);
		Tap(Overlay<PauseMenuView>(), "CloseButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.Paused, 200));
		Assert.Equal(Game.State.Playing, Game.CurrentState);
	}

	[Fact]
	public void ContinuingSpendsDoublingDiamondsAndRevivesUntilTheDiamondsRunOut()
	{
		StartRun();
		// Three diamonds cover two continues: price 1 leaves 2, and price 2 leaves 0. The third
		// offer at 4 cannot be paid, so the diamonds stay 0, the run goes to game over and
		// ContinuesUsed stays 2.
		Profile.Currency.Diamonds = 3;
		ContinueView offer = Die();
		Assert.Equal("1", offer.priceLabel.text);
		Tap(offer, "ContinueButton", 10);
		Assert.Equal(2, Profile.Currency.Diamonds);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.False(Game.Player.IsDead);
		Assert.Equal(1, Game.Session.ContinuesUsed);

		offer = Die();
		Assert.Equal("2", offer.priceLabel.text);
		Tap(offer, "ContinueButton", 10);
		Assert.Equal(0, Profile.Currency.Diamonds);
		Assert.False(Game.Player.IsDead);

		offer = Die();
		Assert.Equal("4", offer.priceLabel.text);
		Tap(offer, "ContinueButton", 10);
		Assert.Equal(0, Profile.Currency.Diamonds);
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.GameOver, 300));
		Assert.Equal(2, Game.Session.ContinuesUsed);
	}

	[Fact]
	public void GameOverTalliesTheBonusesCreditsCoinsSavesTheHighScoreAndStatsThenNextGoesToTheMenu()
	{
		StartRun();
		int missionProgress = MissionProgress();
		RunAndJump(8f);
		// No diamonds and no VIP keep a continue from being paid and the VIP bonus out of the
		// sums. Resetting HiScore to 0 means this run's final score must be stored as the new
		// best.
		Profile.Currency.Diamonds = 0;
		Profile.vip.EnableVip = false;
		int coins = Profile.Currency.Coins;
		int runs = Profile.Stats.TotalRuns;
		TactilePlayerPrefs.SetInt("HiScore", 0);
		Die();
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.GameOver, 600));
		GameOverView view = Game.GameMenu.GetView<GameOverView>();
		Assert.True(NextShown(view, 900));

		GameSession session = Game.Session;
		Assert.True(session.Coins > 0);
		int rank = Profile.Characters.Current.GetRank(Game.Director.rankDatabase).rank + 1;
		BoardDefinition board = Profile.Boards.Current.Definition;
		Assert.Equal(BoardDatabase.BoardModifierType.Score, board.boardType.ModifierType);
		float boardBonus = Profile.Boards.GetModifierValueOfType(Game, board);
		// For example, a Score of 1000, rank plus one of 2 and a board bonus of 10 give ceil(1000
		// + 2000 * ScoreMultiplierPerRank + 100). The board must use a score modifier for this sum
		// to hold.
		int expected = Mathf.CeilToInt(session.Score + session.Score * rank * GameOverView.ScoreMultiplierPerRank + session.Score * boardBonus * 0.01f);
		Assert.Equal(expected, session.FinalScoreAfterGameOverView);
		Assert.Equal(Language.FormatNumber(expected), view.scoreLabel.text);
		Assert.Equal(coins + session.Coins, Profile.Currency.Coins);
		Assert.Equal(expected, TactilePlayerPrefs.GetInt("HiScore", 0));
		Assert.Equal(runs + 1, Profile.Stats.TotalRuns);
		Assert.True(MissionProgress() > missionProgress);

		Tap(view.nextButton);
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu && Game.GameMenu.MainViews.ActiveView is MainMenuView, 300));
	}

	[Fact]
	public void VipAddsThirtyPercentOfTheBaseScoreAndCoinsAtGameOver()
	{
		StartRun();
		RunAndJump(8f);
		Profile.Currency.Diamonds = 0;
		Profile.vip.EnableVip = true;
		int coins = Profile.Currency.Coins;
		Die();
		GameOverView view = Game.GameMenu.GetView<GameOverView>();
		Assert.True(NextShown(view, 1500));
		// VIP is switched off right after the tally, so later tests in the collection see it off.
		Profile.vip.EnableVip = false;
		GameSession session = Game.Session;
		int rank = Profile.Characters.Current.GetRank(Game.Director.rankDatabase).rank + 1;
		float boardBonus = Profile.Boards.GetModifierValueOfType(Game, Profile.Boards.Current.Definition);
		// VIP adds 0.3 of the base score to the same factors, and 30% of the run's coins, rounded
		// up, on top of them. For example, 25 coins earn ceil(7.5) = 8 more, 33 in all.
		Assert.Equal(Mathf.CeilToInt(session.Score * (1f + rank * GameOverView.ScoreMultiplierPerRank + boardBonus * 0.01f + 0.3f)), session.FinalScoreAfterGameOverView);
		Assert.Equal(coins + session.Coins + Mathf.CeilToInt(session.Coins * 0.3f), Profile.Currency.Coins);
		Tap(view.nextButton);
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu, 300));
	}

	[Fact]
	public void BeatingAFriendShowsBeatFriendsViewAndBeatingOwnBestShowsNewHighScoreView()
	{
		// Two cloud users are added, the friend with the local user's id as its third argument,
		// and the local user starts with a tournament score of 2.
		string friend = StandInServers.Cloud.AddUser("fb-run-friend", "Run Friend", FacebookClient.LocalUser.Id);
		string me = StandInServers.Cloud.AddUser(FacebookClient.LocalUser.Id, FacebookClient.LocalUser.Name);
		StandInServers.Cloud.AddTournamentScore(me, 2);
		AtMainMenu();
		LoginPrizeView.PersistedLoginPriceReceived = true;
		// The login fiber is stepped by hand each frame until it ends or the user counts as logged
		// in and registered. It is then terminated.
		Fibers.Fiber login = new Fibers.Fiber(FacebookUtils.EnsureLoggedInAndUserRegistered(Game, Game.Director.FacebookClient, Game.Director.CloudClient), Fibers.FiberBucket.Manual);
		Assert.True(EngineLoop.RunUntil(() => !login.Step() || FacebookUtils.IsLoggedInAndUserRegistered(Game.Director.FacebookClient, Game.Director.CloudClient), 600));
		login.Terminate();
		Game.Director.SyncCloud(true);
		Assert.True(EngineLoop.RunUntil(() => Game.Director.TournamentManager.GetActiveTournamentScore() != null, 600));
		int mine = Game.Director.TournamentManager.GetActiveTournamentScore().Score;
		// The friend is put one point ahead of the synced score, so a run passing mine + 1 beats
		// the friend.
		StandInServers.Cloud.AddTournamentScore(friend, mine + 1);
		Game.Director.SyncCloud(true);
		Assert.True(EngineLoop.RunUntil(() => Game.Director.TournamentManager.GetActiveTournamentScore(friend) != null, 600));

		BeatFriendsView beat = PlayToGameOverAndWaitFor<BeatFriendsView>(mine + 1);
		// Name and score labels are read in hierarchy order, alternating, with the own row before
		// the friend's.
		string[] expected = { "Local", mine.ToString(), "Run", (mine + 1).ToString() };
		Assert.Equal(expected, beat.GetComponentsInChildren<UILabel>(true).Where(l => l.name == "nameLabel" || l.name == "scoreLabel").Select(l => l.text));
		Tap(beat, "CloseButton", 30);
		FinishGameOver();

		// The best score is read again after the first run, and a second run beating it must show
		// NewHighScoreView.
		int best = Game.Director.TournamentManager.GetActiveTournamentScore().Score;
		NewHighScoreView high = PlayToGameOverAndWaitFor<NewHighScoreView>(best);
		Assert.True(Game.Session.FinalScoreAfterGameOverView > best);
		Tap(high, "CloseButton", 30);
		FinishGameOver();
		LogOut();
	}

	T PlayToGameOverAndWaitFor<T>(int scoreToBeat) where T : View
	{
		StartRun();
		// The run continues for up to 3600 frames until the score passes the target; zero diamonds
		// then make the continue offer lead to game over.
		Assert.True(SkateUntil(() => Game.Session.Score > scoreToBeat, 3600));
		Profile.Currency.Diamonds = 0;
		Die();
		Assert.True(EngineLoop.RunUntil(() => Overlay<T>() != null, 1500));
		return Overlay<T>();
	}

	void FinishGameOver()
	{
		GameOverView view = Game.GameMenu.GetView<GameOverView>();
		Assert.True(NextShown(view, 900));
		Tap(view.nextButton);
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.MainMenu, 300));
	}

	/// <summary>
	/// Sums the progress of the current character's active missions, so any single mission
	/// advancing raises the total.
	/// </summary>
	int MissionProgress()
	{
		int sum = 0;
		foreach (Mission m in Profile.Characters.Current.Missions.ActiveMissions)
			sum += m.Progress;
		return sum;
	}
}
