/*
 * Extends SynetroCloudInterface with game endpoints for friends, tournaments, leagues, purchases
 * and a special event. Each request method builds a Hashtable body, with user-scoped calls nesting
 * the caller's id under context.userId. It passes the body, a path and an AuthMode to the
 * inherited StartRequest along with the caller's Response object, and returns the resulting
 * enumerator. The nested Response subclasses read the reply's data Hashtable lazily: each property
 * looks up its key when read, casts numbers through double, and turns ArrayLists of Hashtables
 * into typed lists via JsonSerializer.HashtableToObject.
 */
using System.Collections;
using System.Collections.Generic;

public class CloudInterface : SynetroCloudInterface {
    /// <summary>
    /// Forwards all six settings unchanged to the base constructor and adds no state of its own.
    /// </summary>
    public CloudInterface(string host, string bundleIdentifier, string bundleVersion, string sharedSecret, string deviceID, string apsEnvironment) : base(host, bundleIdentifier, bundleVersion, sharedSecret, deviceID, apsEnvironment) {
    }

    public class FriendsAndUserSettingsResponse : Response {
        public List<SynetroCloudUser> Friends {
            get {
                // Builds a fresh list on every read, so each access converts all entries again;
                // cache the result rather than reading the property repeatedly.
                List<SynetroCloudUser> friends = new List<SynetroCloudUser>();
                // A missing friends key yields null, and the foreach then throws
                // NullReferenceException; an element that is not a Hashtable throws
                // InvalidCastException.
                ArrayList list = (ArrayList)data["friends"];
                foreach (Hashtable friendData in list) {
                    friends.Add(JsonSerializer.HashtableToObject<SynetroCloudUser>(friendData));
                }
                return friends;
            }
        }
    }

    public class TournamentSubmitScoreResponse : Response {
        public CloudScore Score {
            get{ return JsonSerializer.HashtableToObject<CloudScore>((Hashtable)data["score"]); }
        }

        public int TournamentId {
            // Parsed JSON numbers arrive boxed as double, and a boxed double cannot be unboxed
            // straight to int, hence the double-then-int cast: 7200.0 becomes 7200, while a
            // fractional 12.9 would truncate to 12. A missing key throws NullReferenceException
            // when unboxing.
            get { return (int) (double) data["tournamentId"]; }
        }

        public int TournamentEndsInSeconds {
            // Seconds remaining rather than an absolute time, read from the key ends.
            get { return (int) (double) data["ends"]; }
        }
    }

    /// <summary>
    /// Same tournament fields as the submit response, but with the full score list instead of a
    /// single score.
    /// </summary>
    public class TournamentGetScoresResponse : Response {
        public List<CloudScore> Scores {
            get {
                List<CloudScore> scores = new List<CloudScore>();
                ArrayList list = (ArrayList)data["scores"];
                foreach (Hashtable scoreData in list) {
                    scores.Add(JsonSerializer.HashtableToObject<CloudScore>(scoreData));
                }
                return scores;
            }
        }

        public int TournamentId {
            get { return (int) (double) data["tournamentId"]; }
        }

        public int TournamentEndsInSeconds {
            get { return (int) (double) data["ends"]; }
        }
    }

    public class LeagueSubmitScoreResponse : Response {
        public CloudScore Score {
            get{ return JsonSerializer.HashtableToObject<CloudScore>((Hashtable)data["score"]); }
        }
        
        public int PeriodId {
            get { return (int) (double) data["periodId"]; }
        }
        
        public int LeagueId {
            get { return (int) (double) data["leagueId"]; }
        }
        
        public int LeagueEndsInSeconds {
            get { return (int) (double) data["ends"]; }
        }
    }
    
    /// <summary>
    /// Carries separate scores and users lists; nothing here pairs them, and each is converted
    /// independently from its own key.
    /// </summary>
    public class LeagueGetScoresResponse : Response {
        public List<CloudScore> Scores {
            get {
                List<CloudScore> scores = new List<CloudScore>();
                ArrayList list = (ArrayList)data["scores"];
                foreach (Hashtable scoreData in list) {
                    scores.Add(JsonSerializer.HashtableToObject<CloudScore>(scoreData));
                }
                return scores;
            }
        }

        public List<SynetroCloudUser> Users {
            get {
                List<SynetroCloudUser> users = new List<SynetroCloudUser>();
                ArrayList list = (ArrayList)data["users"];
                foreach (Hashtable friendData in list) {
                    users.Add(JsonSerializer.HashtableToObject<SynetroCloudUser>(friendData));
                }
                return users;
            }
        }
        
        public int PeriodId {
            get { return (int) (double) data["periodId"]; }
        }
        
        public int LeagueId {
            get { return (int) (double) data["leagueId"]; }
        }
        
        public int LeagueEndsInSeconds {
            get { return (int) (double) data["ends"]; }
        }
    }

    public class PurchaseResponse : Response {
        public Hashtable Receipt {
            // Returned as the raw Hashtable, unlike scores and users, which are converted to typed
            // objects.
            get { return (Hashtable) data["receipt"]; }
        }

        public bool IsNew {
            // Unlike IsSandbox, this has no presence check: a missing isNew key throws
            // NullReferenceException when unboxing.
            get { return (bool) data["isNew"]; }
        }


        public bool IsSandbox {
            get {
                // An absent isSandbox key means false; a present value that is not a bool still
                // throws InvalidCastException.
                if (data.ContainsKey("isSandbox"))
                    return (bool) data["isSandbox"];
                return false;
            }
        }
    }

