using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MissionTests
{
	readonly Game game;

	public MissionTests(GameFixture fixture)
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

	RankDatabase Ranks { get { return game.Director.rankDatabase; } }

	Character Matt { get { return Profile.Characters.Current; } }

	UserSettingsManager Saved()
	{
		bool ok;
		return UserSettingsManager.Load(out ok);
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

	MissionPanel Panel { get { return Menu.charactersTab.missionPanel.GetInstanceAs<MissionPanel>(); } }

	MissionPanel ShowMatt(int medals, int maxRank)
	{
		GameStateMainMenu state = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		for (int i = 0; i < 12 && state.SelectedCharacter.ID != "0"; i++)
		{
			Menu.characters.SendMessage("NextClicked", default(UIEvent));
			EngineLoop.RunSeconds(1f);
		}
		Assert.Equal("0", Matt.DefinitionID);
		Matt.MaxRank = maxRank;
		Matt.Medals = medals;
		Menu.tabs.SelectedTab = Array.FindIndex(Menu.tabs.tabs, t => t.tab == Menu.characters.gameObject);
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
		ShowMatt(Ranks.GetMedalsToReachRank(1) - 1, 25);
		Tap(Row(r => r.CurrentMission.ID == id).ClaimButton.gameObject);
		CharacterRankUpView rankUp = game.GameMenu.GetView<CharacterRankUpView>();
		Assert.True(EngineLoop.RunUntil(() => rankUp.gameObject.activeInHierarchy, 300), "no rank-up view");
		Assert.Equal("2", rankUp.levelLabel.text);
		Tap(rankUp.transform.Find("ClaimButton").gameObject);
		GearBoxView box = game.GameMenu.GetView<GearBoxView>();
		Tap(box.transform.Find("OpenButton").gameObject);
		Tap(box.transform.Find("OpenButton").gameObject);
		Assert.True(box.Finished);
		EngineLoop.RunSeconds(2f);
		Assert.Equal(1, Matt.GetRank(Ranks).rank);
		Assert.DoesNotContain(Matt.Missions.ActiveMissions, m => m.ID == id);
		Character saved = Saved().Characters.Entities.First(c => c.DefinitionID == "0");
		Assert.Equal(Ranks.GetMedalsToReachRank(1), saved.Medals);
		Assert.True(saved.Missions.CompletedMissions.ContainsKey(id));
		Assert.Equal(3, Matt.Missions.ActiveMissions.Count);
		Mission next = Matt.Missions.ActiveMissions.First(m => !m.Definition.IsLevelUpMission && Row(r => r.CurrentMission == m) != null && m.ID != id);
		Assert.Equal(next.Definition.FormattedTitle, Row(r => r.CurrentMission == next).title.text);
	}

	[Fact]
	public void Probe()
	{
		MissionPanel panel = ShowMatt(0, 25);
		foreach (MissionItem row in panel.GetComponentsInChildren<MissionItem>(true))
			System.IO.File.AppendAllText("/tmp/missions-probe.txt", "ROW " + row.gameObject.activeInHierarchy + " " + (row.CurrentMission == null ? "-" : row.CurrentMission.ID + " " + row.CurrentMission.Progress + "/" + row.CurrentMission.Definition.Goal) + " claim " + row.ClaimButton.gameObject.activeInHierarchy + " skip " + row.SkipButton.gameObject.activeInHierarchy + "\n");
	}
}
