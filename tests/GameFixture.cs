using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the game once, as the start program does, on a fresh data folder.</summary>
public class GameFixture : IDisposable
{
	public LoadingView Loading;
	public Game Game;

	public GameFixture()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "skate-tests-" + Guid.NewGuid().ToString("N")));
		StandInServers.StartAll();
		Loading = Program.Boot();
		EngineLoop.RunUntil(() => (Game = UnityEngine.Object.FindObjectOfType<Game>()) != null && Game.CurrentState == Game.State.MainMenu, 3000);
	}

	public void Dispose()
	{
		StandInServers.StopAll();
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
