/*
 * Plays runs started from the main menu and checks a fall into the FallingDown state, crossing a
 * cloud bridge with the cloud powerup, and grinding a rail after a jump. Each test first waits
 * until the player is on the ground and out of super-skate mode. The rail test measures the
 * skating speed and times its jump from it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class FallingTests : GameTest
{
	public FallingTests(GameFixture fixture) : base(fixture)
	{
	}

	/// <summary>A run started from the main menu, the player skating on the ground.</summary>
	void StartRunOnTheGround()
	{
		StartRun();
		Assert.True(EngineLoop.RunUntil(() => !Game.Player.SuperSkateModeActive && Game.Player.controller.isGrounded, 1500));
	}

	[Fact]
	public void FallingThroughTheCloudBridgeEntersFallingDownThenTheContinueOfferThenGameOver()
	{
		StartRunOnTheGround();
		// With no diamonds held, the continue offer is expected to give way to GameOver without
		// any input.
		Profile.Currency.Diamonds = 0;
		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.FallingDown, 1500));
		Assert.NotNull(Game.GameMenu.OverlayViews.ActiveView as ContinueView);
		Assert.Equal(GameSession.GameDeathType.Falling, Game.Session.DeathType);
		FallingDownEnvironment environment = Game.GetGameState<GameStateFallingDown>(Game.State.FallingDown).Environment;
		Assert.True(environment.FollowCamera.enabled);
		EngineLoop.Run(10);
		Vector3 p = Game.Player.transform.position;
		// During the fall the player is expected far to the left, between the environment's start
		// and ground heights.
		Assert.True(p.x < -900f && p.y < environment.startPosition.position.y && p.y > environment.GroundPosition.position.y);

		Assert.True(EngineLoop.RunUntil(() => Game.CurrentState == Game.State.GameOver, 1500));
		Assert.Equal(environment.GroundPosition.position.y, Game.Player.transform.position.y);
	}

	[Fact]
	public void WithTheCloudPowerupTheBridgeCarriesThePlayerOverTheGap()
	{
		StartRunOnTheGround();
		CloudBridge bridge = null;
		// The lambda sets bridge as a side effect to the first CloudBridge ahead of the player, so
		// each call refreshes it.
		Func<bool> bridgeAhead = () => (bridge = UnityEngine.Object.FindObjectsOfType<CloudBridge>().FirstOrDefault(b => b.transform.position.x > Game.Player.transform.position.x)) != null;
		Assert.True(SkateUntil(bridgeAhead, 1500));
		Assert.False(bridge.pivot.activeSelf);
		Assert.True(SkateUntil(() => Game.Player.GetActivePowerupFromType(PowerupType.Cloud) != null && bridgeAhead(), 1500));
		Assert.True(bridge.pivot.activeSelf);
		// The player must pass 12 units beyond the bridge's origin while still playing.
		float end = bridge.transform.position.x + 12f;
		Assert.True(EngineLoop.RunUntil(() => Game.Player.transform.position.x > end || Game.CurrentState != Game.State.Playing, 1500));
		Assert.Equal(Game.State.Playing, Game.CurrentState);
		Assert.False(Game.Player.IsDead);
		Assert.True(Game.Player.transform.position.y > -0.1f);
	}

	[Fact]
	public void ThePlayerGrindsOnTopOfTheRailAfterAJumpButIsNotGrindingOnTheGroundBeforeIt()
	{
		StartRunOnTheGround();
		ModuleGameElementSpawner spawner = Game.LevelSpawner.GameElementSpawner;
		float start = 0f, top = 0f, x0 = Game.Player.transform.position.x;
		EngineLoop.RunSeconds(0.25f);
		// Distance over 0.25 s gives units per second; for example, 2.5 units gives a speed of 10.
		float speed = (Game.Player.transform.position.x - x0) / 0.25f;
		// Waits for a Flat module whose rail start, anchor x plus the rail's x, is more than half
		// a second of travel ahead: at speed 10, over 5 units.
		Assert.True(EngineLoop.RunUntil(() => spawner.CurrentModule.ID == "Flat" && (start = spawner.CurrentStartAnchor.x + Rail(spawner).position.x) > Game.Player.transform.position.x + speed * 0.5f, 900));
		top = Rail(spawner).center.y;
		// The jump comes once the rail start is 0.38 s of travel away: at speed 10, within 3.8
		// units.
		Assert.True(EngineLoop.RunUntil(() => Game.Player.transform.position.x > start - speed * 0.38f, 600));
		Assert.False(Game.Player.IsGrinding);
		Assert.True(Game.Player.controller.isGrounded);
		Input.PressKey(KeyCode.Space);
		Assert.True(EngineLoop.RunUntil(() => Game.Player.IsGrinding, 120));
		EngineLoop.Run(3);
		Assert.True(Game.Player.IsGrinding);
		// The player's height must match the rail's centre height to two decimal places.
		Assert.Equal(top, Game.Player.transform.position.y, 2);
		Assert.Equal(GamePlayer.State.Grinding, Game.Player.CurrentState);
		Assert.True(Game.Session.GrindScore > 0);
		Assert.True(EngineLoop.RunUntil(() => !Game.Player.IsGrinding, 300));
		Assert.True(EngineLoop.RunUntil(() => Game.Player.controller.isGrounded && Game.Player.transform.position.y < 0.01f, 120));
		Assert.False(Game.Player.IsDead);
	}

	static SerializedGameElement Rail(ModuleGameElementSpawner spawner)
	{
		// First throws when the module has no element with typeId "Rail".
		return spawner.CurrentModule.elements.First(e => e.typeId == "Rail");
	}
}
