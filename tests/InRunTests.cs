using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class InRunTests
{
	readonly GameFixture fixture;

	public InRunTests(GameFixture fixture)
	{
		this.fixture = fixture;
	}

	Game Game { get { return fixture.Game; } }
	UserSettingsManager Profile { get { return Game.Director.UserSettings; } }

	void Tap(Component view, string path)
	{
		Transform target = view.transform.Find(path);
		Assert.True(target != null, "no object " + path);
		target.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(2);
	}

	void StartRun()
	{
		Profile.TutorialActive = false;
		Game.Director.Initialize();
		Game.Director.InitializeAdProviders();
		if (!(Game.GameMenu.MainViews.ActiveView is MainMenuView) || Game.CurrentState != Game.State.MainMenu)
		{
			Game.CurrentState = Game.State.MainMenu;
			Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.MainViews.ActiveView is MainMenuView, 300));
		}
		Game.GameMenu.OverlayViews.ClearViews();
		foreach (Boost boost in Profile.Boosts.Entities)
		{
			boost.IsActivated = false;
		}
		Tap(Game.GameMenu.GetView<MainMenuView>(), "PlayButton");
		Assert.True(EngineLoop.RunUntil(() => Game.InBoostSelectionMode, 600));
	}

	int Saved(string boostId)
	{
		bool ok;
		return UserSettingsManager.Load(out ok).Boosts.Entities.First(b => b.DefinitionID == boostId).Amount;
	}

	[Fact]
	public void ChosenBoostsAreSpentSavedAndStartInTheRun()
	{
		foreach (Boost boost in Profile.Boosts.Entities)
		{
			boost.Amount = 2;
			boost.IsActivated = false;
		}
		StartRun();
		BoostView view = Game.GameMenu.GetView<BoostView>();
		Tap(view, "BoostMenu/Headstart");
		Tap(view, "BoostMenu/Shield");
		Assert.Equal("2", view.transform.Find("BoostMenu/Headstart/Amount").GetComponent<UILabel>().text);
		Tap(view, "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
		Assert.Equal(1, Saved("headstart"));
		Assert.Equal(1, Saved("shield"));
		Assert.Equal(2, Saved("finalblast"));
		Assert.NotNull(Game.Player.GetActiveBoost<HeadStart>());
		Assert.NotNull(Game.Player.GetActiveBoost<ShieldBoost>());
		Assert.Null(Game.Player.GetActiveBoost<FinalBlast>());
		EngineLoop.RunSeconds(1f);
		Assert.True(Game.MovementMultiplier > 2f);
	}

	void SkipBoosts()
	{
		Tap(Game.GameMenu.GetView<BoostView>(), "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
	}

	void SetPowerupLevel(PowerupType type, int level)
	{
		while (Profile.Powerups.GetPowerupLevel(type) < level)
		{
			Profile.Powerups.UpgradePowerup(type);
		}
	}

	bool Has(PowerupType type)
	{
		return Game.Player.GetActivePowerupFromType(type) != null;
	}

	void PushModule(string level)
	{
		Game.LevelSpawner.PushLevel(Resources.Load<Level>("Levels/" + level), 1);
	}

	[Fact]
	public void PowerupsPickedUpInTheRunStartTheirEffects()
	{
		foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
		{
			SetPowerupLevel(type, 1);
		}
		StartRun();
		SkipBoosts();
		PushModule("InRunPowerups");
		Assert.True(EngineLoop.RunUntil(() => Has(PowerupType.Rocket), 1500));
		Assert.True(Has(PowerupType.Score2x) && Has(PowerupType.Shield) && Has(PowerupType.Cloud));
		EngineLoop.RunSeconds(1f);
		Assert.True(Game.Player.IsFlying);
		Assert.True(Game.Player.transform.position.y > 0.5f);
	}

	float MagnetSeconds()
	{
		PushModule("InRunMagnet");
		Assert.True(EngineLoop.RunUntil(() => Has(PowerupType.Magnet), 1500));
		float start = Time.time;
		Assert.True(EngineLoop.RunUntil(() => !Has(PowerupType.Magnet), 1500));
		return Time.time - start;
	}

	[Fact]
	public void PowerupLengthFollowsItsUpgradeLevel()
	{
		SetPowerupLevel(PowerupType.Magnet, 1);
		StartRun();
		SkipBoosts();
		float levelOne = MagnetSeconds();
		Profile.Powerups.UpgradePowerup(PowerupType.Magnet);
		Profile.Powerups.UpgradePowerup(PowerupType.Magnet);
		float levelThree = MagnetSeconds();
		Assert.InRange(levelOne, 4.5f, 4.7f);
		Assert.InRange(levelThree, 5.9f, 6.1f);
	}

	[Fact]
	public void LettersCompletingTheWordStartSuperSkate()
	{
		Game.Director.SuperSkateDatabase.ShuffleWords(1);
		StartRun();
		SkipBoosts();
		GameSessionSuperSkate word = Game.Session.SuperSkate;
		PushModule("InRunLetters");
		Assert.True(EngineLoop.RunUntil(() => word.LetterIndex == 2, 1500));
		Assert.False(word.AllLettersCollected);
		Assert.False(Game.Player.SuperSkateModeActive);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.SuperSkateModeActive, 1500));
		Assert.True(word.AllLettersCollected);
		Assert.IsType<SuperSkateView>(Game.GameMenu.OverlayViews.ActiveView);
		Assert.True(EngineLoop.RunUntil(() => !Game.Player.SuperSkateModeActive, 900));
	}

	[Fact]
	public void ShieldButtonSpendsAChargeElseOffersAPaidOneThatBillingLeavesUnpaid()
	{
		StartRun();
		SkipBoosts();
		PurchaseRecords records = Profile.purchaseRecords;
		records.addShopItem(ShopItemType.ShieldOnce, 1 - records.getShopItemCount(ShopItemType.ShieldOnce));
		InGameView view = Game.GameMenu.GetView<InGameView>();
		EngineLoop.Run(1);
		Assert.Equal("x1", view.shieldCount.text);
		Tap(view, "useShieldButton");
		Assert.Equal(0, records.getShopItemCount(ShopItemType.ShieldOnce));
		Assert.True(Has(PowerupType.Shield));
		Assert.Equal("x0", view.shieldCount.text);
		EngineLoop.RunSeconds(31f);
		int alerts = PlatformAlertView.Shown.Count;
		PlatformAlertView.AnswerOther = true;
		try
		{
			Tap(view, "useShieldButton");
			Assert.True(EngineLoop.RunUntil(() => !Game.Paused, 30));
		}
		finally
		{
			PlatformAlertView.AnswerOther = false;
		}
		Assert.Equal(alerts + 1, PlatformAlertView.Shown.Count);
		Assert.Equal(0, records.getShopItemCount(ShopItemType.ShieldOnce));
		Assert.False(Has(PowerupType.Shield));
		Assert.False(Game.Paused);
	}

	void DropThunderBoard()
	{
		Board current = Profile.Boards.Current;
		Profile.Boards.Entities.RemoveAll(b => b.DefinitionID == "9");
		Profile.Boards.Current = Profile.Boards.Entities.Contains(current) ? current : Profile.Boards.Entities[0];
	}

	[Fact]
	public void TokenPickedUpInARunCountsTowardItsPrize()
	{
		TokenManager tokens = Profile.Tokens;
		DropThunderBoard();
		int before = tokens.GetTokenLevel("thunder_token");
		for (int seed = 1; tokens.TokenThisRun == null; seed++)
		{
			Assert.True(seed < 20);
			UnityEngine.Random.seed = seed;
			StartRun();
		}
		SkipBoosts();
		Assert.True(EngineLoop.RunUntil(() => tokens.ShouldTokenSpawn(Game.Session.SkateDistanceDisplayValue), 6000));
		PushModule("InRunLetters");
		Assert.True(EngineLoop.RunUntil(() => tokens.TokenPickedUp != null, 1500));
		Assert.Equal(before + 1, tokens.GetTokenLevel("thunder_token"));
		Assert.Null(tokens.TokenThisRun);
	}

	[Fact]
	public void TokenCountReachingItsAmountGrantsItsBoardAtTheMenu()
	{
		TokenManager tokens = Profile.Tokens;
		DropThunderBoard();
		tokens.IncrementToken("thunder_token", Math.Max(0, 4 - tokens.GetTokenLevel("thunder_token")));
		StartRun();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.DoesNotContain(Profile.Boards.Entities, b => b.DefinitionID == "9");
		tokens.IncrementToken("thunder_token", 1);
		StartRun();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.Equal("9", Profile.Boards.Current.DefinitionID);
		bool ok;
		Assert.Contains(UserSettingsManager.Load(out ok).Boards.Entities, b => b.DefinitionID == "9");
	}
}
