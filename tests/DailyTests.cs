/*
 * Tests the game's daily features end to end: login prizes, the daily login bonus, weekly sign-in,
 * daily event missions, server activity awards and the daily league. Each test drives the loaded
 * game by tapping menu objects and running engine frames. It moves server time through
 * GameServer.TimeOffset to reach chosen days and hours. Sign-in state is written straight into the
 * profile's WeekSignData before the view opens, and activities and league scores are seeded
 * through StandInServers.Game. All tests share one loaded game, so they read balances first and
 * assert on differences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class DailyTests : GameTest
{
	public DailyTests(GameFixture fixture) : base(fixture)
	{
		// xUnit builds a new instance for each test, so every test starts from real time even if
		// an earlier one failed before resetting the offset.
		GameServer.TimeOffset = TimeSpan.Zero;
	}

	private void LogIn()
	{
		Tap("MainMenuView(Clone)/FacebookLoginButton");
		// Waits up to 600 frames for the cloud user, then gives the menu five more frames.
		EngineLoop.RunUntil(() => Game.Director.CloudClient.HasValidUser, 600);
		EngineLoop.Run(5);
	}

	[Fact]
	public void FacebookLoginRegistersTheUserAndGivesTheFirstLoginPrizeOnce()
	{
		ReenterMainMenu(2);
		// The session can persist from an earlier test, so the prize view and the 10 diamonds are
		// checked only when this is the first login.
		bool firstLogin = !Game.Director.FacebookClient.IsSessionValid;
		int diamonds = Currency.Diamonds;
		LogIn();
		Assert.True(Game.Director.FacebookClient.IsSessionValid);
		Assert.True(Game.Director.CloudClient.HasValidUser);
		Assert.True(LoginPrizeView.PersistedLoginPriceReceived);
		if (firstLogin)
		{
			LoginPrizeView prize = Game.GameMenu.GetView<LoginPrizeView>();
			Assert.True(prize.gameObject.activeInHierarchy);
			Assert.Equal("10 | Diamonds", Texts(prize));
			Assert.Equal(diamonds + 10, Currency.Diamonds);
		}
		// A second login from the settings view must leave diamonds unchanged and not show the
		// prize view again.
		ReenterMainMenu(2);
		diamonds = Currency.Diamonds;
		Tap("MainMenuView(Clone)/SettingsButton");
		TapShown(Game.GameMenu.GetView<SettingsView>(), "FacebookLoginButton", 2);
		EngineLoop.Run(30);
		Assert.Equal(diamonds, Currency.Diamonds);
		Assert.False(Game.GameMenu.GetView<LoginPrizeView>().gameObject.activeInHierarchy);
	}

	[Fact]
	public void LoginBonusComesOnALaterDayOnly()
	{
		ReenterMainMenu(2);
		LogIn();
		ReenterMainMenu(2);
		int diamonds = Currency.Diamonds;
		// A resume on the same day must not pay the bonus.
		ActivityManager.OnResume();
		EngineLoop.Run(5);
		Assert.Equal(diamonds, Currency.Diamonds);

		// Moving the stored day ID back one day and swapping in a fresh manager makes the next
		// resume count as a later day. The bonus then shows "1" and adds one diamond.
		TactilePlayerPrefs.SetInt("DailyLoginManagerDayID", DateHelper.GetDayID() - 1);
		typeof(GameDirector).GetField("dailyLoginManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.Director, new DailyLoginManager());
		ActivityManager.OnResume();
		EngineLoop.Run(5);
		DailyLoginBonusView bonus = Game.GameMenu.GetView<DailyLoginBonusView>();
		Assert.True(bonus.gameObject.activeInHierarchy);
		Assert.Equal("1", bonus.amount.text);
		Assert.Equal(diamonds + 1, Currency.Diamonds);
		TapShown(bonus, "CloseButton", 2);

		// A third resume after the bonus was taken pays nothing more.
		ActivityManager.OnResume();
		EngineLoop.Run(5);
		Assert.Equal(diamonds + 1, Currency.Diamonds);
	}

	private DailyEventTab ShowDailyEventTab()
	{
		ReenterMainMenu(2);
		Tap("MainMenuView(Clone)/Tabs/DailyEventTabButton");
		EngineLoop.Run(5);
		// The daily event page is the instantiated content of the seventh main menu tab.
		return Menu.tabs.tabs[6].tab.GetComponent<Instantiator2>().GetInstanceAs<DailyEventTab>();
	}

	/// <summary>A local time as the sign-in data stores it: whole seconds since the epoch in local time.</summary>
	private static int SignTime(DateTime time)
	{
		// Seconds between the given time and 1970-01-01 converted to local time, truncated to an
		// int.
		return (int)(time - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalSeconds;
	}

	private SignInView OpenSignIn(out int today)
	{
		DailyEventTab tab = ShowDailyEventTab();
		TapShown(tab, "signInButton", 2);
		SignInView view = Game.GameMenu.GetView<SignInView>();
		// Maps DayOfWeek to a Monday-first index: Monday (1) gives 0 and Sunday (0) gives (0+6)%7
		// = 6.
		today = ((int)GameServer.Now.DayOfWeek + 6) % 7;
		// An out parameter cannot be used inside a lambda, so the index is copied to a local
		// first.
		int day = today;
		// The view counts as loaded once today's item shows either its check mark or its sign
		// button.
		EngineLoop.RunUntil(() => view.gameObject.activeInHierarchy && (view.signItem[day].checkObj.activeSelf || view.signItem[day].signBtn.activeSelf), 600);
		return view;
	}

	[Fact]
	public void WeeklySignInGivesTodaysRewardAndAMissedDayForTwoDiamonds()
	{
		WeekSignData week = Game.Director.UserSettings.signData;
		week.SignTimes = new List<int>();
		week.LastSignTime = 0;
		// On a Monday, server time moves one day ahead so that today is index 1. This keeps index
		// 0 as a missed day for the re-sign part.
		GameServer.TimeOffset = DateTime.Now.DayOfWeek == DayOfWeek.Monday ? TimeSpan.FromDays(1) : TimeSpan.Zero;
		int today;
		SignInView view = OpenSignIn(out today);
		SignItem item = view.signItem[today];
		SignData award = WeekSignData.signAwards[today];
		int coins = Currency.Coins;
		int boosts = Game.Director.UserSettings.Boosts.GetAmountFromShopItem(award.itemType);
		TapShown(item.signBtn, 2);
		EngineLoop.Run(5);
		Assert.True(item.checkObj.activeSelf);
		Assert.False(item.signBtn.activeSelf);
		if (award.itemType == ShopItemType.BuyCoins)
		{
			Assert.Equal(coins + award.itemNum, Currency.Coins);
		}
		else
		{
			Assert.Equal(boosts + award.itemNum, Game.Director.UserSettings.Boosts.GetAmountFromShopItem(award.itemType));
		}

		SignItem missed = view.signItem[0];
		Assert.True(missed.reSignBtn.activeSelf);
		// With one diamond the re-sign must not go through. With five it costs two (5 to 3) and
		// pays day 0's coins.
		Currency.Diamonds = 1;
		PlatformAlertView.AnswerOther = true;
		TapShown(missed.reSignBtn, 2);
		EngineLoop.Run(10);
		Assert.True(missed.reSignBtn.activeSelf);
		Assert.Equal(1, Currency.Diamonds);
		Currency.Diamonds = 5;
		coins = Currency.Coins;
		TapShown(missed.reSignBtn, 2);
		EngineLoop.Run(10);
		PlatformAlertView.AnswerOther = false;
		Assert.Equal(3, Currency.Diamonds);
		Assert.Equal(coins + WeekSignData.signAwards[0].itemNum, Currency.Coins);
		Assert.True(missed.checkObj.activeSelf);
		// Reset here as well as in the constructor, so later steps in this run see real time.
		GameServer.TimeOffset = TimeSpan.Zero;
	}

	[Fact]
	public void AWeekSignedOnItsSundayGivesTheFullWeekBonusAndSavesIt()
	{
		WeekSignData week = Game.Director.UserSettings.signData;
		// Moves server time to the coming Sunday. From Wednesday (3) that is (7-3)%7 = 4 days, and
		// on a Sunday it is 0.
		GameServer.TimeOffset = TimeSpan.FromDays((7 - (int)DateTime.Now.DayOfWeek) % 7);
		DateTime sunday = GameServer.Now;
		// i = 1..6 gives sunday-6 through sunday-1, which marks Monday to Saturday as signed.
		week.SignTimes = Enumerable.Range(1, 6).Select(i => SignTime(sunday.AddDays(i - 7))).ToList();
		week.LastSignTime = SignTime(sunday.AddDays(-1));
		week.IsFullSignGet = false;
		int today;
		SignInView view = OpenSignIn(out today);
		Assert.Equal(6, today);
		Assert.All(view.signItem.Take(6), item => Assert.True(item.checkObj.activeSelf));
		// The full-week item at index 7 stays unavailable until Sunday itself is signed.
		Assert.False(view.signItem[7].signBtn.activeSelf);
		TapShown(view.signItem[6].signBtn, 2);
		EngineLoop.Run(5);
		int diamonds = Currency.Diamonds;
		TapShown(view.signItem[7].signBtn, 2);
		EngineLoop.Run(5);
		Assert.Equal(diamonds + WeekSignData.signAwards[7].itemNum, Currency.Diamonds);
		// The bonus must also be in the profile as loaded back from storage.
		Assert.Equal(diamonds + WeekSignData.signAwards[7].itemNum, Saved().Currency.Diamonds);
		Assert.True(view.signItem[7].checkObj.activeSelf);
		GameServer.TimeOffset = TimeSpan.Zero;
		TapShown(view, "CloseButton");
	}

	[Fact]
	public void AWeekSignedUpToLateSundayStartsAfreshJustAfterMidnight()
	{
		WeekSignData week = Game.Director.UserSettings.signData;
		// Next Monday at 00:30. From Wednesday, (3+6)%7 = 2, so it moves 7-2 = 5 days ahead. On a
		// Monday the result is 0, so it moves a whole week.
		DateTime monday = DateTime.Today.AddDays(7 - ((int)DateTime.Today.DayOfWeek + 6) % 7).AddMinutes(30);
		GameServer.TimeOffset = monday - DateTime.Now;
		// i = 1..7 gives monday-7 through monday-1, the full previous week. The last sign time is
		// 23:30 that Sunday.
		week.SignTimes = Enumerable.Range(1, 7).Select(i => SignTime(monday.AddDays(i - 8))).ToList();
		week.LastSignTime = SignTime(monday.AddHours(-1));
		week.IsFullSignGet = true;
		int today;
		SignInView view = OpenSignIn(out today);
		Assert.Equal(0, today);
		// The new week opens with Monday signable and the week bonus not yet taken.
		Assert.True(view.signItem[0].signBtn.activeSelf);
		Assert.False(view.signItem[7].checkObj.activeSelf);
		GameServer.TimeOffset = TimeSpan.Zero;
		TapShown(view, "CloseButton");
	}

	[Fact]
	public void DailyEventMissionsAreTrackedAndItsPrizeClaimedOnce()
	{
		DailyEventTab tab = ShowDailyEventTab();
		DailyEventManager daily = Game.Director.UserSettings.DailyEvent;
		Assert.False(daily.PrizeClaimed);
		Assert.Equal(new[] { "1", "2", "3" }, daily.Missions.ActiveMissions.Select(m => m.ID));
		Mission jumps = daily.Missions.ActiveMissions[0];
		// Mission state can persist from earlier tests, so these steps only check what still
		// applies.
		if (!daily.IsCompleted)
		{
			Assert.False(tab.claimButton.activeInHierarchy);
		}
		if (!jumps.IsComplete)
		{
			int before = jumps.Progress;
			Game.Director.GameEventManager.FireEvent(GameEventType.Jump, 1);
			Assert.Equal(before + 1, jumps.Progress);
		}

		// These event counts are expected to complete all three missions whatever progress came
		// before.
		Game.Director.GameEventManager.FireEvent(GameEventType.Jump, 10);
		Game.Director.GameEventManager.FireEvent(GameEventType.PickupCoin, 100);
		Game.Director.GameEventManager.FireEvent(GameEventType.MeterSkated, 500);
		Assert.True(daily.IsCompleted);
		tab = ShowDailyEventTab();
		Assert.True(tab.claimButton.activeInHierarchy);
		int coins = Currency.Coins;
		TapShown(tab.claimButton, 2);
		GearBoxView box = Game.GameMenu.GetView<GearBoxView>();
		// The first Open tap is expected to pay 500 coins. The second, with frames after it,
		// leaves the prize marked claimed.
		TapShown(box, "OpenButton", 2);
		Assert.Equal(coins + 500, Currency.Coins);
		TapShown(box, "OpenButton", 2);
		EngineLoop.Run(10);
		Assert.True(daily.PrizeClaimed);
		Assert.True(tab.claimedPivot.activeInHierarchy);
		Assert.False(tab.claimButton.activeInHierarchy);
	}

	private static Hashtable Table(params object[] pairs)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			table[pairs[i]] = pairs[i + 1];
		}
		return table;
	}

	[Fact]
	public void ServerActivityAwardCreditsCoinsAndDiamondsOnceProgressReachesIt()
	{
		ReenterMainMenu(2);
		// A unique id keeps this activity apart from any others the server already holds.
		string id = "score-" + Guid.NewGuid().ToString("N");
		ArrayList details = new ArrayList { Table("awardType", 4, "number", 300), Table("awardType", 5, "number", 2), Table("awardType", 1, "number", 7) };
		StandInServers.Game.AddActivity(Table("activityId", id, "name", id, "content", "Score 1000", "startTime", DateTime.Now.AddDays(-1), "endTime", DateTime.Now.AddDays(1),
			"settlementType", 1, "startHour", 0, "endHour", 23, "type", GameActivity.ScoreStack,
			"awards", new ArrayList { Table("awardId", "a1", "condition", 1000, "number", 100, "desc", "1000", "awardDetails", details),
				Table("awardId", "a2", "condition", 1000, "number", 1, "desc", "first", "awardDetails", details) }));
		GameActivityManager activities = Game.Director.gameActivityManager;
		Tap("MainMenuView(Clone)/Tabs/ActivityViewTabButton");
		Tap("MainMenuView(Clone)/Tabs/DailyEventTabButton");
		EngineLoop.RunUntil(() => activities.activityInfos.ToList().Any(a => a.aId == id), 600);
		int index = activities.activityInfos.ToList().FindIndex(a => a.aId == id);
		ActivityAward award = activities.activityInfos[index].awards[0];
		// At 500 of the 1000 condition the award status stays 2. After 1500 more it is expected to
		// reach 3.
		activities.addProgress(GameActivity.ScoreStack, 500);
		EngineLoop.RunUntil(() => activities.activityInfos[index].curProgress == 500, 600);
		Assert.Equal(2, award.status);
		activities.addProgress(GameActivity.ScoreStack, 1500);
		EngineLoop.RunUntil(() => award.status == 3, 600);

		Tap("MainMenuView(Clone)/Tabs/ActivityViewTabButton");
		ActivityView view = Menu.activity;
		// The activity's button sits one place after its index in the activity list.
		TapShown(view.buttonClone.buttonList[index + 1], 2);
		Transform item = view.tab.transform.Find("ActivityAwardItem_" + index + "_0");
		GameObject button = item.GetComponent<ActivityAwardItem>().awardButton;
		int coins = Currency.Coins;
		int diamonds = Currency.Diamonds;
		// While the server is unavailable the claim must end in an alert and change neither coins
		// nor status.
		StandInServers.Game.Unavailable = true;
		PlatformAlertView.Shown.Clear();
		TapShown(button, 2);
		EngineLoop.RunUntil(() => PlatformAlertView.Shown.Count > 0, 600);
		StandInServers.Game.Unavailable = false;
		Assert.Equal(coins, Currency.Coins);
		Assert.Equal(3, award.status);

		// Another player takes the only "first" award after the list was fetched: the server refuses this one.
		Assert.True(new WWW(StandInServers.Game.Url + "/receiveAward.do?aId=" + id + "&awardId=a2&uId=rival").isDone);
		TapShown(view.tab.transform.Find("ActivityAwardItem_" + index + "_1").GetComponent<ActivityAwardItem>().awardButton, 2);
		EngineLoop.Run(30);
		Assert.Equal(coins, Currency.Coins);
		// The refused claim leaves the second award at status 3 and pays nothing.
		Assert.Equal(3, activities.activityInfos[index].awards[1].status);

		TapShown(button, 2);
		EngineLoop.RunUntil(() => award.status == 4, 600);
		// A successful claim sets status 4 and is expected to add 300 coins and 2 diamonds.
		Assert.Equal(coins + 300, Currency.Coins);
		Assert.Equal(diamonds + 2, Currency.Diamonds);
		Assert.Equal("已领取", button.GetComponent<ActivityGetButtons>().getButtonTitle.text);
		// Tapping a claimed award again must not pay twice.
		TapShown(button, 2);
		EngineLoop.Run(30);
		Assert.Equal(coins + 300, Currency.Coins);
	}

	private static string Texts(Component view)
	{
		// Joins the non-empty texts of the child labels with " | " in hierarchy order, for example
		// "10 | Diamonds".
		return string.Join(" | ", view.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.text));
	}

	private View WaitForOverlay<T>() where T : View
	{
		// If the overlay never appears in 600 frames, the type assertion below fails.
		EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is T, 600);
		View view = Game.GameMenu.OverlayViews.ActiveView;
		Assert.IsType<T>(view);
		return view;
	}

	[Fact]
	public void DailyLeagueOpensByServerTimeRanksTheScoresSentAndPaysItsAwardOnce()
	{
		ReenterMainMenu(2);
		// A random day 200 to 299 days ahead. Each step sets its hour by offsetting server time
		// from now.
		DateTime day = DateTime.Today.AddDays(200 + new System.Random().Next(100));
		GameServer.TimeOffset = day.AddHours(7) - DateTime.Now;
		Tap("MainMenuView(Clone)/PlayButton/LeagueButton");
		// At 07:00 the league must refuse with a message box, while at 12:00 it opens the equip
		// view.
		Assert.Contains("联赛未开启", Texts(WaitForOverlay<MessageBoxView>()));
		ReenterMainMenu(2);

		GameServer.TimeOffset = day.AddHours(12) - DateTime.Now;
		Tap("MainMenuView(Clone)/PlayButton/LeagueButton");
		WaitForOverlay<EquipView>();
		ReenterMainMenu(2);

		Tap("MainMenuView(Clone)/Tabs/LeagueTabButton");
		EngineLoop.RunUntil(() => League.isLeagueOpen, 600);
		// A rival at 3000 above the player's 2000 puts the player second, with the rival first in
		// the list.
		StandInServers.Game.AddLeagueScore("rival", 3000);
		League.sendNewScore(2000);
		EngineLoop.Run(30);
		League.getRank();
		EngineLoop.RunUntil(() => League.userRank == "2", 600);
		Assert.Equal("rival", League.name[0]);
		Assert.Equal("2000", League.score[1]);

		// At 23:00 the award becomes receivable. Re-entering the menu afterwards must show it as
		// taken and pay no more diamonds.
		GameServer.TimeOffset = day.AddHours(23) - DateTime.Now;
		Tap("MainMenuView(Clone)/Tabs/DailyEventTabButton");
		Tap("MainMenuView(Clone)/Tabs/LeagueTabButton");
		EngineLoop.RunUntil(() => League.canReceive, 600);
		int diamonds = Currency.Diamonds;
		Tap("MainMenuView(Clone)/League/getButton");
		Assert.Contains("钥匙3", Texts(WaitForOverlay<MessageBoxView>()));
		Assert.Equal(diamonds + 3, Currency.Diamonds);
		ReenterMainMenu(2);
		Tap("MainMenuView(Clone)/Tabs/DailyEventTabButton");
		Tap("MainMenuView(Clone)/Tabs/LeagueTabButton");
		EngineLoop.Run(60);
		Assert.False(League.canReceive);
		Tap("MainMenuView(Clone)/League/getButton");
		EngineLoop.Run(60);
		Assert.Equal(diamonds + 3, Currency.Diamonds);
		GameServer.TimeOffset = TimeSpan.Zero;
	}
}
