/*
 * Checks how enemies end a run in which the player never jumps. One test tops the shield stock up
 * to one, uses it against the first flying enemy found ahead and expects the next enemy to kill
 * the player and the continue offer to open; the other expects a peeking enemy's pivot to rise
 * from zero before it kills the player as a drone.
 */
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

	[Fact]
	public void TheShieldSurvivesTheLevelsFirstEnemyAndTheNextOneHitsARunThatDoesNotJump()
	{
		StartRun();
		// Adds 1 minus the current count, so the stock becomes exactly one: 3 held adds -2, 0 held
		// adds 1.
		Profile.purchaseRecords.addShopItem(ShopItemType.ShieldOnce, 1 - Profile.purchaseRecords.getShopItemCount(ShopItemType.ShieldOnce));
		Assert.True(SkateUntil(() => EnemyAhead(float.MaxValue) is FlyingEnemy, 9000));
		FlyingEnemy missile = (FlyingEnemy)EnemyAhead(float.MaxValue);
		Tap(Game.GameMenu.GetView<InGameView>(), "useShieldButton");
		// Either outcome stops the wait; the next line then requires that the missile vanished
		// while the player lived.
		Assert.True(EngineLoop.RunUntil(() => Game.Player.IsDead || !missile.pivot.gameObject.activeSelf, 900));
		Assert.False(Game.Player.IsDead);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.IsDead, 3000));
		Assert.Contains(Game.Session.DeathType, new[] { GameSession.GameDeathType.Spycam, GameSession.GameDeathType.Drone, GameSession.GameDeathType.Missile });
		Assert.True(EngineLoop.RunUntil(() => Game.GameMenu.OverlayViews.ActiveView is ContinueView, 300));
	}

	[Fact]
	public void ThePeekingEnemyRisesAsTheRiderComesNearAndHitsARunThatDoesNotJump()
	{
		StartRun();
		Assert.True(SkateUntil(() => EnemyAhead(float.MaxValue) is PeekingEnemy, 20000));
		PeekingEnemy peeking = (PeekingEnemy)EnemyAhead(float.MaxValue);
		Assert.Equal(0f, peeking.pivot.localPosition.y);
		Assert.True(EngineLoop.RunUntil(() => peeking.pivot.localPosition.y > 0f || Game.Player.IsDead, 3000));
		Assert.False(Game.Player.IsDead);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.IsDead, 3000));
		Assert.Equal(GameSession.GameDeathType.Drone, Game.Session.DeathType);
	}
}
