/*
 * Checks buying and equipping outfits for character "0" through the main menu's outfits tab.
 * Results are read from both the live profile and the saved profile returned by Saved(). The
 * constructor opens the main menu before each test, and each test first sets the owned outfits and
 * current outfit it relies on.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class OutfitTests : GameTest
{
	public OutfitTests(GameFixture fixture) : base(fixture)
	{
		ShowMainMenuView();
	}

	Character Matt { get { return Profile.Characters.Entities.First(c => c.DefinitionID == "0"); } }

	Character SavedMatt()
	{
		return Saved().Characters.Entities.First(c => c.DefinitionID == "0");
	}

	/// <summary>
	/// Selects character 0, opens its outfits tab and returns the row whose current outfit has the
	/// given id. The tab-name check fails early if the button opened something else.
	/// </summary>
	MainMenuOutfitItem ShowOutfit(string id)
	{
		SelectCharacter("0");
		TapShown(Menu.characters, "OutfitsButton");
		Assert.Equal("Outfits", Menu.tabs.SelectedTabName);
		MainMenuOutfitItem row = Menu.GetComponentsInChildren<MainMenuOutfitItem>().FirstOrDefault(r => r.CurrentOutfit != null && r.CurrentOutfit.ID == id);
		Assert.True(row != null, "no outfit row " + id);
		return row;
	}

	[Fact]
	public void J21_BuyingTheStreetOutfitSpendsCoinsAndWearsIt()
	{
		Matt.BoughtOutfits.Remove("matt_street");
		// 1200 coins leave 200 after the purchase, so the street outfit costs 1000 coins.
		Wallet(1200, 0);
		MainMenuOutfitItem row = ShowOutfit("matt_street");
		Assert.True(row.coinsPivot.activeSelf);
		TapShown(row.buyButton);
		Assert.Equal(200, Profile.Currency.Coins);
		Assert.Contains("matt_street", Matt.BoughtOutfits);
		Assert.Equal("matt_street", Matt.CurrentOutfitID);
		Character saved = SavedMatt();
		Assert.Contains("matt_street", saved.BoughtOutfits);
		Assert.Equal("matt_street", saved.CurrentOutfitID);
		OutfitUnlockedView unlocked = Game.GameMenu.GetView<OutfitUnlockedView>();
		Assert.True(unlocked.gameObject.activeInHierarchy);
		Assert.Equal("Street", unlocked.levelUpTitle.text);
		// Closing the unlock view must finish it and leave the row showing the outfit as worn,
		// with no buy button.
		TapShown(unlocked, "CloseButton");
		Assert.True(unlocked.Finished);
		Assert.True(row.equippedPivot.activeSelf);
		Assert.False(row.buyButton.activeSelf);
	}

	[Fact]
	public void J21_EquippingABoughtOutfitWearsItAndIsSaved()
	{
		// Adds the gold outfit only if it is missing, so the bought list never gets a duplicate.
		// Starting from the default outfit makes equipping a real change.
		if (!Matt.BoughtOutfits.Contains("matt_gold"))
			Matt.BoughtOutfits.Add("matt_gold");
		Matt.CurrentOutfitID = "matt_default";
		MainMenuOutfitItem row = ShowOutfit("matt_gold");
		Assert.False(row.buyButton.activeSelf);
		TapShown(row.equipButton);
		EngineLoop.RunSeconds(1f);
		Assert.Equal("matt_gold", Matt.CurrentOutfitID);
		Assert.Equal("matt_gold", SavedMatt().CurrentOutfitID);
		Assert.True(row.equippedPivot.activeSelf);
		Assert.False(row.equipButton.activeSelf);
	}

	[Fact]
	public void TooLittleCurrencyLeavesTheOutfitUnbought()
	{
		Matt.BoughtOutfits.Remove("matt_street");
		Matt.BoughtOutfits.Remove("matt_gold");
		Matt.CurrentOutfitID = "matt_default";
		// 999 coins is one short of the street outfit's 1000, and 1 diamond is below the gold
		// outfit's price of 2 shown on its label. Both taps must therefore change nothing and show
		// no unlock view.
		Wallet(999, 1);
		TapShown(ShowOutfit("matt_street").buyButton);
		MainMenuOutfitItem gold = ShowOutfit("matt_gold");
		Assert.Equal("2", gold.diamondsLabel.text);
		TapShown(gold.buyButton);
		Assert.Equal(999, Profile.Currency.Coins);
		Assert.Equal(1, Profile.Currency.Diamonds);
		Assert.DoesNotContain("matt_street", Matt.BoughtOutfits);
		Assert.DoesNotContain("matt_gold", Matt.BoughtOutfits);
		Assert.Equal("matt_default", Matt.CurrentOutfitID);
		Assert.False(Game.GameMenu.GetView<OutfitUnlockedView>().gameObject.activeInHierarchy);
		Assert.True(gold.buyButton.activeSelf);
	}
}
