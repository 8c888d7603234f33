/*
 * Covers the purchase paths: shop currency packs, the buy-currency view opened by URL, code
 * redemption, VIP with its daily gift, the push window and the starter pack. Most sales are tapped
 * with the payment answer left unpaid and checked to grant nothing. They are then tapped again
 * with IAPEditor.AnswerPaid or AndroidPluginManager.AnswerPaid set inside try/finally, so the flag
 * is cleared even when an assert fails. Balances are read before each step and checked as
 * differences, because other tests share the profile.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MoneyTests : GameTest
{
	public MoneyTests(GameFixture fixture) : base(fixture)
	{
	}

	[Fact]
	public void BuyCurrencyAsksTheStoreAndGrantsOnlyAPaidPurchase()
	{
		AtMainMenu();
		// PayingUser starts false so that its change to true marks the paid purchase. That flag is
		// awaited for up to 600 frames.
		Profile.PayingUser = false;
		TapShown(Menu.GetComponentsInChildren<CurrencyBar>().First(), "BuyButton", 5);
		Assert.Equal("AllShop", Menu.tabs.SelectedTabName);
		// The pack is found by its identifier, and its price label must read exactly the given
		// text.
		ResBuyItem item = Menu.allShop.resBuy.GetComponentsInChildren<ResBuyItem>().First(i => i.resSellData.identifier == "Six_thousand_coin");
		Assert.Equal("2元", item.priceLabel.text);
		int coins = Profile.Currency.Coins, diamonds = Profile.Currency.Diamonds;

		Tap(item.button.gameObject, 30);
		Assert.Equal(coins, Profile.Currency.Coins);
		Assert.Equal(diamonds, Profile.Currency.Diamonds);
		Assert.False(Profile.PayingUser);

		IAPEditor.AnswerPaid = true;
		try
		{
			Tap(item.button.gameObject, 30);
			Assert.True(EngineLoop.RunUntil(() => Profile.PayingUser, 600));
		}
		finally
		{
			IAPEditor.AnswerPaid = false;
		}
		// The paid purchase adds 6000 coins and no diamonds.
		Assert.Equal(coins + 6000, Profile.Currency.Coins);
		Assert.Equal(diamonds, Profile.Currency.Diamonds);
	}

	[Fact]
	public void BuyCurrencyViewRestoresPurchasesAndItsStoreItemsStayUnpaid()
	{
		AtMainMenu();
		// Opening the game's URL scheme with "store" shows BuyCurrencyView as the active overlay.
		ActivityManager.OnOpenUrl(Constants.GAME_URL_SCHEME + "://store");
		EngineLoop.Run(5);
		BuyCurrencyView view = Game.GameMenu.GetView<BuyCurrencyView>();
		Assert.Same(view, Game.GameMenu.OverlayViews.ActiveView);
		BuyCurrencyItem pack = view.GetComponentsInChildren<BuyCurrencyItem>().First(i => i.shopItem.FullIAPIdentifier == "coins_1");
		Assert.Equal("$0.99", pack.priceLabel.text);
		int coins = Profile.Currency.Coins;
		Tap(pack.button.gameObject, 30);
		Assert.Equal(coins, Profile.Currency.Coins);

		// Restoring shows a message box with the localized success text but grants no coins.
		// AtMainMenu then clears the overlays.
		Tap(view, "RestorePurchaseButton", 30);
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
		Tap(Menu.allShop, "exchangeButton", 30);
		Assert.Equal(coins, Profile.Currency.Coins);

		// Tapping exchange alone grants nothing. The SDK's success callback, called directly with
		// the item identifier, adds the 30000 coins.
		SdkWorkManager.instance.SendMessage("redeemCallbackSuccess", "Thirty_thousand_coin");
		Assert.Equal(coins + 30000, Profile.Currency.Coins);
	}

	[Fact]
	public void VipIsBoughtOnlyWhenPaidAndItsGiftComesOncePerServerDay()
	{
		AtMainMenu();
		// Resets VIP and the last gift time, so the test starts from a player who is not VIP and
		// has claimed no gift.
		Profile.vip.EnableVip = false;
		Profile.vip.LastGetVipGiftTime = null;
		Menu.tabs.ShowTab("ActivityView");
		EngineLoop.Run(30);
		ActivityTab tab = Menu.activity.tab;
		GameObject vipButton = tab.transform.Find("VipButton").gameObject;
		int coins = Profile.Currency.Coins, boxes = Profile.FreeGearBoxeS.NumGearBoxFree;

		Tap(vipButton, 30);
		Assert.False(Profile.vip.EnableVip);
		Assert.Equal(coins, Profile.Currency.Coins);

		AndroidPluginManager.AnswerPaid = true;
		try
		{
			Tap(vipButton, 30);
		}
		finally
		{
			AndroidPluginManager.AnswerPaid = false;
		}
		// Paying turns VIP on and grants 2000 coins and two free gear boxes. Another tap on the
		// same server day adds nothing.
		Assert.True(Profile.vip.EnableVip);
		Assert.Equal(coins + 2000, Profile.Currency.Coins);
		Assert.Equal(boxes + 2, Profile.FreeGearBoxeS.NumGearBoxFree);

		Tap(vipButton, 30);
		Assert.Equal(coins + 2000, Profile.Currency.Coins);

		// Shifts the server clock one day ahead. Toggling the tab off and on sets it up again, and
		// the wait lasts until the button has a receiver. One more 2000-coin gift follows, then
		// none. The finally restores the offset.
		GameServer.TimeOffset = TimeSpan.FromDays(1);
		try
		{
			tab.gameObject.SetActive(false);
			tab.gameObject.SetActive(true);
			Assert.True(EngineLoop.RunUntil(() => vipButton.GetComponent<UIButtonSimple>().receiver != null, 300));
			Tap(vipButton, 30);
			Assert.Equal(coins + 4000, Profile.Currency.Coins);
			Tap(vipButton, 30);
			Assert.Equal(coins + 4000, Profile.Currency.Coins);
		}
		finally
		{
			GameServer.TimeOffset = TimeSpan.Zero;
		}
	}

	GamePushView ShowTabAndWaitForPush(string tab)
	{
		// Shows Boards first so that switching to the given tab is a real change. Then waits up to
		// 60 frames for the push view to become the active overlay.
		Menu.tabs.ShowTab("Boards");
		EngineLoop.Run(2);
		Menu.tabs.ShowTab(tab);
		GamePushView push = Game.GameMenu.GetView<GamePushView>();
		Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView == push, 60));
		return push;
	}

	[Fact]
	public void PushWindowGivesItsFreeGoodsOnceAndSellsOnlyWhenPaid()
	{
		AtMainMenu();
		int startTime = LoadingView.START_TIME;
		// START_TIME is moved back by 600, and the push data sets a one-minute delay, a rate of
		// 100 and doublegold as the shop's pushed item. Both are restored in the finally.
		LoadingView.START_TIME = LoadingView.START_TIME - 600;
		StandInServers.Game.GamePushData = new System.Collections.Hashtable { { "GamePushEnabled", true }, { "ShowBuyEnabled", false }, { "DelayTimeInMin", 1 }, { "rate", 100 }, { "allShopPushedItems", new System.Collections.Hashtable { { "1", "doublegold" } } } };
		try
		{
			Game.Director.gameActivityManager.loadActivity(Game);
			// loadActivity fetches the push settings, and the test waits until they arrive
			// enabled.
			Assert.True(EngineLoop.RunUntil(() => Profile.gamePushSettings != null && Profile.gamePushSettings.GamePushEnabled, 300));
			// With the first-start reward unclaimed, the League push offers x2. Buy closes it with
			// exit code 0, adds two head starts and marks the reward claimed.
			Profile.freePushSetting.FirstStartReward = false;
			Profile.freePushSetting.LuckyReward = true;
			Profile.freePushSetting.EncourageReward = true;
			int headstarts = Profile.Boosts.GetAmountFromShopItem(ShopItemType.Headstart);
			GamePushView push = ShowTabAndWaitForPush("League");
			Assert.Equal("x2", push.transform.Find("freeGoodsPivot/num").GetComponent<UILabel>().text);
			Tap(push, "BuyButton", 30);
			Assert.Equal(0, push.ExitCode);
			Assert.Equal(headstarts + 2, Profile.Boosts.GetAmountFromShopItem(ShopItemType.Headstart));
			Assert.True(Profile.freePushSetting.FirstStartReward);

			Profile.freePushSetting.EncourageReward = false;
			int charges = Profile.purchaseRecords.getShopItemCount(ShopItemType.ShieldOnce);
			AtMainMenu();
			// With the encourage reward off, the activity push grants three shield charges.
			Tap(ShowTabAndWaitForPush("ActivityView"), "BuyButton", 30);
			Assert.Equal(charges + 3, Profile.purchaseRecords.getShopItemCount(ShopItemType.ShieldOnce));

			AtMainMenu();
			push = ShowTabAndWaitForPush("AllShop");
			Assert.Equal("特惠$1.99", push.finalPrice.text);
			// Closing the shop push gives exit code 1. An unpaid Buy adds no double gold, and a
			// paid one adds one.
			Tap(push, "CloseButton", 30);
			Assert.Equal(1, push.ExitCode);

			AtMainMenu();
			push = ShowTabAndWaitForPush("AllShop");
			Tap(push, "BuyButton", 30);
			Assert.Equal(0, Profile.purchaseRecords.getShopItemCount(ShopItemType.DoubleGold));

			AtMainMenu();
			push = ShowTabAndWaitForPush("AllShop");
			IAPEditor.AnswerPaid = true;
			try
			{
				Tap(push, "BuyButton", 30);
			}
			finally
			{
				IAPEditor.AnswerPaid = false;
			}
			Assert.Equal(1, Profile.purchaseRecords.getShopItemCount(ShopItemType.DoubleGold));
		}
		finally
		{
			LoadingView.START_TIME = startTime;
			StandInServers.Game.GamePushData = new System.Collections.Hashtable();
			// Cleared so later tests do not see enabled push settings.
			Profile.gamePushSettings = null;
		}
	}

	[Fact]
	public void StarterPackNagsEveryNthVisitUntilAPackIsPaidFor()
	{
		AtMainMenu();
		Profile.PackNumber = 0;
		Profile.PayingUser = false;
		int coins = Profile.Currency.Coins, shields = Profile.Boosts.GetAmountFromShopItem(ShopItemType.Shield);
		// Sets the visit counter one below the nag interval, so the next main menu entry is a nag
		// visit. For example, an interval of 3 stores 2.
		TactilePlayerPrefs.SetInt("StarterPackRunPrefs", Game.Director.ConfigurationManager.Config.StarterPackNagEveryNth - 1);
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		StarterPackView pack = Game.GameMenu.OverlayViews.ActiveView as StarterPackView;
		Assert.NotNull(pack);
		Assert.Equal("$2.99", pack.iapPriceLabel.text);

		Tap(pack, "BuyButton", 30);
		// An unpaid Buy leaves the pack open, PackNumber at 0 and the coins unchanged.
		Assert.False(pack.Finished);
		Assert.Equal(0, Profile.PackNumber);
		Assert.Equal(coins, Profile.Currency.Coins);

		IAPEditor.AnswerPaid = true;
		try
		{
			Tap(pack, "BuyButton", 30);
			Assert.True(EngineLoop.RunUntil(() => Profile.PayingUser, 600));
		}
		finally
		{
			IAPEditor.AnswerPaid = false;
		}
		Assert.True(pack.Finished);
		// The paid pack sets PackNumber to 1 and adds 5000 coins and three shields.
		Assert.Equal(1, Profile.PackNumber);
		Assert.Equal(coins + 5000, Profile.Currency.Coins);
		Assert.Equal(shields + 3, Profile.Boosts.GetAmountFromShopItem(ShopItemType.Shield));

		AtMainMenu();
		// The same counter no longer shows the pack once one has been paid for.
		TactilePlayerPrefs.SetInt("StarterPackRunPrefs", Game.Director.ConfigurationManager.Config.StarterPackNagEveryNth - 1);
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.False(Game.GameMenu.OverlayViews.ActiveView is StarterPackView);
	}
}
