/*
 * Starts runs with a chosen pet, board, character or boost and checks what each does during play:
 * pets picking up power-ups or coins, boosts catching a fall, and a character's coin ball clearing
 * a cone. The With helper swaps the equipped entity for one test and always puts it back after
 * returning to the main menu.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PetTests : GameTest
{
	public PetTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>
	/// Gives each listed boost an amount of 1 before tapping its button, so it can be selected
	/// without buying. The definition id is the lower-cased button name.
	/// </summary>
	void StartRunWithBoosts(params string[] ids)
	{
		ToBoostSelection();
		foreach (string id in ids)
		{
			Profile.Boosts.Entities.First(b => b.DefinitionID == id.ToLower()).Amount = 1;
			Tap(Game.GameMenu.GetView<BoostView>(), "BoostMenu/" + id);
		}
		Go();
	}

	bool Has(PowerupType type)
	{
		return Game.Player.GetActivePowerupFromType(type) != null;
	}

	/// <summary>
	/// Equips the entity with the given id on the manager for the length of run. If the profile
	/// lacks it, one is created from the manager's database and removed again afterwards. The
	/// finally block returns to the main menu and restores the previous entity even when run
	/// throws.
	/// </summary>
	void With<D, T>(EntityManager<D, T> manager, string id, Action run) where D : EntityDefinition<D>, new() where T : Entity<T, D>, new()
	{
		T old = manager.Current;
		T entity = manager.Entities.FirstOrDefault(e => e.DefinitionID == id);
		bool added = entity == null;
		if (added)
		{
			entity = manager.Create(manager.Database.Get(id));
		}
		manager.Current = entity;
		try
		{
			run();
		}
		finally
		{
			AtMainMenu(0, true);
			manager.Current = old;
			if (added)
			{
				manager.Entities.Remove(entity);
			}
		}
	}

	void WithPet(string id, Action run)
	{
		// The pet manager is initialized from the database resource first, so With can create a
		// pet the profile does not own.
		Profile.Pets.Initialize(Resources.Load<PetDatabase>("Pets/PetDatabase"));
		With(Profile.Pets, id, run);
	}

	[Theory]
	[InlineData("dog", PowerupType.Shield)]
	[InlineData("racoon", PowerupType.Score2x)]
	public void PetGrabsItsPowerupOutOfTheRunnersReach(string pet, PowerupType type)
	{
		// Upgrades until the power-up is at least level 1; if it is already there, the loop is
		// skipped.
		while (Profile.Powerups.GetPowerupLevel(type) < 1)
		{
			Profile.Powerups.UpgradePowerup(type);
		}
		WithPet(pet, () =>
		{
			StartRunWithBoosts();
			// A fixed seed makes spawning repeatable. The runner being below 0.5 when the power-up
			// turns active shows it was not jumping for it.
			UnityEngine.Random.seed = 1;
			Assert.True(EngineLoop.RunUntil(() => Has(type), 1500));
			Assert.True(Game.Player.transform.position.y < 0.5f);
		});
	}

	[Fact]
	public void ParrotFliesUpToACoinTheRunnerPassedBeneath()
	{
		WithPet("parrot", () =>
		{
			Transform parrot = Profile.Pets.CurrentPet.transform;
			StartRunWithBoosts();
			// The parrot must rise above 2.9 while more than one unit behind the runner, who stays
			// low.
			Assert.True(EngineLoop.RunUntil(() => parrot.position.y > 2.9f && parrot.position.x < Game.Player.transform.position.x - 1f, 1500));
			Assert.True(Game.Player.transform.position.y < 0.5f);
		});
	}

	bool Continue()
	{
		return Game.GameMenu.OverlayViews.ActiveView is ContinueView;
	}

	/// <summary>
	/// Waits for the boost's rescue to speed the runner up, with the multiplier above 1.5, rather
	/// than the continue offer appearing. It then waits for the boost to end and checks a second
	/// later that the run goes on with the runner above -0.5.
	/// </summary>
	void FallAndGetRescued<T>() where T : BoostBehaviour
	{
		Assert.NotNull(Game.Player.GetActiveBoost<T>());
		Assert.True(EngineLoop.RunUntil(() => Game.MovementMultiplier > 1.5f || Continue(), 1500));
		Assert.False(Continue());
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.GetActiveBoost<T>() == null, 900));
		EngineLoop.RunSeconds(1f);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.True(Game.Player.transform.position.y > -0.5f);
	}

	[Fact]
	public void ReboundSavesTheBouncersRiderFromOneFall()
	{
		With(Profile.Boards, "2", () =>
		{
			StartRunWithBoosts();
			FallAndGetRescued<Rebound>();
			// The rescue works once: the next fall leads to the continue offer.
			Assert.True(EngineLoop.RunUntil(Continue, 1500));
		});
	}

	[Fact]
	public void FinalBlastRescuesFromAFallAndFliesOn()
	{
		StartRunWithBoosts("FinalBlast");
		// Starting the run spends the single unit that StartRunWithBoosts gave the boost.
		Assert.Equal(0, Profile.Boosts.Entities.First(b => b.DefinitionID == "finalblast").Amount);
		FinalBlast blast = Game.Player.GetActiveBoost<FinalBlast>();
		FallAndGetRescued<FinalBlast>();
		Assert.True(blast.IsActivated);
	}

	[Fact]
	public void MiasCoinBallExplodesAConeBesideHer()
	{
		With(Profile.Characters, "1", () =>
		{
			StartRunWithBoosts();
			CoinBall ball = Game.Player.GetActiveBoost<CoinBall>();
			Assert.True(ball.rotationPivot.gameObject.activeSelf);
			// Passes once any spawned traffic cone has its cone pivot switched off, while the
			// runner is not stumbling.
			Assert.True(EngineLoop.RunUntil(() => Game.LevelSpawner.GameElementSpawner.SpawnedElements.OfType<TrafficCone>().Any(c => !c.conePivot.gameObject.activeSelf), 1500));
			Assert.False(Game.Player.IsStumbling);
		});
	}
}
