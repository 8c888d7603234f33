// Stand-in for the maker's CloudClient: device and user records, friends, scores, leagues, ads and purchase reports over CloudInterface.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TactileCloudDevice
{
	private bool pushEnabled;

	internal CloudClient Owner;

	[JsonSerializable("_id")]
	public string DeviceId { get; set; }

	[JsonSerializable("pushEnabled")]
	public bool PushEnabled
	{
		get { return pushEnabled; }
		set
		{
			bool changed = pushEnabled != value;
			pushEnabled = value;
			if (changed && Owner != null)
			{
				Owner.DeviceChanged();
			}
		}
	}
}

public class CloudClient
{
	private const string PREFS_USER = "CloudClientUser";
	private const string PREFS_FRIENDS = "CloudClientFriends";
	private const string PREFS_DEVICE = "CloudClientDevice";

	private CloudInterface cloud;

	public event Action<TactileCloudUser> UserChanged;

	public CloudClient(FacebookClient facebookClient)
	{
		cloud = new CloudInterface(Constants.CLOUD_URL, SystemInfoHelper.BundleIdentifier, SystemInfoHelper.BundleVersion, Constants.SHARED_GAME_SECRET, SystemInfoHelper.DeviceID, Constants.APS_ENVIRONMENT);
		CachedMe = Load<TactileCloudUser>(PlayerPrefs.GetString(PREFS_USER, string.Empty));
		ArrayList friends = MiniJSON.jsonDecode(PlayerPrefs.GetString(PREFS_FRIENDS, string.Empty)) as ArrayList;
		if (friends != null)
		{
			CachedFriends = new List<TactileCloudUser>();
			foreach (Hashtable friend in friends)
			{
				CachedFriends.Add(JsonSerializer.HashtableToObject<TactileCloudUser>(friend));
			}
		}
		CachedDevice = Load<TactileCloudDevice>(PlayerPrefs.GetString(PREFS_DEVICE, string.Empty));
		if (CachedDevice != null)
		{
			CachedDevice.Owner = this;
		}
		facebookClient.Cloud = this;
		FiberCtrl.Pool.Run(RegisterDeviceCr(), false);
	}

	public TactileCloudUser CachedMe { get; private set; }

	public List<TactileCloudUser> CachedFriends { get; private set; }

	public TactileCloudDevice CachedDevice { get; private set; }

	public bool HasValidUser
	{
		get { return CachedMe != null && !string.IsNullOrEmpty(CachedMe.CloudId); }
	}

	public bool HasValidDevice
	{
		get { return CachedDevice != null && !string.IsNullOrEmpty(CachedDevice.DeviceId); }
	}

	private string UserId
	{
		get { return HasValidUser ? CachedMe.CloudId : null; }
	}

	public TactileCloudUser GetUserForCloudId(string cloudId)
	{
		if (HasValidUser && CachedMe.CloudId == cloudId)
		{
			return CachedMe;
		}
		if (CachedFriends != null)
		{
			foreach (TactileCloudUser friend in CachedFriends)
			{
				if (friend.CloudId == cloudId)
				{
					return friend;
				}
			}
		}
		return null;
	}

	public void ClearCachedAndPersistedUserData()
	{
		CachedMe = null;
		CachedFriends = null;
		PlayerPrefs.DeleteKey(PREFS_USER);
		PlayerPrefs.DeleteKey(PREFS_FRIENDS);
		PlayerPrefs.Save();
		if (UserChanged != null)
		{
			UserChanged(null);
		}
	}

	private IEnumerator RegisterDeviceCr()
	{
		Response r = new Response();
		IEnumerator e = cloud.StartRequest("/device/v1/register", new Hashtable { { "pushEnabled", CachedDevice == null || CachedDevice.PushEnabled } }, AuthMode.Device, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error == null)
		{
			CachedDevice = JsonSerializer.HashtableToObject<TactileCloudDevice>((Hashtable)r.data["device"]);
			CachedDevice.Owner = this;
			Save(PREFS_DEVICE, CachedDevice);
		}
	}

	internal void DeviceChanged()
	{
		Save(PREFS_DEVICE, CachedDevice);
		FiberCtrl.Pool.Run(cloud.StartRequest("/device/v1/update", new Hashtable { { "pushEnabled", CachedDevice.PushEnabled } }, AuthMode.Device, new Response()), false);
	}

