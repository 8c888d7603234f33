using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class OutfitTests
{
	readonly Game game;

	public OutfitTests(GameFixture fixture)
	{
		game = fixture.Game;
		EngineLoop.RunUntil(() => game.CurrentState == Game.State.MainMenu, 600);
		if (!Menu.gameObject.activeInHierarchy)
		{
			Profile.TutorialActive = false;
			game.Director.InitializeAdProviders();
			game.GameMenu.MainViews.ShowView<MainMenuView>().Show(false);
			EngineLoop.Run(10);
		}
	}

	UserSettingsManager Profile { get { return game.Director.UserSettings; } }

	MainMenuView Menu { get { return game.GameMenu.GetView<MainMenuView>(); } }

	Character Matt { get { return Profile.Characters.Entities.First(c => c.DefinitionID == "0"); } }

	Character SavedMatt()
	{
		bool ok;
		return UserSettingsManager.Load(out ok).Characters.Entities.First(c => c.DefinitionID == "0");
	}

	void Wallet(int coins, int diamonds)
	{
		Profile.Currency.Coins = coins;
		Profile.Currency.Diamonds = diamonds;
	}

	void Tap(GameObject button)
	{
		Assert.True(button.activeInHierarchy, button.name + " hidden");
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(10);
	}

	MainMenuOutfitItem ShowOutfit(string id)
	{
		Menu.tabs.SelectedTab = Array.FindIndex(Menu.tabs.tabs, t => t.tab == Menu.characters.gameObject);
		EngineLoop.Run(10);
		GameStateMainMenu state = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		for (int i = 0; i < 12 && state.SelectedCharacter.ID != "0"; i++)
		{
			Menu.characters.SendMessage("NextClicked", default(UIEvent));
			EngineLoop.RunSeconds(1f);
		}
		Assert.Equal("0", state.SelectedCharacter.ID);
		Tap(Menu.characters.transform.Find("OutfitsButton").gameObject);
		Assert.Equal("Outfits", Menu.tabs.SelectedTabName);
		MainMenuOutfitItem row = Menu.GetComponentsInChildren<MainMenuOutfitItem>().FirstOrDefault(r => r.CurrentOutfit != null && r.CurrentOutfit.ID == id);
		Assert.True(row != null, "no outfit row " + id);
		return row;
	}

	[Fact]
	public void J21_BuyingTheStreetOutfitSpendsCoinsAndWearsIt()
	{
		Matt.BoughtOutfits.Remove("matt_street");
		Wallet(500, 0);
		MainMenuOutfitItem row = ShowOutfit("matt_street");
		Assert.True(row.coinsPivot.activeSelf);
		Tap(row.buyButton);
		Assert.Equal(200, Profile.Currency.Coins);
		Assert.Contains("matt_street", Matt.BoughtOutfits);
		Assert.Equal("matt_street", Matt.CurrentOutfitID);
		Character saved = SavedMatt();
		Assert.Contains("matt_street", saved.BoughtOutfits);
		Assert.Equal("matt_street", saved.CurrentOutfitID);
		OutfitUnlockedView unlocked = game.GameMenu.GetView<OutfitUnlockedView>();
		Assert.True(unlocked.gameObject.activeInHierarchy);
		Assert.Equal("Street", unlocked.levelUpTitle.text);
		Tap(unlocked.transform.Find("CloseButton").gameObject);
		Assert.True(unlocked.Finished);
		Assert.True(row.equippedPivot.activeSelf);
		Assert.False(row.buyButton.activeSelf);
	}

	[Fact]
	public void J21_EquippingABoughtOutfitWearsItAndIsSaved()
	{
		if (!Matt.BoughtOutfits.Contains("matt_gold"))
			Matt.BoughtOutfits.Add("matt_gold");
		Matt.CurrentOutfitID = "matt_default";
		MainMenuOutfitItem row = ShowOutfit("matt_gold");
		Assert.False(row.buyButton.activeSelf);
		Tap(row.equipButton);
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
		Wallet(299, 1);
		Tap(ShowOutfit("matt_street").buyButton);
		MainMenuOutfitItem gold = ShowOutfit("matt_gold");
		Assert.Equal("2", gold.diamondsLabel.text);
		Tap(gold.buyButton);
		Assert.Equal(299, Profile.Currency.Coins);
		Assert.Equal(1, Profile.Currency.Diamonds);
		Assert.DoesNotContain("matt_street", Matt.BoughtOutfits);
		Assert.DoesNotContain("matt_gold", Matt.BoughtOutfits);
		Assert.Equal("matt_default", Matt.CurrentOutfitID);
		Assert.False(game.GameMenu.GetView<OutfitUnlockedView>().gameObject.activeInHierarchy);
		Assert.True(gold.buyButton.activeSelf);
	}
}
