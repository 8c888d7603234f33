/*
 * Integration tests that drive purchases through the live main menu on a shared game instance.
 * Each test funds the wallet with Wallet, picks an item through a menu tab or a shop row, and
 * triggers the purchase. It then checks the currency and ownership both on the live Profile and on
 * the profile returned by Saved(). Dispose undoes shop state after every test so the next test in
 * the "Game" collection starts clean. SelectBoard, ShopRow and OpenGearBox each assert that the UI
 * reached the expected state before the test goes on.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SpendTests : GameTest, IDisposable
{
	/// <summary>
	/// xUnit builds a new instance per test, so every test starts from the main menu view.
	/// </summary>
	public SpendTests(GameFixture fixture) : base(fixture)
	{
		ShowMainMenuView();
	}

	/// <summary>
	/// xUnit calls this after each test: it selects the first shop tab again, resets the free gear
	/// box count, and advances the engine loop so the reset takes effect before the next test.
	/// </summary>
	public void Dispose()
	{
		Menu.allShop.tab.SelectedTab = 0;
		Profile.FreeGearBoxeS.ResetFreeGearBoxNum(false);
		EngineLoop.Run(5);
	}

	/// <summary>
	/// Matches on definition IDs, so it works for the live profile and for the saved one alike.
	/// </summary>
	bool OwnsCharacter(UserSettingsManager profile, string id)
	{
		return profile.Characters.Entities.Any(c => c.DefinitionID == id);
	}

	[Fact]
	public void J20_BuyingMiaSpendsCoinsAndKeepsHer()
	{
		// 1700 coins and a "1K" price leave 700 after the purchase, which the later asserts expect
		// in memory and on disk.
		Wallet(1700, 5);
		SelectCharacter("1");
		Assert.Equal("1K", Menu.characters.coinsPrice.text);
		Call(Menu.characters, "BuyClicked");
		EngineLoop.Run(10);
		// The coin price label is hidden once the character is owned.
		Assert.False(Menu.characters.coinsPrice.gameObject.activeInHierarchy);
		Assert.Equal(700, Profile.Currency.Coins);
		Assert.True(OwnsCharacter(Profile, "1"));
		Assert.True(OwnsCharacter(Saved(), "1"));
		Assert.Equal(700, Saved().Currency.Coins);
	}

	void SelectBoard(string id)
	{
		ShowTab(Menu.boards);
		BoardDefinition board = Game.Director.boardDatabase.Get(id);
		Menu.boards.scrollList.FocusBoard(board);
		EngineLoop.Run(2);
		// Checks that the requested definition itself is focused, not just some item in the list.
		Assert.Same(board, Menu.boards.scrollList.SelectedItem.BoardDefinition);
	}

	[Fact]
	public void J22_BuyingTheCruiserSpendsCoinsAndMakesItCurrent()
	{
		// Board "1" costs 1000 here, so 1100 leaves 100.
		Wallet(1100, 5);
		SelectBoard("1");
		Call(Menu.boards.upgradeButton, "Buy");
		Assert.Equal(100, Profile.Currency.Coins);
		Assert.Equal("1", Profile.Boards.Current.DefinitionID);
		UserSettingsManager saved = Saved();
		// The saved profile is checked by indexing its entities with CurrentID, which also
		// confirms the current board was persisted.
		Assert.Equal("1", saved.Boards.Entities[saved.Boards.CurrentID].DefinitionID);
	}

	[Fact]
	public void J23_UpgradingABoardSpendsTheLevelsPriceAndRaisesIt()
	{
		Wallet(20000, 5);
		SelectBoard("0");
		Board board = Profile.Boards.GetEntityFromDefinition(Game.Director.boardDatabase.Get("0"));
		int level = board.Level;
		Call(Menu.boards.upgradeButton, "Upgrade");
		Assert.Equal(level + 1, board.Level);
		// The price is indexed by the level before the upgrade: from level 2 it costs 4000,
		// leaving 16000. Only levels 0 to 4 have an entry.
		Assert.Equal(20000 - new[] { 1000, 2000, 4000, 8000, 16000 }[level], Profile.Currency.Coins);
		Assert.Equal(level + 1, Saved().Boards.Entities.First(b => b.DefinitionID == "0").Level);
	}

	/// <summary>
	/// Opens the all-shop tab, then taps the tab button whose tab object is the given panel. It
	/// returns the first row whose shop item matches, and fails if there is none.
	/// </summary>
	MainMenuShopItem ShopRow(UpBuy panel, Func<ShopItem, bool> match)
	{
		ShowTab(Menu.allShop);
		TapShown(Menu.allShop.tab.tabs.First(t => t.tab == panel.gameObject).button.gameObject);
		MainMenuShopItem row = panel.GetComponentsInChildren<MainMenuShopItem>().FirstOrDefault(i => match(i.shopItem));
		Assert.True(row != null, "no shop row");
		return row;
	}

	/// <summary>
	/// The purchase must already have shown the gear box view. The first tap reveals the content,
	/// whose label must not be empty, and the second tap finishes the box.
	/// </summary>
	GearBoxView OpenGearBox()
	{
		GearBoxView box = Game.GameMenu.GetView<GearBoxView>();
		Assert.True(box.gameObject.activeInHierarchy);
		TapShown(box, "OpenButton");
		string content = box.contentLabel.text;
		TapShown(box, "OpenButton");
		Assert.True(box.Finished);
		Assert.NotEqual("", content);
		return box;
	}

	[Fact]
	public void J24_UpgradingAPowerupSpendsItsLevelsCoinPrice()
	{
		PowerupSettingsManager powerups = Profile.Powerups;
		// The level is read before the purchase. From level 0 the cost is 1000, leaving 19000. No
		// diamonds are given, so the upgrade has to be paid in coins.
		int level = powerups.GetPowerupLevel((PowerupType)0);
		Wallet(20000, 0);
		TapShown(ShopRow(Menu.allShop.upBuy, i => i.Type == ShopItemType.PowerupLevelup && (int)i.PowerupType == 0).button.gameObject);
		Assert.Equal(level + 1, powerups.GetPowerupLevel((PowerupType)0));
		Assert.Equal(20000 - new[] { 1000, 2000, 3000, 4000, 6000, 8000 }[level], Profile.Currency.Coins);
		Assert.Equal(level + 1, Saved().Powerups.GetPowerupLevel((PowerupType)0));
	}

	[Fact]
	public void J25_BuyingASuperBoxSpendsDiamondsAndOpensIt()
	{
		// 7 diamonds minus the super box price leaves 2, so the box costs 5.
		Wallet(0, 7);
		TapShown(ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.SuperBox).button.gameObject);
		Assert.Equal(2, Profile.Currency.Diamonds);
		Assert.Equal(2, Saved().Currency.Diamonds);
		OpenGearBox();
	}

	[Fact]
	public void TooLittleCurrencyRefusesAndGrantsNothing()
	{
		// The wallet is below both prices used here, 5 diamonds and 1000 coins, so neither
		// purchase may change the balance.
		Wallet(400, 4);
		TapShown(ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.SuperBox).button.gameObject);
		Assert.Equal(4, Profile.Currency.Diamonds);
		Assert.False(Game.GameMenu.GetView<GearBoxView>().gameObject.activeInHierarchy);
		ShowTab(Menu.boards);
		SelectBoard("1");
		Call(Menu.boards.upgradeButton, "Buy");
		Assert.Equal(400, Profile.Currency.Coins);
		// Passes only when board "1" has no entity in the profile.
		Assert.Null(Profile.Boards.GetEntityFromDefinition(Game.Director.boardDatabase.Get("1")) == null ? null : "owned");
	}

	[Fact]
	public void J26_OneFreeGearBoxADayThenItCostsCoins()
	{
		FreeGearBox free = Profile.FreeGearBoxeS;
		// Starts with the day's free box available and enough coins for a paid one.
		free.ResetFreeGearBoxNum(false);
		Wallet(1500, 0);
		MainMenuShopItem row = ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.Gearbox);
		Assert.True(row.shopItem.IsFree(Game));
		TapShown(row.button.gameObject);
		OpenGearBox();
		Assert.Equal(0, free.NumGearBoxFree);
		// Taking the free box stamps today's day ID, and that stamp is saved.
		Assert.Equal(DateHelper.GetDayID(), Saved().FreeGearBoxeS.FirstGetTime);
		row = ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.Gearbox);
		TapShown(row.button.gameObject);
		OpenGearBox();
		// The second box is paid, so the balance drops by some price between 1 and 1000.
		Assert.True(Profile.Currency.Coins >= 500 && Profile.Currency.Coins < 1500);
	}

	[Fact]
	public void FreeGearBoxesRefillOnANewDayThreeForVip()
	{
		FreeGearBox free = Profile.FreeGearBoxeS;
		// Makes the free boxes look spent on the previous day.
		free.NumGearBoxFree = 0;
		free.FirstGetTime = DateHelper.GetDayID() - 1;
		ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.Gearbox);
		// Sets the panel's private lastShownDay to yesterday, so the panel treats its next showing
		// as a new day.
		typeof(UpBuy).GetField("lastShownDay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Menu.allShop.otherBuy, DateHelper.GetDayID() - 1);
		Profile.vip.EnableVip = true;
		// Switching to another tab and back shows the gear box panel again while VIP is on. The
		// asserts below expect that showing to refill three free boxes.
		ShopRow(Menu.allShop.upBuy, i => i.Type == ShopItemType.PowerupLevelup);
		MainMenuShopItem row = ShopRow(Menu.allShop.otherBuy, i => i.Type == ShopItemType.Gearbox);
		// VIP is turned off again before the asserts, so it cannot leak into other tests.
		Profile.vip.EnableVip = false;
		Assert.Equal(3, free.NumGearBoxFree);
		Assert.Equal(Language.Get("FREE") + " x 3", row.shopItem.GetFormattedPrice(null, Game));
	}

	[Fact]
	public void J19_AnAchievementShowsItsNotificationAndIsSaved()
	{
		Mission jumps = Profile.Achievements.ActiveMissions.FirstOrDefault(m => m.ID == "102");
		Assert.True(jumps != null, "achievement 102 not active");
		// Fires one Jump event for each step still missing, from the current progress up to the
		// goal.
		for (int i = jumps.Progress; i < jumps.Definition.Goal; i++)
			Game.Director.GameEventManager.FireEvent(GameEventType.Jump);
		EngineLoop.Run(30);
		Assert.True(Saved().Achievements.CompletedMissions.ContainsKey("102"));
		NotificationView notification = Game.GameMenu.GetView<NotificationView>();
		Assert.True(notification.gameObject.activeInHierarchy);
		// Waits up to 1200 loop steps, because the first message pivot may show other
		// notifications first.
		EngineLoop.RunUntil(() => notification.messagePivots[0].title.text == NGUILocalization.Get("ACHIEVEMENT_COMPLETE"), 1200);
		Assert.Equal(NGUILocalization.Get("ACHIEVEMENT_COMPLETE"), notification.messagePivots[0].title.text);
		Assert.Equal(jumps.Definition.FormattedTitle, notification.messagePivots[0].message.text);
		EngineLoop.RunSeconds(5f);
	}
}