	internal IEnumerator RegisterUserCr(FacebookUser me)
	{
		Response r = new Response();
		IEnumerator e = cloud.StartRequest("/user/v1/register", new Hashtable { { "facebookId", me.Id }, { "displayName", me.Name } }, AuthMode.Device, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			yield break;
		}
		TactileCloudUser user = JsonSerializer.HashtableToObject<TactileCloudUser>((Hashtable)r.data["user"]);
		bool changed = !HasValidUser || CachedMe.CloudId != user.CloudId;
		if (changed)
		{
			CachedMe = user;
			CachedFriends = null;
		}
		else
		{
			CachedMe.FacebookId = user.FacebookId;
			CachedMe.DisplayName = user.DisplayName;
		}
		Save(PREFS_USER, CachedMe);
		CloudInterface.FriendsAndUserSettingsResponse fr = new CloudInterface.FriendsAndUserSettingsResponse();
		e = cloud.GetFriendsAndUserSettings(CachedMe.CloudId, fr);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (fr.error == null)
		{
			CachedFriends = new List<TactileCloudUser>(fr.Friends);
			ArrayList list = new ArrayList();
			foreach (TactileCloudUser friend in CachedFriends)
			{
				list.Add(JsonSerializer.ObjectToHashtable(friend));
			}
			PlayerPrefs.SetString(PREFS_FRIENDS, MiniJSON.jsonEncode(list));
			PlayerPrefs.Save();
		}
		if (changed && UserChanged != null)
		{
			UserChanged(CachedMe);
		}
	}

