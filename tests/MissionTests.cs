/*
 * Covers the mission panel on the characters tab for character "0": claiming and skipping
 * missions, the rank gate set by MaxRank, and buying a rank, each followed by the rank-up view and
 * gear box where a rank is gained. The constructor brings the menu up, and ShowMatt sets medals
 * and the gate, then redraws the panel. Medal counts come from RankDatabase.GetMedalsToReachRank,
 * so the tests follow the rank table rather than fixed numbers. Results are checked on the live
 * profile and on the one reloaded by Saved.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MissionTests : GameTest
{
	public MissionTests(GameFixture fixture) : base(fixture)
	{
		ShowMainMenuView();
	}

	RankDatabase Ranks { get { return Game.Director.rankDatabase; } }

	/// <summary>
	/// This is whichever character is current. ShowMatt asserts it is "0".
	/// </summary>
	Character Matt { get { return Profile.Characters.Current; } }

	MissionPanel Panel { get { return Menu.charactersTab.missionPanel.GetInstanceAs<MissionPanel>(); } }

	MissionPanel ShowMatt(int medals, int maxRank)
	{
		ShowTab(Menu.characters);
		GameStateMainMenu state = Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		// Clicks Next up to 12 times, one second apart, stopping once both the carousel and the
		// current character are "0".
		for (int i = 0; i < 12 && (state.SelectedCharacter.ID != "0" || Matt.DefinitionID != "0"); i++)
		{
			Menu.characters.SendMessage("NextClicked", default(UIEvent));
			EngineLoop.RunSeconds(1f);
		}
		Assert.Equal("0", Matt.DefinitionID);
		Matt.MaxRank = maxRank;
		Matt.Medals = medals;
		// Refresh redraws the tab from the new rank and medals, and ten frames let the panel show.
		Menu.characters.Refresh();
		EngineLoop.Run(10);
		Assert.True(Panel.gameObject.activeInHierarchy);
		return Panel;
	}

	MissionItem Row(Func<MissionItem, bool> match)
	{
		MissionItem row = Panel.GetComponentsInChildren<MissionItem>().FirstOrDefault(match);
		Assert.True(row != null, "no mission row");
		return row;
	}

	/// <summary>
	/// Sets progress to the goal so the mission counts as done without playing. Returns the mission
	/// for later checks.
	/// </summary>
	Mission Complete(string id)
	{
		Mission mission = Matt.Missions.ActiveMissions.First(m => m.ID == id);
		mission.Progress = mission.Definition.Goal;
		return mission;
	}

	[Fact]
	public void J17_ClaimingAMissionGivesItsMedalAndRanksUpWithAGearBox()
	{
		Wallet(0, 0);
		string id = Matt.Missions.ActiveMissions.First(m => !m.Definition.IsLevelUpMission).ID;
		Complete(id);
		// Medals start one short of rank 1, and the assert below expects the claim to bring
		// exactly enough. The rank-up view labels that new rank 1 as "2".
		ShowMatt(Ranks.GetMedalsToReachRank(1) - 1, 25);
		MissionItem row = Row(r => r.CurrentMission.ID == id);
		TapShown(row.ClaimButton.gameObject);
		RankUpAndOpenGearBox("2");
		Assert.Equal(1, Matt.GetRank(Ranks).rank);
		Assert.DoesNotContain(Matt.Missions.ActiveMissions, m => m.ID == id);
		Character saved = Saved().Characters.Entities.First(c => c.DefinitionID == "0");
		Assert.Equal(Ranks.GetMedalsToReachRank(1), saved.Medals);
		Assert.True(saved.Missions.CompletedMissions.ContainsKey(id));
		Assert.NotEqual(id, row.CurrentMission.ID);
		Assert.Equal(row.CurrentMission.Definition.FormattedTitle, row.title.text);
	}

	void RankUpAndOpenGearBox(string level = null)
	{
		CharacterRankUpView rankUp = Game.GameMenu.GetView<CharacterRankUpView>();
		// Waits up to 300 frames for the rank-up view, claims, and taps the gear box open twice.
		// The box must then be finished.
		Assert.True(EngineLoop.RunUntil(() => rankUp.gameObject.activeInHierarchy, 300), "no rank-up view");
		if (level != null)
			Assert.Equal(level, rankUp.levelLabel.text);
		TapShown(rankUp, "ClaimButton");
		GearBoxView box = Game.GameMenu.GetView<GearBoxView>();
		TapShown(box, "OpenButton");
		TapShown(box, "OpenButton");
		Assert.True(box.Finished);
		EngineLoop.RunSeconds(2f);
	}

	MissionItem SkippableRow()
	{
		// Clearing all progress leaves no claim button. With medals at rank 9 and the gate at 25,
		// the first row showing a skip button is returned.
		foreach (Mission m in Matt.Missions.ActiveMissions)
			m.Progress = 0;
		ShowMatt(Ranks.GetMedalsToReachRank(9), 25);
		return Row(r => r.SkipButton.gameObject.activeInHierarchy);
	}

	[Fact]
	public void J18_SkippingAMissionCostsADiamondAndGivesItsMedals()
	{
		// One diamond is enough for a skip, since the balance is checked at 0 afterwards.
		Wallet(0, 1);
		MissionItem row = SkippableRow();
		Mission skipped = row.CurrentMission;
		TapShown(row.SkipButton.gameObject);
		EngineLoop.RunSeconds(3f);
		Assert.Equal(0, Profile.Currency.Diamonds);
		Assert.Equal(Ranks.GetMedalsToReachRank(9) + skipped.Definition.Reward, Matt.Medals);
		Assert.NotSame(skipped, row.CurrentMission);
		Assert.Equal(0, Saved().Currency.Diamonds);
		Assert.True(Saved().Characters.Entities.First(c => c.DefinitionID == "0").Missions.CompletedMissions.ContainsKey(skipped.ID));
	}

	[Fact]
	public void J18_UnlockingTheRankGateWithCoinsOrDiamonds()
	{
		// At rank 24 under gate 25, the gate costs 5K coins or 10 diamonds. Paying 5000 coins
		// lifts it to 50. The next gate at rank 49 costs 20 diamonds and lifts it to 75, so each
		// unlock adds 25.
		MissionPanel panel = ShowMatt(Ranks.GetMedalsToReachRank(24), 25);
		Assert.Equal("5K", panel.rankMaxedOutCoinPrice.text);
		Assert.Equal("10", panel.rankMaxedOutBucksPrice.text);
		Wallet(5000, 0);
		TapShown(panel.unlockButton);
		Assert.Equal(50, Matt.MaxRank);
		Assert.Equal(0, Profile.Currency.Coins);
		Assert.Equal(50, Saved().Characters.Entities.First(c => c.DefinitionID == "0").MaxRank);
		Assert.False(panel.rankMaxedOut.activeInHierarchy);
		Assert.False(panel.rankMaxedOutDescription.gameObject.activeInHierarchy);
		panel = ShowMatt(Ranks.GetMedalsToReachRank(49), 50);
		Assert.Equal("20", panel.rankMaxedOutBucksPrice.text);
		Wallet(0, 20);
		TapShown(panel.unlockButtonBucks);
		Assert.Equal(75, Matt.MaxRank);
		Assert.Equal(0, Profile.Currency.Diamonds);
	}

	[Fact]
	public void J18_BuyingTheNextRankCostsEightDiamonds()
	{
		// Medals sit one past rank 3. Buying the next rank with 8 diamonds spends all of them and
		// sets medals to exactly rank 4's count.
		MissionPanel panel = ShowMatt(Ranks.GetMedalsToReachRank(3) + 1, 25);
		Wallet(0, 8);
		TapShown(panel.rankBar, "NextRankButton");
		LevelUpDescripView view = Game.GameMenu.GetView<LevelUpDescripView>();
		Assert.True(view.gameObject.activeInHierarchy);
		TapShown(view, "LevelUpButton");
		RankUpAndOpenGearBox();
		Assert.Equal(0, Profile.Currency.Diamonds);
		Assert.Equal(Ranks.GetMedalsToReachRank(4), Matt.Medals);
		Assert.Equal(4, Saved().Characters.Entities.First(c => c.DefinitionID == "0").GetRank(Ranks).rank);
		TapShown(view, "CloseButton");
	}

	[Fact]
	public void TheRankGateHoldsAndTooLittleCurrencyRefuses()
	{
		// Seven medals past rank 24 still read as rank 24 under gate 25. Coins and diamonds are
		// each one short of the gate prices, so neither unlock changes anything.
		MissionPanel panel = ShowMatt(Ranks.GetMedalsToReachRank(24) + 7, 25);
		Assert.Equal(24, Matt.GetRank(Ranks).rank);
		Assert.True(panel.rankMaxedOut.activeInHierarchy);
		Wallet(4999, 9);
		TapShown(panel.unlockButton);
		TapShown(panel.unlockButtonBucks);
		Assert.Equal(25, Matt.MaxRank);
		Assert.Equal(4999, Profile.Currency.Coins);
		Assert.Equal(9, Profile.Currency.Diamonds);
		TapShown(panel.rankBar, "NextRankButton");
		LevelUpDescripView view = Game.GameMenu.GetView<LevelUpDescripView>();
		// At the gate, buying a rank shows a message box and the 9 diamonds stay. With no
		// diamonds, a skip leaves the medals unchanged.
		TapShown(view, "LevelUpButton");
		MessageBoxView message = Game.GameMenu.GetView<MessageBoxView>();
		Assert.True(message.gameObject.activeInHierarchy);
		Assert.Equal(9, Profile.Currency.Diamonds);
		Game.GameMenu.OverlayViews.PopView();
		TapShown(view, "CloseButton");
		Wallet(0, 0);
		TapShown(SkippableRow().SkipButton.gameObject);
		EngineLoop.RunSeconds(3f);
		Assert.Equal(Ranks.GetMedalsToReachRank(9), Matt.Medals);
	}
}
