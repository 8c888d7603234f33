using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class DailyTests
{
	private readonly GameFixture fixture;
	private readonly ITestOutputHelper output;

	public DailyTests(GameFixture fixture, ITestOutputHelper output)
	{
		this.fixture = fixture;
		this.output = output;
		GameServer.TimeOffset = TimeSpan.Zero;
	}

	private Game Game
	{
		get { return fixture.Game; }
	}

	private CurrencyManager Currency
	{
		get { return Game.Director.UserSettings.Currency; }
	}

	private MainMenuView MainMenu
	{
		get { return Game.GameMenu.GetView<MainMenuView>(); }
	}

	/// <summary>The main menu as after the first run: tutorial done, the post-tutorial managers up, no pop-up left open.</summary>
	private void ToMainMenu()
	{
		Game.Director.UserSettings.TutorialActive = false;
		Game.Director.InitializeAdProviders();
		Game.Director.Initialize();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(10);
		while (Game.GameMenu.OverlayViews.ActiveView != null)
		{
			Game.GameMenu.OverlayViews.PopView();
			EngineLoop.Run(2);
		}
	}

	private static void Click(GameObject button)
	{
		Assert.True(button != null && button.activeInHierarchy, "button not shown");
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(2);
	}

	private static void Click(Component parent, string path)
	{
		Transform t = parent.transform.Find(path);
		Assert.True(t != null, "no " + path);
		Click(t.gameObject);
	}

	private void LogIn()
	{
		fixture.Tap("MainMenuView(Clone)/FacebookLoginButton");
		EngineLoop.RunUntil(() => Game.Director.CloudClient.HasValidUser, 600);
		EngineLoop.Run(5);
	}

	[Fact]
	public void FacebookLoginRegistersTheUserAndGivesTheFirstLoginPrizeOnce()
	{
		ToMainMenu();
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
			Assert.Equal(diamonds + 10, Currency.Diamonds);
		}
		ToMainMenu();
		diamonds = Currency.Diamonds;
		fixture.Tap("MainMenuView(Clone)/SettingsButton");
		Click(Game.GameMenu.GetView<SettingsView>(), "FacebookLoginButton");
		EngineLoop.Run(30);
		Assert.Equal(diamonds, Currency.Diamonds);
		Assert.False(Game.GameMenu.GetView<LoginPrizeView>().gameObject.activeInHierarchy);
	}

	[Fact]
	public void LoginBonusComesOnALaterDayOnly()
	{
		ToMainMenu();
		LogIn();
		ToMainMenu();
		int diamonds = Currency.Diamonds;
		ActivityManager.OnResume();
		EngineLoop.Run(5);
		Assert.Equal(diamonds, Currency.Diamonds);

		TactilePlayerPrefs.SetInt("DailyLoginManagerDayID", DateHelper.GetDayID() - 1);
		typeof(GameDirector).GetField("dailyLoginManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.Director, new DailyLoginManager());
		ActivityManager.OnResume();
		EngineLoop.Run(5);
		DailyLoginBonusView bonus = Game.GameMenu.GetView<DailyLoginBonusView>();
		Assert.True(bonus.gameObject.activeInHierarchy);
		Assert.Equal("1", bonus.amount.text);
		Assert.Equal(diamonds + 1, Currency.Diamonds);
		Click(bonus, "CloseButton");

		ActivityManager.OnResume();
		EngineLoop.Run(5);
		Assert.Equal(diamonds + 1, Currency.Diamonds);
	}

	private DailyEventTab ShowDailyEventTab()
	{
		ToMainMenu();
		fixture.Tap("MainMenuView(Clone)/Tabs/DailyEventTabButton");
		EngineLoop.Run(5);
		return MainMenu.tabs.GetTab<Instantiator2>() == null ? null : MainMenu.tabs.tabs[6].tab.GetComponent<Instantiator2>().GetInstanceAs<DailyEventTab>();
	}

	private SignInView OpenSignIn(out int today)
	{
		DailyEventTab tab = ShowDailyEventTab();
		Click(tab, "signInButton");
		SignInView view = Game.GameMenu.GetView<SignInView>();
		today = ((int)GameServer.Now.DayOfWeek + 6) % 7;
		int day = today;
		EngineLoop.RunUntil(() => view.gameObject.activeInHierarchy && (view.signItem[day].checkObj.activeSelf || view.signItem[day].signBtn.activeSelf), 600);
		return view;
	}

	[Fact]
	public void WeeklySignInGivesTodaysRewardAndAMissedDayForTwoDiamonds()
	{
		WeekSignData week = Game.Director.UserSettings.signData;
		week.SignTimes = new List<int>();
		week.LastSignTime = 0;
		GameServer.TimeOffset = DateTime.Now.DayOfWeek == DayOfWeek.Monday ? TimeSpan.FromDays(1) : TimeSpan.Zero;
		int today;
		SignInView view = OpenSignIn(out today);
		SignItem item = view.signItem[today];
		SignData award = WeekSignData.signAwards[today];
		int coins = Currency.Coins;
		int boosts = Game.Director.UserSettings.Boosts.GetAmountFromShopItem(award.itemType);
		Click(item.signBtn);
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
		Currency.Diamonds = 1;
		PlatformAlertView.AnswerOther = true;
		Click(missed.reSignBtn);
		EngineLoop.Run(10);
		Assert.True(missed.reSignBtn.activeSelf);
		Assert.Equal(1, Currency.Diamonds);
		Currency.Diamonds = 5;
		coins = Currency.Coins;
		Click(missed.reSignBtn);
		EngineLoop.Run(10);
		PlatformAlertView.AnswerOther = false;
		Assert.Equal(3, Currency.Diamonds);
		Assert.Equal(coins + WeekSignData.signAwards[0].itemNum, Currency.Coins);
		Assert.True(missed.checkObj.activeSelf);
		GameServer.TimeOffset = TimeSpan.Zero;
	}

	[Fact]
	public void DailyEventMissionsAreTrackedAndItsPrizeClaimedOnce()
	{
		DailyEventTab tab = ShowDailyEventTab();
		DailyEventManager daily = Game.Director.UserSettings.DailyEvent;
		Assert.False(daily.PrizeClaimed);
		Assert.Equal(new[] { "1", "2", "3" }, daily.Missions.ActiveMissions.Select(m => m.ID));
		Game.Director.GameEventManager.FireEvent(GameEventType.Jump, 4);
		Assert.Equal("4/10", daily.Missions.ActiveMissions[0].FormattedProgress);
		Assert.False(tab.claimButton.activeInHierarchy);

		Game.Director.GameEventManager.FireEvent(GameEventType.Jump, 6);
		Game.Director.GameEventManager.FireEvent(GameEventType.PickupCoin, 100);
		Game.Director.GameEventManager.FireEvent(GameEventType.MeterSkated, 500);
		Assert.True(daily.IsCompleted);
		tab = ShowDailyEventTab();
		Assert.True(tab.claimButton.activeInHierarchy);
		int coins = Currency.Coins;
		Click(tab.claimButton);
		GearBoxView box = Game.GameMenu.GetView<GearBoxView>();
		Click(box, "OpenButton");
		Assert.Equal(coins + 500, Currency.Coins);
		Click(box, "OpenButton");
		EngineLoop.Run(10);
		Assert.True(daily.PrizeClaimed);
		Assert.True(tab.claimedPivot.activeInHierarchy);
		Assert.False(tab.claimButton.activeInHierarchy);
	}
}
