using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PetTests
{
	readonly GameFixture fixture;

	public PetTests(GameFixture fixture)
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

	void ToMenu()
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
	}

	void StartRun()
	{
		ToMenu();
		Tap(Game.GameMenu.GetView<MainMenuView>(), "PlayButton");
		Assert.True(EngineLoop.RunUntil(() => Game.InBoostSelectionMode, 600));
	}

	void Go()
	{
		Tap(Game.GameMenu.GetView<BoostView>(), "GoButton");
		Assert.True(EngineLoop.RunUntil(() => !Game.InBoostSelectionMode, 100));
	}

	void StartRunWithBoosts(params string[] ids)
	{
		foreach (Boost boost in Profile.Boosts.Entities)
		{
			boost.IsActivated = false;
		}
		StartRun();
		foreach (string id in ids)
		{
			Profile.Boosts.Entities.First(b => b.DefinitionID == id.ToLower()).Amount = 1;
			Tap(Game.GameMenu.GetView<BoostView>(), "BoostMenu/" + id);
		}
		Go();
	}

	void PushModule(string level)
	{
		Game.LevelSpawner.PushLevel(Resources.Load<Level>("Levels/" + level), 1);
	}

	bool Has(PowerupType type)
	{
		return Game.Player.GetActivePowerupFromType(type) != null;
	}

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
			ToMenu();
			manager.Current = old;
			if (added)
			{
				manager.Entities.Remove(entity);
			}
		}
	}

	void WithPet(string id, Action run)
	{
		Profile.Pets.Initialize(Resources.Load<PetDatabase>("Pets/PetDatabase"));
		With(Profile.Pets, id, run);
	}

	[Theory]
	[InlineData("dog", PowerupType.Shield)]
	[InlineData("racoon", PowerupType.Score2x)]
	public void PetGrabsItsPowerupOutOfTheRunnersReach(string pet, PowerupType type)
	{
		while (Profile.Powerups.GetPowerupLevel(type) < 1)
		{
			Profile.Powerups.UpgradePowerup(type);
		}
		WithPet(pet, () =>
		{
			StartRunWithBoosts();
			UnityEngine.Random.seed = 1;
			PushModule("InRunPets");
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
			PushModule("InRunPets");
			Assert.True(EngineLoop.RunUntil(() => parrot.position.y > 2.9f && parrot.position.x < Game.Player.transform.position.x - 1f, 1500));
			Assert.True(Game.Player.transform.position.y < 0.5f);
		});
	}

	bool Continue()
	{
		return Game.GameMenu.OverlayViews.ActiveView is ContinueView;
	}

	void FallAndGetRescued<T>() where T : BoostBehaviour
	{
		Assert.NotNull(Game.Player.GetActiveBoost<T>());
		PushModule("InRunGap");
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
			PushModule("InRunGap");
			Assert.True(EngineLoop.RunUntil(Continue, 1500));
		});
	}

	[Fact]
	public void FinalBlastRescuesFromAFallAndFliesOn()
	{
		StartRunWithBoosts("FinalBlast");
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
			PushModule("InRunCone");
			Assert.True(EngineLoop.RunUntil(() => Game.LevelSpawner.GameElementSpawner.SpawnedElements.OfType<TrafficCone>().Any(c => !c.conePivot.gameObject.activeSelf), 1500));
		});
	}
}
