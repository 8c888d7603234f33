/*
 * Builds and posts Open Graph stories through the director's FacebookClient. Each story has an
 * action, an object type, an object instance id and a map of string properties. Each public method
 * is a coroutine that yields the client's post coroutine and passes the caller's callback through
 * unchanged. Every story carries start_time and end_time set to the same current UTC instant, plus
 * fb:explicitly_shared set to "true".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookOpenGraphManager
{
	/// <summary>
	/// The director is used only to reach its FacebookClient when a story is posted.
	/// </summary>
	private GameDirector director;
	
	public FacebookOpenGraphManager(GameDirector director)
	{
		this.director = director;
	}
	
	/// <summary>
	/// Fixed object instance ids: one for new high score stories, and four for medal stories chosen
	/// by finishing position.
	/// </summary>
	private static string NewHighscoreInstanceId = "1394519660815190";
	private static string GoldMedalInstanceId = "1428208880755504";
	private static string SilverMedalInstanceId = "630708520335410";
	private static string BronzeMedalInstanceId = "716015771784608";
	private static string DiplomaMedalInstanceId = "1422649397981625";
	
	public IEnumerator PostSkateSkylineStory(int score, int distance, Action<object> callback)
	{
		// The skyline story reads its instance id from GameSettings when this coroutine runs, not
		// when the manager is built.
		yield return PostSkateSkylineStory(score, distance, GameSettings.GetSettings().SkylineOpenGraphID, callback);
	}
	
	private IEnumerator PostSkateSkylineStory(int score, int distance, string instanceId, Action<object> callback)
	{
		DateTime end = DateTime.UtcNow;
		DateTime start = end;
		// Posts action "skate" on object type "skyline", with score and distance as strings; a
		// score of 1200 is sent as "1200".
		yield return director.FacebookClient.PostOpenGraphStoryCr("skate", "skyline", instanceId, new Dictionary<string, string>
		{
			{"score", score.ToString()},
			{"distance", distance.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	public IEnumerator PostGetNewHighscoreStory(int score, int distance, Action<object> callback)
	{
		// Always uses the fixed new high score instance id.
		yield return PostGetHighscoreStory(score, distance, NewHighscoreInstanceId, callback);
	}
	
	private IEnumerator PostGetHighscoreStory(int score, int distance, string instanceId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		// Posts action "get" on object type "high_score".
		yield return director.FacebookClient.PostOpenGraphStoryCr("get", "high_score", instanceId, new Dictionary<string, string>
		{
			{"score", score.ToString()},
			{"distance", distance.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// The friend's id is passed as the object instance id of a "profile" object, and both scores
	/// are sent as properties.
	/// </summary>
	public IEnumerator PostBeatFriendStory(int score, int friendScore, string friendId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("beat", "profile", friendId, new Dictionary<string, string>
		{
			{"score", score.ToString()},
			{"friend_score", friendScore.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// Purchase and unlock stories carry no custom properties besides the shared time and sharing
	/// fields.
	/// </summary>
	public IEnumerator PostPurchaseSkaterStory(string instanceId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("purchase", "skater", instanceId, new Dictionary<string, string>
		{
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// The new rank is sent as the "rank" property.
	/// </summary>
	public IEnumerator PostRankUpSkaterStory(int newRank, string instanceId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("rank_up", "skater", instanceId, new Dictionary<string, string>
		{
			{"rank", newRank.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// isScooter switches the object type between "scooter" and "board"; the action stays
	/// "purchase" either way.
	/// </summary>
	public IEnumerator PostPurchaseBoardStory(string instanceId, bool isScooter, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("purchase", isScooter ? "scooter" : "board", instanceId, new Dictionary<string, string>
		{
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// Same scooter or board switch as purchases; newLevel 3 is sent as "level" "3".
	/// </summary>
	public IEnumerator PostUpgradeBoardStory(int newLevel, string instanceId, bool isScooter, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("upgrade", isScooter ? "scooter" : "board", instanceId, new Dictionary<string, string>
		{
			{"level", newLevel.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// Posts action "unlock" on object type "powerup", with the caller's instance id.
	/// </summary>
	public IEnumerator PostUnlockPowerupStory(string instanceId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("unlock", "powerup", instanceId, new Dictionary<string, string>
		{
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// Same shape as board upgrades, but with a fixed "powerup" object type.
	/// </summary>
	public IEnumerator PostUpgradePowerupStory(int newLevel, string instanceId, Action<object> callback)
	{
		DateTime start = DateTime.UtcNow;
		DateTime end = start;
		yield return director.FacebookClient.PostOpenGraphStoryCr("upgrade", "powerup", instanceId, new Dictionary<string, string>
		{
			{"level", newLevel.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
	/// <summary>
	/// Position picks the medal: 1 is gold, 2 silver and 3 bronze. Any other value, including 0 or
	/// a negative, picks the diploma id, so position 5 posts the diploma instance with "position"
	/// "5".
	/// </summary>
	public IEnumerator PostWinMedalStory(int score, int position, Action<object> callback)
	{
		DateTime end = DateTime.UtcNow;
		DateTime start = end;
		string instanceId;
		if (position == 1)
			instanceId = GoldMedalInstanceId;
		else if (position == 2)
			instanceId = SilverMedalInstanceId;
		else if (position == 3)
			instanceId = BronzeMedalInstanceId;
		else
			instanceId = DiplomaMedalInstanceId;
		
		yield return director.FacebookClient.PostOpenGraphStoryCr("win", "medal", instanceId, new Dictionary<string, string>
		{
			{"score", score.ToString()},
			{"position", position.ToString()},
			{"start_time", start.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"end_time", end.ToString("yyyy-MM-ddTHH:mm:ss")},
			{"fb:explicitly_shared", "true"},
		}, callback);
	}
	
}
