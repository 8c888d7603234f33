// Stand-in for the game server named by SdkWork.getServerUrl(): server time, activities and their awards, push settings and the daily league.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class GameServer : StandInHttpServer
{
	public static TimeSpan TimeOffset { get; set; }

	public static DateTime Now
	{
		get { return DateTime.Now + TimeOffset; }
	}

	public TimeSpan LeagueStart = new TimeSpan(9, 0, 0);
	public TimeSpan LeagueEnd = new TimeSpan(22, 0, 0);
	public int[] LeagueSteps = { 0, 5000, 100000, 300000 };
	public string[][] LeagueAwards =
	{
		new string[] { "5-5", "5-3", "4-10000", "4-5000", "4-3000", "4-1000" },
		new string[] { "5-10", "5-7", "5-4", "4-12000", "4-7000", "4-2000" },
		new string[] { "5-15", "5-9", "5-5", "4-15000", "4-8000", "4-5000" },
		new string[] { "5-25", "5-16", "5-10", "5-5", "4-10000", "4-8000" },
	};
	public Hashtable GamePushData;

	private List<Hashtable> activities;
	private Dictionary<string, List<string>> awardReceivers = new Dictionary<string, List<string>>();
	private Dictionary<DateTime, Dictionary<string, int>> leagueScores = new Dictionary<DateTime, Dictionary<string, int>>();
	private HashSet<string> leagueAwardsReceived = new HashSet<string>();

	public GameServer()
	{
		Hashtable data = (Hashtable)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer.json")));
		activities = ((ArrayList)data["activities"]).Cast<Hashtable>().ToList();
		GamePushData = (Hashtable)data["gamePush"];
	}

	public void AddActivity(Hashtable activity)
	{
		lock (this)
		{
			activity["startTime"] = Millis((DateTime)activity["startTime"]);
			activity["endTime"] = Millis((DateTime)activity["endTime"]);
			activities.Add(activity);
		}
	}

	public void AddLeagueScore(string uId, int score)
	{
		lock (this)
		{
			SubmitLeagueScore(uId, score);
		}
	}

	protected override string Handle(string path, string query, string contentType, string body, ref int status)
	{
		Dictionary<string, string> form = ParseForm(query, contentType, body);
		string uId;
		form.TryGetValue("uId", out uId);
		switch (path.Substring(path.LastIndexOf('/') + 1))
		{
		case "getServerTime.do":
			return MiniJSON.jsonEncode(new Hashtable { { "time", Millis(Now) } });
		case "getGamePushData.do":
			return MiniJSON.jsonEncode(GamePushData);
		case "getActivities.do":
			return MiniJSON.jsonEncode(new Hashtable { { "result", MiniJSON.jsonEncode(activities.Select(a => Activity(a, uId)).ToList()) }, { "time", Millis(Now) } });
		case "receiveAward.do":
			return MiniJSON.jsonEncode(new Hashtable { { "status", ReceiveAward(form["aId"], form["awardId"], uId) }, { "time", Millis(Now) } });
		case "isRankOpen.do":
			return IsLeagueOpen ? "1" : "0";
		case "submitScore.do":
			bool open = IsLeagueOpen;
			if (open)
			{
				SubmitLeagueScore(uId, int.Parse(form["score"]));
			}
			return MiniJSON.jsonEncode(new Hashtable { { "status", open ? "1" : "0" } });
		case "getRank.do":
			return MiniJSON.jsonEncode(new Hashtable { { "result", Rank(uId) } });
		case "receiveRankAward.do":
			return ReceiveRankAward(uId);
		}
		status = 404;
		return "{\"error\":\"unknown request\"}";
	}

	private static double Millis(DateTime local)
	{
		return Math.Floor((local.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
	}

	private string AwardKey(Hashtable activity, Hashtable award)
	{
		string day = Convert.ToInt32(activity["settlementType"]) == 2 ? "all" : Now.Date.ToString("yyyy-MM-dd");
		return activity["activityId"] + "/" + award["awardId"] + "/" + day;
	}

	private List<string> Receivers(string key)
	{
		List<string> list;
		if (!awardReceivers.TryGetValue(key, out list))
		{
			awardReceivers[key] = list = new List<string>();
		}
		return list;
	}

	private Hashtable Activity(Hashtable activity, string uId)
	{
		Hashtable copy = new Hashtable(activity);
		ArrayList awards = new ArrayList();
		foreach (Hashtable award in (IEnumerable)activity["awards"])
		{
			List<string> receivers = Receivers(AwardKey(activity, award));
			Hashtable a = new Hashtable(award);
			a["curNumber"] = receivers.Count;
			a["status"] = receivers.Contains(uId) ? 4 : 2;
			awards.Add(a);
		}
		copy["awards"] = awards;
		return copy;
	}

	private int ReceiveAward(string aId, string awardId, string uId)
	{
		foreach (Hashtable activity in activities)
		{
			foreach (Hashtable award in (IEnumerable)activity["awards"])
			{
				if ((string)activity["activityId"] == aId && (string)award["awardId"] == awardId)
				{
					List<string> receivers = Receivers(AwardKey(activity, award));
					int limit = Convert.ToInt32(award["number"]);
					if (receivers.Contains(uId))
					{
						return 3;
					}
					if (limit != -1 && receivers.Count >= limit)
					{
						return 2;
					}
					receivers.Add(uId);
					return 1;
				}
			}
		}
		return 0;
	}

	private bool IsLeagueOpen
	{
		get { return Now.TimeOfDay >= LeagueStart && Now.TimeOfDay < LeagueEnd; }
	}

	private Dictionary<string, int> Day(DateTime day)
	{
		Dictionary<string, int> scores;
		if (!leagueScores.TryGetValue(day, out scores))
		{
			leagueScores[day] = scores = new Dictionary<string, int>();
		}
		return scores;
	}

	private void SubmitLeagueScore(string uId, int score)
	{
		Dictionary<string, int> today = Day(Now.Date);
		int best;
		if (!today.TryGetValue(uId, out best) || score > best)
		{
			today[uId] = score;
		}
	}

	private int Tier(int score)
	{
		int tier = 1;
		for (int i = 1; i < LeagueSteps.Length; i++)
		{
			if (score >= LeagueSteps[i])
			{
				tier = i + 1;
			}
		}
		return tier;
	}

	private List<KeyValuePair<string, int>> Table(DateTime day, int tier)
	{
		return Day(day).Where(s => Tier(s.Value) == tier).OrderByDescending(s => s.Value).ToList();
	}

	private int Position(DateTime day, string uId)
	{
		int score;
		if (uId == null || !Day(day).TryGetValue(uId, out score))
		{
			return 0;
		}
		return Table(day, Tier(score)).FindIndex(s => s.Key == uId) + 1;
	}

	private Hashtable Rank(string uId)
	{
		int score;
		Day(Now.Date).TryGetValue(uId ?? string.Empty, out score);
		int tier = Tier(score);
		ArrayList rank = new ArrayList();
		foreach (KeyValuePair<string, int> entry in Table(Now.Date, tier).Take(5))
		{
			rank.Add(new Hashtable { { "name", entry.Key }, { "score", entry.Value } });
		}
		string dummy;
		return new Hashtable
		{
			{ "myPos", Position(Now.Date, uId).ToString() },
			{ "type", tier.ToString() },
			{ "topScore", score.ToString() },
			{ "canReceive", RankAward(uId, out dummy) == "1" },
			{ "rank", rank },
			{ "awards", string.Join(";", LeagueAwards.Select(l => string.Join(",", l))) },
			{ "steps", string.Join(",", LeagueSteps) },
			{ "leagueTime", string.Format("{0:h\\:mm}-{1:h\\:mm}", LeagueStart, LeagueEnd) },
			{ "isLeagueOpen", IsLeagueOpen ? "true" : "false" },
		};
	}

	private string RankAward(string uId, out string key)
	{
		key = null;
		DateTime[] days = leagueScores.Keys.Where(d => uId != null && leagueScores[d].ContainsKey(uId)).OrderByDescending(d => d).ToArray();
		if (days.Length == 0)
		{
			return "4";
		}
		DateTime day = days[0];
		if (day == Now.Date && Now.TimeOfDay < LeagueEnd)
		{
			return "2";
		}
		key = uId + "/" + day.ToString("yyyy-MM-dd");
		if (leagueAwardsReceived.Contains(key))
		{
			return "3";
		}
		return Position(day, uId) > LeagueAwards[Tier(leagueScores[day][uId]) - 1].Length ? "4" : "1";
	}

	private string ReceiveRankAward(string uId)
	{
		string key;
		string status = RankAward(uId, out key);
		Hashtable reply = new Hashtable { { "status", status } };
		if (status == "1")
		{
			leagueAwardsReceived.Add(key);
			DateTime day = leagueScores.Keys.Where(d => leagueScores[d].ContainsKey(uId)).Max();
			string[] award = LeagueAwards[Tier(leagueScores[day][uId]) - 1][Position(day, uId) - 1].Split('-');
			reply["awardType"] = award[0];
			reply["awardNumber"] = award[1];
		}
		return MiniJSON.jsonEncode(reply);
	}
}