	public IEnumerator SubmitScore(int score, int videoId, Action<object, CloudScore, int, int, DateTime> callback)
	{
		CloudInterface.TournamentSubmitScoreResponse r = new CloudInterface.TournamentSubmitScoreResponse();
		IEnumerator e = cloud.TournamentSubmitScore(UserId, score, videoId, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null, 0, 0, DateTime.UtcNow);
		}
		else
		{
			callback(null, r.Score, r.TournamentId, r.TournamentEndsInSeconds, DateTime.UtcNow);
		}
	}

	public IEnumerator GetScores(Action<object, List<CloudScore>, int, int, DateTime> callback)
	{
		CloudInterface.TournamentGetScoresResponse r = new CloudInterface.TournamentGetScoresResponse();
		return Tournament(cloud.TournamentGetScores(UserId, r), r, callback);
	}

	public IEnumerator GetLastScores(Action<object, List<CloudScore>, int, int, DateTime> callback)
	{
		CloudInterface.TournamentGetScoresResponse r = new CloudInterface.TournamentGetScoresResponse();
		return Tournament(cloud.TournamentGetLastScores(UserId, r), r, callback);
	}

	private IEnumerator Tournament(IEnumerator e, CloudInterface.TournamentGetScoresResponse r, Action<object, List<CloudScore>, int, int, DateTime> callback)
	{
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null, 0, 0, DateTime.UtcNow);
		}
		else
		{
			callback(null, r.Scores, r.TournamentId, r.TournamentEndsInSeconds, DateTime.UtcNow);
		}
	}

	public IEnumerator LeagueSubmitScore(int score, int videoId, Action<object, CloudScore, int, int, int, DateTime> callback)
	{
		CloudInterface.LeagueSubmitScoreResponse r = new CloudInterface.LeagueSubmitScoreResponse();
		IEnumerator e = cloud.LeagueSubmitScore(UserId, score, videoId, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null, 0, 0, 0, DateTime.UtcNow);
		}
		else
		{
			callback(null, r.Score, r.PeriodId, r.LeagueId, r.LeagueEndsInSeconds, DateTime.UtcNow);
		}
	}

	public IEnumerator LeagueGetScores(Action<object, List<CloudScore>, List<TactileCloudUser>, int, int, int, DateTime> callback)
	{
		CloudInterface.LeagueGetScoresResponse r = new CloudInterface.LeagueGetScoresResponse();
		return League(cloud.LeagueGetScores(UserId, r), r, callback);
	}

	public IEnumerator LeagueGetLastScores(Action<object, List<CloudScore>, List<TactileCloudUser>, int, int, int, DateTime> callback)
	{
		CloudInterface.LeagueGetScoresResponse r = new CloudInterface.LeagueGetScoresResponse();
		return League(cloud.LeagueGetLastScores(UserId, r), r, callback);
	}

	public IEnumerator LeagueGetScoresForScore(int score, Action<object, List<CloudScore>, List<TactileCloudUser>, int, int, int, DateTime> callback)
	{
		CloudInterface.LeagueGetScoresResponse r = new CloudInterface.LeagueGetScoresResponse();
		return League(cloud.LeagueGetScoresForScore(score, r), r, callback);
	}

	public IEnumerator LeagueGetScoresForSpecificLeague(int periodId, int leagueId, Action<object, List<CloudScore>, List<TactileCloudUser>, int, int, int, DateTime> callback)
	{
		CloudInterface.LeagueGetScoresResponse r = new CloudInterface.LeagueGetScoresResponse();
		return League(cloud.LeagueGetScoresForSpecificLeague(periodId, leagueId, r), r, callback);
	}

	private IEnumerator League(IEnumerator e, CloudInterface.LeagueGetScoresResponse r, Action<object, List<CloudScore>, List<TactileCloudUser>, int, int, int, DateTime> callback)
	{
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null, null, 0, 0, 0, DateTime.UtcNow);
		}
		else
		{
			callback(null, r.Scores, new List<TactileCloudUser>(r.Users), r.PeriodId, r.LeagueId, r.LeagueEndsInSeconds, DateTime.UtcNow);
		}
	}

	public IEnumerator ReportPurchase(string base64EncodedTransactionReceipt, Dictionary<string, string> eventParams, Action<object, Hashtable, bool, bool> callback)
	{
		CloudInterface.PurchaseResponse r = new CloudInterface.PurchaseResponse();
		IEnumerator e = cloud.ReportPurchase(base64EncodedTransactionReceipt, eventParams, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null, false, false);
		}
		else
		{
			callback(null, r.Receipt, r.IsNew, r.IsSandbox);
		}
	}

	public IEnumerator SpecialEventSubmit(string userId, int videoId, Hashtable data, string facebookId, List<string> twitterIds, Action<object> callback)
	{
		Response r = new Response();
		IEnumerator e = cloud.SpecialEventSubmit(userId, videoId, data, facebookId, twitterIds, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		callback(r.error);
	}

	public IEnumerator AdsGetPriority(Action<object, Dictionary<string, Dictionary<string, List<string>>>> callback)
	{
		return Ads("/ads/v1/get-priority", new Hashtable(), callback);
	}

	public IEnumerator AdsReportImpression(string adType, string adLocation, string provider, Action<object, Dictionary<string, Dictionary<string, List<string>>>> callback)
	{
		return Ads("/ads/v1/report-impression", new Hashtable { { "type", adType }, { "location", adLocation }, { "provider", provider } }, callback);
	}

	public IEnumerator AdsReportRequest(string adType, string adLocation, string provider, Action<object> callback)
	{
		return Ads("/ads/v1/report-request", new Hashtable { { "type", adType }, { "location", adLocation }, { "provider", provider } }, (err, priorities) => callback(err));
	}

	private IEnumerator Ads(string path, Hashtable body, Action<object, Dictionary<string, Dictionary<string, List<string>>>> callback)
	{
		Response r = new Response();
		IEnumerator e = cloud.StartRequest(path, body, AuthMode.Device, r);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		if (r.error != null)
		{
			callback(r.error, null);
			yield break;
		}
		Dictionary<string, Dictionary<string, List<string>>> priorities = new Dictionary<string, Dictionary<string, List<string>>>();
		Hashtable types = r.data["priorities"] as Hashtable ?? new Hashtable();
		foreach (DictionaryEntry type in types)
		{
			Dictionary<string, List<string>> locations = new Dictionary<string, List<string>>();
			foreach (DictionaryEntry location in (Hashtable)type.Value)
			{
				List<string> providers = new List<string>();
				foreach (object provider in (ArrayList)location.Value)
				{
					providers.Add((string)provider);
				}
				locations[(string)location.Key] = providers;
			}
			priorities[(string)type.Key] = locations;
		}
		callback(null, priorities);
	}

	private static T Load<T>(string json) where T : class, new()
	{
		Hashtable table = MiniJSON.jsonDecode(json) as Hashtable;
		return table != null ? JsonSerializer.HashtableToObject<T>(table) : null;
	}

	private static void Save(string key, object value)
	{
		PlayerPrefs.SetString(key, MiniJSON.jsonEncode(JsonSerializer.ObjectToHashtable(value)));
		PlayerPrefs.Save();
	}
}
