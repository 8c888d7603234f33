using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MoneyTests
{
	readonly GameFixture fixture;

	public MoneyTests(GameFixture fixture)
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

	MainMenuView Menu
	{
		get { return Game.GameMenu.GetView<MainMenuView>(); }
	}

	static void Tap(GameObject button, int frames = 30)
	{
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(frames);
	}

	void AtMainMenu()
	{
		Profile.TutorialActive = false;
		Game.Director.InitializeAdProviders();
		if (!(Game.GameMenu.MainViews.ActiveView is MainMenuView))
		{
			Game.Director.Initialize();
			Game.CurrentState = Game.State.MainMenu;
			Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.MainViews.ActiveView is MainMenuView, 300));
		}
		Game.GameMenu.OverlayViews.ClearViews();
		EngineLoop.Run(2);
	}

	[Fact]
	public void BuyCurrencyAsksTheStoreAndGrantsOnlyAPaidPurchase()
	{
		AtMainMenu();
		Profile.PayingUser = false;
		Menu.GetComponentsInChildren<CurrencyBar>(true).First().SendMessage("BuyButtonClicked", default(UIEvent));
		EngineLoop.Run(5);
		Assert.Equal("AllShop", Menu.tabs.SelectedTabName);
		ResBuyItem item = Menu.allShop.resBuy.GetComponentsInChildren<ResBuyItem>().First(i => i.resSellData.identifier == "Six_thousand_coin");
		Assert.Equal("2元", item.priceLabel.text);
		int coins = Profile.Currency.Coins, diamonds = Profile.Currency.Diamonds;

		Tap(item.button.gameObject);
		Assert.Equal(coins, Profile.Currency.Coins);
		Assert.Equal(diamonds, Profile.Currency.Diamonds);
		Assert.False(Profile.PayingUser);

		IAPEditor.AnswerPaid = true;
		try
		{
			Tap(item.button.gameObject);
			Assert.True(EngineLoop.RunUntil(() => Profile.PayingUser, 600));
		}
		finally
		{
			IAPEditor.AnswerPaid = false;
		}
		Assert.Equal(coins + 6000, Profile.Currency.Coins);
		Assert.Equal(diamonds, Profile.Currency.Diamonds);
	}

	[Fact]
	public void BuyCurrencyViewRestoresPurchasesAndItsStoreItemsStayUnpaid()
	{
		AtMainMenu();
		ActivityManager.OnOpenUrl(Constants.GAME_URL_SCHEME + "://store");
		EngineLoop.Run(5);
		BuyCurrencyView view = Game.GameMenu.GetView<BuyCurrencyView>();
		Assert.Same(view, Game.GameMenu.OverlayViews.ActiveView);
		BuyCurrencyItem pack = view.GetComponentsInChildren<BuyCurrencyItem>().First(i => i.shopItem.FullIAPIdentifier == "coins_1");
		Assert.Equal("$0.99", pack.priceLabel.text);
		int coins = Profile.Currency.Coins;
		Tap(pack.button.gameObject);
		Assert.Equal(coins, Profile.Currency.Coins);

		Tap(view.transform.Find("RestorePurchaseButton").gameObject);
		MessageBoxView box = Game.GameMenu.OverlayViews.ActiveView as MessageBoxView;
		Assert.NotNull(box);
		Assert.Equal(Language.Get("RESTORE_SUCCESSFUL"), box.messageLabel.text);
		Assert.Equal(coins, Profile.Currency.Coins);
		AtMainMenu();
	}

	[Fact]
	public void RedeemingACodeGrantsOnlyWhatThePluginAccepts()
	{
		AtMainMenu();
		Menu.tabs.ShowTab("AllShop");
		EngineLoop.Run(2);
		int coins = Profile.Currency.Coins;
		Tap(Menu.allShop.transform.Find("exchangeButton").gameObject);
		Assert.Equal(coins, Profile.Currency.Coins);

		SdkWorkManager.instance.SendMessage("redeemCallbackSuccess", "Thirty_thousand_coin");
		Assert.Equal(coins + 30000, Profile.Currency.Coins);
	}

	[Fact]
	public void VipIsBoughtOnlyWhenPaidAndItsGiftComesOncePerServerDay()
	{
		AtMainMenu();
		Profile.vip.EnableVip = false;
		Profile.vip.LastGetVipGiftTime = null;
		Menu.tabs.ShowTab("ActivityView");
		EngineLoop.Run(30);
		ActivityTab tab = Menu.activity.tab;
		GameObject vipButton = tab.transform.Find("VipButton").gameObject;
		int coins = Profile.Currency.Coins, boxes = Profile.FreeGearBoxeS.NumGearBoxFree;

		Tap(vipButton);
		Assert.False(Profile.vip.EnableVip);
		Assert.Equal(coins, Profile.Currency.Coins);

		AndroidPluginManager.AnswerPaid = true;
		try
		{
			Tap(vipButton);
		}
		finally
		{
			AndroidPluginManager.AnswerPaid = false;
		}
		Assert.True(Profile.vip.EnableVip);
		Assert.Equal(coins + 2000, Profile.Currency.Coins);
		Assert.Equal(boxes + 2, Profile.FreeGearBoxeS.NumGearBoxFree);

		Tap(vipButton);
		Assert.Equal(coins + 2000, Profile.Currency.Coins);

		GameServer.TimeOffset = TimeSpan.FromDays(1);
		try
		{
			tab.gameObject.SetActive(false);
			tab.gameObject.SetActive(true);
			Assert.True(EngineLoop.RunUntil(() => vipButton.GetComponent<UIButtonSimple>().receiver != null, 300));
			Tap(vipButton);
			Assert.Equal(coins + 4000, Profile.Currency.Coins);
			Tap(vipButton);
			Assert.Equal(coins + 4000, Profile.Currency.Coins);
		}
		finally
		{
			GameServer.TimeOffset = TimeSpan.Zero;
		}
	}
}
