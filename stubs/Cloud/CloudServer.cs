// Stand-in for the maker's cloud service: devices, users and friends, weekly tournaments and leagues, purchase, special event and ads reports, kept in the saved-data folder across restarts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class CloudServer : StandInHttpServer
{
	private class User
	{
		public string Id;
		public string FacebookId;
		public string DisplayName;
		public HashSet<string> FriendFacebookIds = new HashSet<string>();

		public Hashtable ToTable()
		{
			return new Hashtable { { "_id", Id }, { "facebookId", FacebookId }, { "displayName", DisplayName } };
		}
	}

	private class Score
	{
		public int Value;
		public int VideoId;
	}

	public static TimeSpan TimeOffset { get; set; }

	public static readonly TimeSpan PeriodLength = TimeSpan.FromDays(7);

	public int[] LeagueTierScores = { 0, 10000, 50000, 150000 };
	public Hashtable AdPriorities = new Hashtable
	{
		{ "interstitial", new Hashtable { { "startSession", new ArrayList { "AmazonAds" } }, { "sceneTransitions", new ArrayList { "AmazonAds" } } } },
		{ "video", new Hashtable { { "coins", new ArrayList { "AmazonAds" } } } }
	};
	public readonly List<string> AdReports = new List<string>();
	public readonly List<Hashtable> SpecialEventEntries = new List<Hashtable>();

	private Dictionary<string, Hashtable> devices = new Dictionary<string, Hashtable>();
	private List<User> users = new List<User>();
	private Dictionary<string, Score> tournamentScores = new Dictionary<string, Score>();
	private Dictionary<string, Score> leagueScores = new Dictionary<string, Score>();
	private Dictionary<string, int> userLeagues = new Dictionary<string, int>();
	private Dictionary<string, Hashtable> purchases = new Dictionary<string, Hashtable>();

	private static string StateFile
	{
		get { return Path.Combine(UnityEngine.Application.persistentDataPath, "CloudServer.json"); }
	}

	public CloudServer()
	{
		Hashtable state = File.Exists(StateFile) ? MiniJSON.jsonDecode(File.ReadAllText(StateFile)) as Hashtable : null;
		if (state == null)
		{
			return;
		}
		foreach (DictionaryEntry d in (Hashtable)state["devices"])
		{
			devices[(string)d.Key] = (Hashtable)d.Value;
		}
		foreach (Hashtable u in (ArrayList)state["users"])
		{
			users.Add(new User { Id = (string)u["_id"], FacebookId = (string)u["facebookId"], DisplayName = (string)u["displayName"], FriendFacebookIds = new HashSet<string>(((ArrayList)u["friends"]).Cast<string>()) });
		}
		LoadScores(tournamentScores, (Hashtable)state["tournamentScores"]);
		LoadScores(leagueScores, (Hashtable)state["leagueScores"]);
		foreach (DictionaryEntry l in (Hashtable)state["userLeagues"])
		{
			userLeagues[(string)l.Key] = Convert.ToInt32(l.Value);
		}
		foreach (DictionaryEntry p in (Hashtable)state["purchases"])
		{
			purchases[(string)p.Key] = (Hashtable)p.Value;
		}
	}

	private static void LoadScores(Dictionary<string, Score> table, Hashtable saved)
	{
		foreach (DictionaryEntry s in saved)
		{
			ArrayList score = (ArrayList)s.Value;
			table[(string)s.Key] = new Score { Value = Convert.ToInt32(score[0]), VideoId = Convert.ToInt32(score[1]) };
		}
	}

	private static Hashtable SaveScores(Dictionary<string, Score> table)
	{
		Hashtable saved = new Hashtable();
		foreach (KeyValuePair<string, Score> s in table)
		{
			saved[s.Key] = new ArrayList { s.Value.Value, s.Value.VideoId };
		}
		return saved;
	}

	private void Save()
	{
		ArrayList savedUsers = new ArrayList();
		foreach (User u in users)
		{
			Hashtable user = u.ToTable();
			user["friends"] = new ArrayList(u.FriendFacebookIds.ToList());
			savedUsers.Add(user);
		}
		Hashtable state = new Hashtable
		{
			{ "devices", new Hashtable(devices) }, { "users", savedUsers }, { "tournamentScores", SaveScores(tournamentScores) },
			{ "leagueScores", SaveScores(leagueScores) }, { "userLeagues", new Hashtable(userLeagues) }, { "purchases", new Hashtable(purchases) }
		};
		File.WriteAllText(StateFile, MiniJSON.jsonEncode(state));
	}

	public string AddUser(string facebookId, string displayName, params string[] friendFacebookIds)
	{
		lock (this)
		{
			User user = Register(facebookId, displayName);
			user.FriendFacebookIds.UnionWith(friendFacebookIds);
			return user.Id;
		}
	}

	public void AddTournamentScore(string userId, int score)
	{
		lock (this)
		{
			Submit(tournamentScores, Period + "/" + userId, score, 0);
		}
	}

	public void AddLeagueScore(string userId, int score)
	{
		lock (this)
		{
			Submit(leagueScores, Period + "/" + LeagueOf(userId, Period) + "/" + userId, score, 0);
		}
	}

	private static int Period
	{
		get { return (int)((DateTime.UtcNow + TimeOffset - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / PeriodLength.Ticks); }
	}

	private static int EndsInSeconds
	{
		get { return (int)((new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromTicks((Period + 1) * PeriodLength.Ticks) - (DateTime.UtcNow + TimeOffset)).TotalSeconds); }
	}

	protected override string Handle(string path, string query, string contentType, string requestBody, ref int status)
	{
		Hashtable envelope = MiniJSON.jsonDecode(requestBody) as Hashtable ?? new Hashtable();
		Hashtable auth = envelope["auth"] as Hashtable ?? new Hashtable();
		Hashtable body = envelope["body"] as Hashtable ?? new Hashtable();
		string deviceId = auth["deviceId"] as string;
		User me = null;
		if (path != "/device/v1/register" && (deviceId == null || !devices.ContainsKey(deviceId)))
		{
			status = 401;
			return MiniJSON.jsonEncode(new Hashtable { { "error", "Unknown device" } });
		}
		if ((string)auth["mode"] == AuthMode.User.ToString())
		{
			Hashtable context = body["context"] as Hashtable;
			me = context != null ? users.Find(u => u.Id == (string)context["userId"]) : null;
			if (me == null)
			{
				status = 401;
				return MiniJSON.jsonEncode(new Hashtable { { "error", "Unknown user" } });
			}
		}
		Hashtable data = Answer(path, body, deviceId, me);
		Save();
		if (data == null)
		{
			status = 404;
			return MiniJSON.jsonEncode(new Hashtable { { "error", "Unknown request " + path } });
		}
		return MiniJSON.jsonEncode(new Hashtable { { "data", data } });
	}

	private Hashtable Answer(string path, Hashtable body, string deviceId, User me)
	{
		switch (path)
		{
		case "/device/v1/register":
		case "/device/v1/update":
			Hashtable device;
			if (!devices.TryGetValue(deviceId ?? string.Empty, out device))
			{
				devices[deviceId ?? string.Empty] = device = new Hashtable { { "_id", "d" + (devices.Count + 1) } };
			}
			device["pushEnabled"] = body["pushEnabled"] is bool ? body["pushEnabled"] : true;
			return new Hashtable { { "device", device } };
		case "/user/v1/register":
			return new Hashtable { { "user", Register((string)body["facebookId"], (string)body["displayName"]).ToTable() } };
		case "/game/v1/user-settings/get-friends":
			return new Hashtable { { "friends", new ArrayList(Friends(me).Select(u => u.ToTable()).ToList()) } };
		case "/game/v1/tournament/submit":
			Hashtable submitted = (Hashtable)body["score"];
			Score best = Submit(tournamentScores, Period + "/" + me.Id, Convert.ToInt32(submitted["score"]), Convert.ToInt32(submitted["videoId"]));
			return new Hashtable { { "score", ScoreTable(me.Id, best) }, { "tournamentId", Period }, { "ends", EndsInSeconds } };
		case "/game/v1/tournament/get":
		case "/game/v1/tournament/get-last":
			int tournamentId = path.EndsWith("last") ? Period - 1 : Period;
			ArrayList scores = new ArrayList();
			foreach (User u in Friends(me).Concat(new User[] { me }))
			{
				Score s;
				if (tournamentScores.TryGetValue(tournamentId + "/" + u.Id, out s))
				{
					scores.Add(ScoreTable(u.Id, s));
				}
			}
			return new Hashtable { { "scores", scores }, { "tournamentId", tournamentId }, { "ends", tournamentId == Period ? EndsInSeconds : 0 } };
		case "/game/v1/league/submit":
			Hashtable entry = (Hashtable)body["score"];
			int leagueId = LeagueOf(me.Id, Period);
			Score leagueBest = Submit(leagueScores, Period + "/" + leagueId + "/" + me.Id, Convert.ToInt32(entry["score"]), Convert.ToInt32(entry["videoId"]));
			return new Hashtable { { "score", ScoreTable(me.Id, leagueBest) }, { "periodId", Period }, { "leagueId", leagueId }, { "ends", EndsInSeconds } };
		case "/game/v1/league/get":
			return League(Period, LeagueOf(me.Id, Period));
		case "/game/v1/league/get-last":
			int last;
			return League(Period - 1, userLeagues.TryGetValue((Period - 1) + "/" + me.Id, out last) ? last : 0);
		case "/game/v1/league/get-for-score":
			return League(Period, LeagueForScore(Convert.ToInt32(body["score"])));
		case "/game/v1/league/get-for-specific-league":
			return League(Convert.ToInt32(body["periodId"]), Convert.ToInt32(body["leagueId"]));
		case "/purchase/v1/report":
			string receiptKey = (body["receiptData"] as string) ?? MiniJSON.jsonEncode(body["eventParams"]);
			bool isNew = !purchases.ContainsKey(receiptKey);
			if (isNew)
			{
				purchases[receiptKey] = new Hashtable { { "receiptData", body["receiptData"] }, { "eventParams", body["eventParams"] }, { "deviceId", deviceId } };
			}
			return new Hashtable { { "receipt", purchases[receiptKey] }, { "isNew", isNew }, { "isSandbox", false } };
		case "/game/v1/special-event/submit":
			SpecialEventEntries.Add(body);
			return new Hashtable();
		case "/game/v1/special-event/get-info":
			return new Hashtable { { "eventId", Period }, { "ends", EndsInSeconds }, { "draw", (double)(Period + 1) * PeriodLength.TotalSeconds } };
		case "/ads/v1/get-priority":
			return new Hashtable { { "priorities", AdPriorities } };
		case "/ads/v1/report-impression":
		case "/ads/v1/report-request":
			AdReports.Add(path.Substring(path.LastIndexOf('-') + 1) + " " + body["type"] + " " + body["location"] + " " + body["provider"]);
			return new Hashtable { { "priorities", AdPriorities } };
		}
		return null;
	}

	private User Register(string facebookId, string displayName)
	{
		User user = users.Find(u => u.FacebookId == facebookId);
		if (user == null)
		{
			user = new User { Id = "u" + (users.Count + 1), FacebookId = facebookId };
			users.Add(user);
		}
		user.DisplayName = displayName;
		return user;
	}

	private IEnumerable<User> Friends(User me)
	{
		return users.Where(u => u != me && (u.FriendFacebookIds.Contains(me.FacebookId) || me.FriendFacebookIds.Contains(u.FacebookId)));
	}

	private static Score Submit(Dictionary<string, Score> table, string key, int score, int videoId)
	{
		Score best;
		if (!table.TryGetValue(key, out best))
		{
			table[key] = best = new Score { Value = score, VideoId = videoId };
		}
		else if (score > best.Value || (score == best.Value && videoId != 0))
		{
			best.Value = score;
			best.VideoId = videoId;
		}
		return best;
	}

	private static Hashtable ScoreTable(string userId, Score score)
	{
		return new Hashtable { { "score", score.Value }, { "videoId", score.VideoId }, { "userId", userId } };
	}

	private int LeagueForScore(int score)
	{
		int tier = 0;
		for (int i = 0; i < LeagueTierScores.Length; i++)
		{
			if (score >= LeagueTierScores[i])
			{
				tier = i;
			}
		}
		return (tier + 1) * 10000000 + 1;
	}

	private int LeagueOf(string userId, int period)
	{
		int leagueId;
		if (!userLeagues.TryGetValue(period + "/" + userId, out leagueId))
		{
			string lastPrefix = (period - 1) + "/";
			Score last = leagueScores.Where(s => s.Key.StartsWith(lastPrefix) && s.Key.EndsWith("/" + userId)).Select(s => s.Value).FirstOrDefault();
			leagueId = LeagueForScore(last != null ? last.Value : 0);
			userLeagues[period + "/" + userId] = leagueId;
		}
		return leagueId;
	}

	private Hashtable League(int periodId, int leagueId)
	{
		ArrayList scores = new ArrayList();
		ArrayList members = new ArrayList();
		string prefix = periodId + "/" + leagueId + "/";
		foreach (KeyValuePair<string, Score> s in leagueScores.Where(s => s.Key.StartsWith(prefix)).OrderByDescending(s => s.Value.Value))
		{
			string userId = s.Key.Substring(prefix.Length);
			scores.Add(ScoreTable(userId, s.Value));
			members.Add(users.Find(u => u.Id == userId).ToTable());
		}
		return new Hashtable { { "scores", scores }, { "users", members }, { "periodId", periodId }, { "leagueId", leagueId }, { "ends", periodId == Period ? EndsInSeconds : 0 } };
	}
}
