using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the game once, as the start program does, on a fresh data folder.</summary>
public class GameFixture : IDisposable
{
	public LoadingView Loading;
	public Game Game;
	public bool SawIntro;
	public int FreshCoins, FreshDiamonds;
	public bool FreshTutorial;
	public List<string> FreshCharacters, FreshBoards;

	public GameFixture()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "skate-tests-" + Guid.NewGuid().ToString("N")));
		StandInServers.StartAll();
		Loading = Program.Boot();
		EngineLoop.RunUntil(() =>
		{
			if (Game == null)
				Game = UnityEngine.Object.FindObjectOfType<Game>();
			if (Game != null && Loading == null && Game.CurrentState == Game.State.Intro)
				SawIntro = true;
			return SawIntro && Game.CurrentState == Game.State.MainMenu;
		}, 3000);
		UserSettingsManager profile = Game.Director.UserSettings;
		FreshCoins = profile.Currency.Coins;
		FreshDiamonds = profile.Currency.Diamonds;
		FreshTutorial = profile.TutorialActive;
		FreshCharacters = profile.Characters.Entities.Select(c => c.DefinitionID).ToList();
		FreshBoards = profile.Boards.Entities.Select(b => b.DefinitionID).ToList();
	}

	/// <summary>The click NGUI would deliver to the object at this path, then a frame.</summary>
	public void Tap(string path)
	{
		GameObject target = GameObject.Find(path);
		Assert.True(target != null, "no object " + path);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Run(2);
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
