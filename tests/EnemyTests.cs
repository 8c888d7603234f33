using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class EnemyTests : GameTest
{
	public EnemyTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>A run that meets the missile without jumping, with or without the shield powerup.</summary>
	FlyingEnemy MeetMissile(bool shield)
	{
		StartRun();
		PushLevel("InRunMissile");
		FlyingEnemy missile = null;
		Assert.True(EngineLoop.RunUntil(() => (missile = Game.LevelSpawner.GameElementSpawner.SpawnedElements.ToList().OfType<FlyingEnemy>().FirstOrDefault()) != null, 1500));
		if (shield)
			Game.UsePowerup("shield", Game.Player);
		float x = missile.transform.position.x;
		Assert.True(EngineLoop.RunUntil(() => Game.Player.IsDead || Game.Player.transform.position.x > x + 3f, 600));
		return missile;
	}

	[Fact]
	public void AMissileHitsARunThatDoesNotJumpButNotThroughTheShield()
	{
		MeetMissile(false);
		Assert.Equal(GameSession.GameDeathType.Missile, Game.Session.DeathType);
		Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is ContinueView, 300));
		FlyingEnemy missile = MeetMissile(true);
		Assert.False(Game.Player.IsDead);
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.False(missile.pivot.gameObject.activeSelf);
	}
}
