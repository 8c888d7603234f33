/*
 * Keeps Game Center scores and achievement progress in local lists that are saved as JSON in
 * secured player prefs, so they survive restarts until a submit pass clears them. The constructor
 * runs the version check first, then loads both lists, then starts authentication on the fiber
 * pool. In the shown code, authentication reports no player, and the player queries answer through
 * their callback with an error. The submit passes empty the lists and save them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterClient
{
	private bool isSubmittingScores;
	
	public GameCenterClient()
	{
		// Must run before the loads below: on a first run, at version 0, it deletes the saved
		// scores, so the load then starts from an empty dictionary.
		CheckClientVersion();
		
		localScores = PersistedLocalScores;
		localAchievements = PersistedLocalAchievements;
		
		FiberCtrl.Pool.Run(AuthenticateLocalPlayer(), false);
	}
	
	private IEnumerator AuthenticateLocalPlayer()
	{
		yield break;
	}
	
	public void SubmitAllUnsubmittedData()
	{
		FiberCtrl.Pool.Run(SubmitUnsubmittedScores(), false);
		FiberCtrl.Pool.Run(SubmitUnsubmittedAchievements(), false);
	}
	
	private bool authenticationHasCompleted;
	
	// Wait for authentication process to complete
	public IEnumerator WaitForAuthenticationToComplete()
	{
		// Yields one frame per check, and the loop only ends once authenticationHasCompleted is
		// true.
		while(!authenticationHasCompleted)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Maps a leaderboard id to its locally recorded scores and is saved through
	/// PersistedLocalScores.
	/// </summary>
	private Dictionary<string, List<GameCenterLocalScore>> localScores;
	
	private class GameCenterLocalScore
	{
		[JsonSerializable("id")]
		public string leaderboardId {get; set; }
		
		[JsonSerializable("sc")]
		public long score {get; set; }
		
		[JsonSerializable("su")]
		public bool submitted {get; set; }
	}
	
	private const string PREFS_LOCAL_SCORES = "GameCenterClientLocalScores";
	private const string PREFS_LOCAL_ACHIEVMENTS = "GameCenterClientLocalAchievements";
	private const string PREFS_CLIENT_VERSION = "GameCenterClientVersion";
	
	public static string LeaderboardPrefix
	{
		get
		{
			return SystemInfoHelper.BundleIdentifier + ".gcl.";
		}
	}
	
	public static string AchievementPrefix
	{
		get
		{
			return SystemInfoHelper.BundleIdentifier + ".gca.";
		}
	}

	public bool IsPlayerAuthenticated
	{
		get
		{
			return false;
		}
	}
	
	public bool AuthenticationHasCompleted
	{
		get
		{
			return authenticationHasCompleted;
		}
	}

	public string PlayerIdentifier
	{
		get
		{
			return string.Empty;
		}
	}
	
    public IEnumerator GetMe(Action<object, GameCenterPlayer> callback)
	{
		if(IsPlayerAuthenticated)
		{
		}
		else
		{
			// IsPlayerAuthenticated returns false, so callers get this message as the first
			// argument and null as the player.
			callback("Not possible to get Game Center me. Player is not authenticated", null);
		}
		yield break;
	}
	
	public IEnumerator GetFriends(Action<object, List<GameCenterPlayer>> callback)
	{
		if(IsPlayerAuthenticated)
		{
		}
		else
		{
			callback("Not possible to get Game Center friends. Player is not authenticated", null);
		}
		yield break;
	}
	
	public void PlayerLoggedOutHandler()
	{
		// Clear unsubmitted scores
		localScores = new Dictionary<string, List<GameCenterLocalScore>>();
		// Assigning the empty dictionary also overwrites the saved copy, so a later constructor
		// does not reload the previous player's data.
		PersistedLocalScores = localScores;
		
		// Clear unsubmitted achievements.
		localAchievements = new List<GameCenterLocalAchievement>();
		PersistedLocalAchievements = localAchievements;
	}

	public void SubmitScore(int score, string leaderboardId)
	{
	}

	private GameCenterLocalScore GetUnsubmittedScore()
	{
		// Returns the first unsubmitted score across all leaderboards, or null. Dictionary
		// enumeration order decides which leaderboard is checked first.
		foreach (var kv in localScores)
		{
			foreach (var ls in kv.Value)
			{
				if (!ls.submitted)
					return ls;
			}
		}
		return null;
	}
	
	private IEnumerator SubmitUnsubmittedScores()
	{
		localScores.Clear();
		PersistedLocalScores = localScores;
		yield break;
	}

	private static Dictionary<string, List<GameCenterLocalScore>> PersistedLocalScores
	{
		set
		{
			if (value != null)
			{
				// Each list becomes an ArrayList so the whole map serializes as one JSON object
				// keyed by leaderboard id. Null is stored as an empty string.
				var obj = new Hashtable();
				foreach (var kv in value)
				{
					obj.Add(kv.Key, kv.Value.GenericListToArrayList());
				}
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORES, obj.toJson());
			}
			else
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORES, string.Empty);
		}

		get
		{
			var str = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_SCORES, string.Empty);
			var kvScores = new Dictionary<string, List<GameCenterLocalScore>>();
			// An empty string, whether never saved or saved from null, yields an empty dictionary
			// rather than null.
			if (str.Length > 0)
			{
				var table = str.hashtableFromJson();
				foreach (DictionaryEntry kv in table)
				{
					// Assumes each JSON value is an array, and any other shape makes this cast
					// throw.
					kvScores.Add((string)kv.Key, ((ArrayList)kv.Value).ArrayListToGenericList<GameCenterLocalScore>());
				}
			}
			return kvScores;
		}
	}
	
	private class GameCenterLocalAchievement
	{
		[JsonSerializable("id")]
		public string id {get; set; }
		
		[JsonSerializable("pct")]
		public float percentage {get; set; }
		
		[JsonSerializable("su")]
		public bool submitted {get; set; }
	}

	private List<GameCenterLocalAchievement> localAchievements;

	public void SubmitAchievement(string achievementID, float progressPercentage)
	{
	}
	
	private GameCenterLocalAchievement GetUnsubmittedAchievement()
	{
		foreach (var la in localAchievements)
		{
			if (!la.submitted)
				return la;
		}
		return null;
	}

	private bool isSubmittingAchievements;
	
	private IEnumerator SubmitUnsubmittedAchievements()
	{
		localAchievements.Clear();
		PersistedLocalAchievements = localAchievements;
		yield break;
	}
	
	public void EnableCompletionBannerForAchievements()
	{
	}

	private static List<GameCenterLocalAchievement> PersistedLocalAchievements
	{
		set
		{
			if (value != null)
			{
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_ACHIEVMENTS, value.GenericListToArrayList().toJson());
			}
			else
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_ACHIEVMENTS, string.Empty);
		}

		get
		{
			var str = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_ACHIEVMENTS, string.Empty);
			// As with the score getter, an empty string gives an empty list, never null.
			return (str.Length > 0) ? str.arrayListFromJson().ArrayListToGenericList<GameCenterLocalAchievement>() : new List<GameCenterLocalAchievement>();
		}
	}

	private static int PersistedClientVersion
	{
		set
		{
			TactilePlayerPrefs.SetInt(PREFS_CLIENT_VERSION, value);
		}

		get
		{
			// 0 is the default when the key has never been written, and CheckClientVersion treats
			// that as a first run.
			return TactilePlayerPrefs.GetInt(PREFS_CLIENT_VERSION, 0);
		}
	}

	private void CheckClientVersion()
	{
		if (PersistedClientVersion == 0)
		{
			TactilePlayerPrefs.DeleteKey(PREFS_LOCAL_SCORES);
		}
		PersistedClientVersion = 1;
	}
}

[Serializable]
public class GameCenterPlayerJsonSerializable
{
	[JsonSerializable("playerId")]
	public string playerId {get; set; }
	
	[JsonSerializable("alias")]
	public string alias {get; set; }
	
	[JsonSerializable("displayName")]
	public string displayName {get; set; }
	
	[JsonSerializable("isFriend")]
	public bool isFriend {get; set; }
	
	public GameCenterPlayerJsonSerializable()
	{
	}
	
	public GameCenterPlayerJsonSerializable(GameCenterPlayer player)
	{
		playerId = player.playerId;
		alias = player.alias;
		displayName = player.displayName;
		isFriend = player.isFriend;
	}

	public GameCenterPlayer ToGameCenterPlayer()
	{
		// Rebuilds the player from a dictionary that uses the same key names as the JSON
		// attributes above.
		var dict = new Dictionary<string, object>();
		dict["playerId"] = playerId;
		dict["alias"] = alias;
		dict["displayName"] = displayName;
		dict["isFriend"] = isFriend;
		
		return new GameCenterPlayer(dict);
	}
}
