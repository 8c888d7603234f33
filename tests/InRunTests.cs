/*
 * Covers what happens inside a run: boosts chosen before it starts, powerups and super-skate
 * letters picked up while skating, the in-run shield button, and a token that counts toward a
 * board. Each test reaches the run through the shared GameTest steps (ToBoostSelection then Go, or
 * StartRun) and then advances frames with EngineLoop. Results are checked on the live game objects
 * and on the profile reloaded from disk. The fixture is shared by the whole "Game" collection, so
 * each test first sets the amounts, levels and boards it relies on.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class InRunTests : GameTest
{
	public InRunTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>
	/// Reloads the profile and reads one boost's amount, so an assert on it proves the change was
	/// saved and not only made in memory. First throws if no boost has that id.
	/// </summary>
	int Saved(string boostId)
	{
		return Saved().Boosts.Entities.First(b => b.DefinitionID == boostId).Amount;
	}

	[Fact]
	public void ChosenBoostsAreSpentSavedAndStartInTheRun()
	{
		// Each boost gets two charges and starts unchosen, so the counts below hold whatever
		// earlier tests spent.
		foreach (Boost boost in Profile.Boosts.Entities)
		{
			boost.Amount = 2;
			boost.IsActivated = false;
		}
		ToBoostSelection();
		BoostView view = Game.GameMenu.GetView<BoostView>();
		Tap(view, "BoostMenu/Headstart");
		Tap(view, "BoostMenu/Shield");
		// The label still reads 2 after both taps, so choosing a boost does not spend it. The
		// charge is taken on Go, as the saved amounts checked after it show.
		Assert.Equal("2", view.transform.Find("BoostMenu/Headstart/Amount").GetComponent<UILabel>().text);
		Tap(view, "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
		// Both tapped boosts drop from 2 to 1 in the saved profile, while the untapped final blast
		// stays at 2 and is not active in the run.
		Assert.Equal(1, Saved("headstart"));
		Assert.Equal(1, Saved("shield"));
		Assert.Equal(2, Saved("finalblast"));
		Assert.NotNull(Game.Player.GetActiveBoost<HeadStart>());
		Assert.NotNull(Game.Player.GetActiveBoost<ShieldBoost>());
		Assert.Null(Game.Player.GetActiveBoost<FinalBlast>());
		EngineLoop.RunSeconds(1f);
		Assert.True(Game.MovementMultiplier > 2f);
	}

	/// <summary>
	/// Only upgrades. A powerup already at or above the level is left as it is.
	/// </summary>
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

	[Fact]
	public void PowerupsPickedUpInTheRunStartTheirEffects()
	{
		// Brings every powerup type to level 1 or higher before the run.
		foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
		{
			SetPowerupLevel(type, 1);
		}
		ToBoostSelection();
		Go();
		// Skates, jumping holes and enemies, until a rocket is held. By then the score, shield and
		// cloud powerups must also be active, and a second later the player flies above y 0.5.
		Assert.True(SkateUntil(() => Has(PowerupType.Rocket), 1500));
		Assert.True(Has(PowerupType.Score2x) && Has(PowerupType.Shield) && Has(PowerupType.Cloud));
		EngineLoop.RunSeconds(1f);
		Assert.True(Game.Player.IsFlying);
		Assert.True(Game.Player.transform.position.y > 0.5f);
	}

	/// <summary>
	/// Measures one magnet in game time (Time.time), from pickup to expiry, on a fresh boost
	/// selection and run for each call.
	/// </summary>
	float MagnetSeconds()
	{
		ToBoostSelection();
		Go();
		Assert.True(EngineLoop.RunUntil(() => Has(PowerupType.Magnet), 1500));
		float start = Time.time;
		Assert.True(EngineLoop.RunUntil(() => !Has(PowerupType.Magnet), 1500));
		return Time.time - start;
	}

	[Fact]
	public void PowerupLengthFollowsItsUpgradeLevel()
	{
		SetPowerupLevel(PowerupType.Magnet, 1);
		float levelOne = MagnetSeconds();
		// Two upgrades take the magnet from level 1 to level 3. The ranges expect about 4.6 s,
		// then about 6.0 s, so each level adds roughly (6.0 - 4.6) / 2 = 0.7 s.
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
		GameSessionSuperSkate word = Game.Session.SuperSkate;
		// After two letters the word is still incomplete and super skate is off. It must switch
		// on, with SuperSkateView as the overlay, only once the word is complete, then end with
		// the game still in Playing.
		Assert.True(SkateUntil(() => word.LetterIndex == 2, 1500));
		Assert.False(word.AllLettersCollected);
		Assert.False(Game.Player.SuperSkateModeActive);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.SuperSkateModeActive, 1500));
		Assert.True(word.AllLettersCollected);
		Assert.IsType<SuperSkateView>(Game.GameMenu.OverlayViews.ActiveView);
		Assert.True(EngineLoop.RunUntil(() => !Game.Player.SuperSkateModeActive, 900));
		EngineLoop.RunSeconds(2f);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
	}

	[Fact]
	public void ShieldButtonSpendsAChargeElseOffersAPaidOneThatBillingLeavesUnpaid()
	{
		ToBoostSelection();
		Go();
		PurchaseRecords records = Profile.purchaseRecords;
		// Sets the shield charges to exactly 1 by adding 1 minus the current count. For example, 3
		// held adds -2, and 0 held adds 1.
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
		// With no charge left, the tap raises one platform alert, and AnswerOther makes it take
		// the other answer. The finally clears the flag even if an assert fails, so later tests
		// get the default answer.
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

	/// <summary>
	/// Removes board "9" from the profile. If it was the current board, the first remaining board
	/// becomes current, so Current never points at a removed entity.
	/// </summary>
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
		Game.Director.SuperSkateDatabase.ShuffleWords(1);
		int before = tokens.GetTokenLevel("thunder_token");
		// Reseeds Unity's random number generator and starts a new run until one offers a token,
		// failing at seed 20. Each StartRun passes through the main menu first.
		for (int seed = 1; tokens.TokenThisRun == null; seed++)
		{
			Assert.True(seed < 20);
			UnityEngine.Random.seed = seed;
			StartRun();
		}
		// Once the token is picked up, its level must be one higher and TokenThisRun cleared.
		Assert.True(SkateUntil(() => tokens.TokenPickedUp != null, 6000));
		Assert.Equal(before + 1, tokens.GetTokenLevel("thunder_token"));
		Assert.Null(tokens.TokenThisRun);
	}

	[Fact]
	public void TokenCountReachingItsAmountGrantsItsBoardAtTheMenu()
	{
		TokenManager tokens = Profile.Tokens;
		DropThunderBoard();
		tokens.IncrementToken("thunder_token", Math.Max(0, 4 - tokens.GetTokenLevel("thunder_token")));
		ToBoostSelection();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.DoesNotContain(Profile.Boards.Entities, b => b.DefinitionID == "9");
		tokens.IncrementToken("thunder_token", 1);
		ToBoostSelection();
		Game.CurrentState = Game.State.MainMenu;
		EngineLoop.Run(5);
		Assert.Equal("9", Profile.Boards.Current.DefinitionID);
		bool ok;
		Assert.Contains(UserSettingsManager.Load(out ok).Boards.Entities, b => b.DefinitionID == "9");
	}
}
