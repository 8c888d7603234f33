// Stand-in for Prime31 Play Game Services (PlayGameServices, GPGManager): a local stand-in player; sign-in, scores and achievements answered through the manager's events and recorded.
using System;
using System.Collections.Generic;

public class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string> finishedSharingEvent;

	internal static void Authenticated(bool succeeded, string value)
	{
		var handler = succeeded ? authenticationSucceededEvent : authenticationFailedEvent;
		if (handler != null)
		{
			handler(value);
		}
	}

	internal static void ScoreSubmitted(string leaderboardId, Dictionary<string, object> data, string error)
	{
		if (error == null && submitScoreSucceededEvent != null)
		{
			submitScoreSucceededEvent(leaderboardId, data);
		}
		else if (error != null && submitScoreFailedEvent != null)
		{
			submitScoreFailedEvent(leaderboardId, error);
		}
	}

	internal static void AchievementUnlocked(string achievementId, string error)
	{
		if (error == null && unlockAchievementSucceededEvent != null)
		{
			unlockAchievementSucceededEvent(achievementId, true);
		}
		else if (error != null && unlockAchievementFailedEvent != null)
		{
			unlockAchievementFailedEvent(achievementId, error);
		}
	}

	internal static void SharingFinished(string error)
	{
		if (finishedSharingEvent != null)
		{
			finishedSharingEvent(error);
		}
	}
}

public class PlayGameServices
{
	public const string LocalPlayerId = "local-player";
	public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
	public static readonly List<string> Achievements = new List<string>();
	public static readonly List<string> Calls = new List<string>();
	static bool signedIn;

	public static bool isSignedIn()
	{
		return signedIn;
	}

	public static void attemptSilentAuthentication()
	{
		Calls.Add("attemptSilentAuthentication");
		GPGManager.Authenticated(signedIn, signedIn ? LocalPlayerId : "not signed in");
	}

	/// <summary>
	/// Signs in at once with no UI and raises the success event before returning, whereas the
	/// Prime31 plugin raises its events later, from the native side.
	/// </summary>
	public static void authenticate()
	{
		Calls.Add("authenticate");
		signedIn = true;
		GPGManager.Authenticated(true, LocalPlayerId);
	}

	public static void submitScore(string leaderboardId, long score)
	{
		Calls.Add("submitScore " + leaderboardId + " " + score);
		if (!signedIn)
		{
			GPGManager.ScoreSubmitted(leaderboardId, null, "not signed in");
			return;
		}
		long best;
		if (!Scores.TryGetValue(leaderboardId, out best) || score > best)
		{
			Scores[leaderboardId] = score;
		}
		var data = new Dictionary<string, object>();
		data["leaderboardId"] = leaderboardId;
		data["score"] = score;
		data["playerId"] = LocalPlayerId;
		GPGManager.ScoreSubmitted(leaderboardId, data, null);
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		Calls.Add("unlockAchievement " + achievementId);
		if (!signedIn)
		{
			GPGManager.AchievementUnlocked(achievementId, "not signed in");
			return;
		}
		if (!Achievements.Contains(achievementId))
		{
			Achievements.Add(achievementId);
		}
		GPGManager.AchievementUnlocked(achievementId, null);
	}

	public static void showShareDialog(string prefillText, string urlToShare)
	{
		Calls.Add("showShareDialog " + prefillText + " " + urlToShare);
		GPGManager.SharingFinished("cancelled");
	}

	public static void showLeaderboards()
	{
		Calls.Add("showLeaderboards");
	}

	public static void showAchievements()
	{
		Calls.Add("showAchievements");
	}
}