    public class SpecialEventGetInfoResponse : Response {
       public int EventId {
            get { return (int) (double) data["eventId"]; }
       }
        
        public int SpecialEventEndsInSeconds {
            get { return (int) (double) data["ends"]; }
        }

        public int SpecialEventDrawAtTimeUtcEpochSeconds {
            // Unlike the ends values, draw holds an absolute UTC time in epoch seconds, which fits
            // an int only up to int.MaxValue, 2147483647.
            get { return (int) (double) data["draw"]; }
        }
    }

    /* Friends and settings */

    public IEnumerator GetFriendsAndUserSettings (string userId, Response result) {
        Hashtable body = new Hashtable {
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        // User auth, matching the userId carried in the body.
        return StartRequest("/game/v1/user-settings/get-friends", body, AuthMode.User, result);
    }
    
    /* Tournament */
    
    public IEnumerator TournamentSubmitScore (string userId, int score, int videoId, Response result) {
        // Wraps score and videoId under score and the player under context; LeagueSubmitScore
        // sends the identical shape to its own path.
        Hashtable body = new Hashtable {
            { "score", new Hashtable {
                {"score", score},
                {"videoId", videoId},
            }},
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        return StartRequest("/game/v1/tournament/submit", body, AuthMode.User, result);
    }
    
    public IEnumerator TournamentGetScores (string userId, Response result) {
        Hashtable body = new Hashtable {
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        return StartRequest("/game/v1/tournament/get", body, AuthMode.User, result);
    }
    
    public IEnumerator TournamentGetLastScores (string userId, Response result) {
        Hashtable body = new Hashtable {
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        // Same body as TournamentGetScores; only the path differs.
        return StartRequest("/game/v1/tournament/get-last", body, AuthMode.User, result);
    }

    /* League */
    
    public IEnumerator LeagueSubmitScore (string userId, int score, int videoId, Response result) {
        Hashtable body = new Hashtable {
            { "score", new Hashtable {
                {"score", score},
                {"videoId", videoId},
            }},
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        return StartRequest("/game/v1/league/submit", body, AuthMode.User, result);
    }
    
    public IEnumerator LeagueGetScores (string userId, Response result) {
        Hashtable body = new Hashtable {
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        return StartRequest("/game/v1/league/get", body, AuthMode.User, result);
    }
    
    public IEnumerator LeagueGetLastScores (string userId, Response result) {
        Hashtable body = new Hashtable {
            { "context", new Hashtable {
                {"userId", userId},
            }},
        };
        return StartRequest("/game/v1/league/get-last", body, AuthMode.User, result);
    }
    
    public IEnumerator LeagueGetScoresForScore (int score, Response result) {
        Hashtable body = new Hashtable {
            { "score", score },
        };
        // Device auth with no user context: the body carries only the bare score at the top level.
        return StartRequest("/game/v1/league/get-for-score", body, AuthMode.Device, result);
    }
    
    /// <summary>
    /// Takes the periodId and leagueId pair that the league responses expose, sent at the top level
    /// under Device auth.
    /// </summary>
    public IEnumerator LeagueGetScoresForSpecificLeague (int periodId, int leagueId, Response result) {
        Hashtable body = new Hashtable {
            { "periodId", periodId },
            { "leagueId", leagueId }
        };
        return StartRequest("/game/v1/league/get-for-specific-league", body, AuthMode.Device, result);
    }

    /* Purchases */
    public IEnumerator ReportPurchase(string base64EncodedTransactionReceipt, Dictionary<string, string> eventParams, Response result) {
        Hashtable body = new Hashtable {
            { "eventParams", eventParams },
        };
        // receiptData is left out entirely when no receipt is given, while eventParams is always
        // sent, even if null.
        if (base64EncodedTransactionReceipt != null)
            body["receiptData"] = base64EncodedTransactionReceipt;
        return StartRequest("/purchase/v1/report", body, AuthMode.Device, result);
    }

    /* Special Event */
    public IEnumerator SpecialEventSubmit(string userId, int videoId, Hashtable data, string facebookId, List<string> twitterIds, Response result) {
        Hashtable body = new Hashtable {
            { "entry", new Hashtable {
                {"videoId", videoId},
                {"data", data},
            }},
        };
        // context is optional here: a null or empty userId sends the entry without it, and auth
        // stays Device-based either way.
        if (!string.IsNullOrEmpty(userId))
            body["context"] = new Hashtable {
                {"userId", userId},
            };

        // Hashtable.Add throws on duplicate keys, but entry holds only videoId and data at this
        // point, so facebookId and twitterIds cannot clash.
        if (!string.IsNullOrEmpty(facebookId))((Hashtable)body["entry"]).Add("facebookId", facebookId);
        // twitterIds are converted to an ArrayList before insertion; an empty list is left out,
        // the same as null.
        if (twitterIds != null && twitterIds.Count > 0)((Hashtable)body["entry"]).Add("twitterIds", JsonSerializer.GenericListToArrayList(twitterIds));

        return StartRequest("/game/v1/special-event/submit", body, AuthMode.Device, result);
    }

    public IEnumerator SpecialEventGetInfo(Response result) {
        // Empty body; the request is identified by its path alone.
        Hashtable body = new Hashtable();
        return StartRequest("/game/v1/special-event/get-info", body, AuthMode.Device, result);
    }
}
