/*
 * Keeps the player's league standing in step between a score persisted on the device and a cloud
 * league service. SubmitScore and SubmitVideoIdForScore update the in-memory active league and
 * LocalScore, persist both, and start SubmitLocalScoreCr on the fiber pool when a cloud user
 * exists. The Update...Cr coroutines fetch league lists, merge the local score into them, and pass
 * the results to SetActiveLeagueData or SetLastLeagueData to be persisted. Writing the active
 * league raises ActiveLeagueChanged, and a non-empty last league raises LastLeagueDataAvailable.
 * Each coroutine checks its own in-progress flag so that a second start returns at once. A user
 * change wipes both leagues and fetches them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using RestKitExtensions;
using UnityEngine;

public class LeagueManager
{
    /// <summary>
    /// Keys for the secured player-prefs store; each entry holds one JSON-serialized object that
    /// the Persisted... properties read and write.
    /// </summary>
    private const string PREFS_LOCAL_SCORE = "LeagueManagerLocalScore";
    private const string PREFS_ACTIVE_LEAGUE = "LeagueManagerActiveLeague";
    private const string PREFS_LAST_LEAGUE = "LeagueManagerLastLeague";

    /// <summary>
    /// Placeholder id for the device-only user, so device-mode score entries can be found and
    /// recognised as the player's own.
    /// </summary>
    private string localUserCloudId = "LocalUserCloudId";

    public enum LeagueType
    {
        Junior,
        Bronze,
        Silver,
        Gold
    }

    /// <summary>
    /// Snapshot of one league period: its ids, ranked scores, the users behind them, and the time
    /// left when the server sent it.
    /// </summary>
    public class LeagueState
    {
        public LeagueState()
        {
            Scores = new List<CloudScore>();
            Users = new List<TactileCloudUser>();
        }

        [JsonSerializable("pid")]
        public int PeriodId { get; set; }

        [JsonSerializable("lid")]
        public int LeagueId { get; set; }

        [JsonSerializable("sc", JsonOption.Container, typeof(CloudScore))]
        public List<CloudScore> Scores { get; set; }

        [JsonSerializable("tcu", JsonOption.Container, typeof(TactileCloudUser))]
        public List<TactileCloudUser> Users { get; set; }

        [JsonSerializable("e")]
        public int EndsInSeconds { get; set; }

        [JsonSerializable("r")]
        public DateTime UtcReceived { get; set; }

        /// <summary>
        /// For example, UtcReceived 12:00 with EndsInSeconds 3600 gives an end time of 13:00.
        /// </summary>
        public DateTime UtcEndTime
        {
            get { return UtcReceived + TimeSpan.FromSeconds(EndsInSeconds); }
        }

        public LeagueType LeagueType
        {
            get
            {
                // The league tier comes from the range of the id: 35000000 is Silver, 45000000 is
                // Gold, and anything below 20000000 is Junior.
                if(LeagueId >= 40000000)
                    return LeagueType.Gold;
                if(LeagueId >= 30000000)
                    return LeagueType.Silver;
                if(LeagueId >= 20000000)
                    return LeagueType.Bronze;

                return LeagueType.Junior;
            }
        }

        public bool IsValid
        {
            // A freshly constructed state has both ids at 0, so it counts as "no league".
            get { return PeriodId > 0 && LeagueId > 0; }
        }
    }

    /// <summary>
    /// Re-entry guards, one for each coroutine; each is set after the coroutine's OnExit hook is
    /// registered, so the hook clears it again.
    /// </summary>
    bool submitLocalScoreInProgress = false;
    bool updateActiveLeagueInProgress = false;
    bool updateLastLeagueInProgress = false;

    TactileCloudUser localUser;
    CloudClient cloudClient;
    LocalScore localScore;
    LeagueState activeLeague;
    LeagueState lastLeague;

    public event System.Action ActiveLeagueChanged;
    public event System.Action LastLeagueDataAvailable;

    /// <summary>
    /// Restores the score and both leagues from persisted prefs, then builds the placeholder user,
    /// before subscribing to user changes.
    /// </summary>
    public LeagueManager(CloudClient cloudClient)
    {
        this.cloudClient = cloudClient;
        localScore = PersistedLocalScore;
        // Builds {"_id": "LocalUserCloudId", "facebookId": -1, "displayName": "Me"} and runs it
        // through the same deserializer used for cloud users.
        var localUserJson = "{\"" +
            "_id" + "\": \"" + localUserCloudId + "\", \"" +
            "facebookId" + "\": " + (-1) + ", \"" +
            "displayName" + "\": \"" + "Me" + "\"}";
        localUser = JsonSerializer.HashtableToObject<TactileCloudUser>(localUserJson.hashtableFromJson());
        activeLeague = PersistedActiveLeague;
        lastLeague = PersistedLastLeague;
        cloudClient.UserChanged += UserChangedHandler;
    }

    ~LeagueManager()
    {
        cloudClient.UserChanged -= UserChangedHandler;
    }

    bool IsError(object error)
    {
        return error != null;
    }

    /// <summary>
    /// The local score is kept across a user change; only league data is discarded and then
    /// refetched.
    /// </summary>
    private void UserChangedHandler(TactileCloudUser user)
    {
        //clear all leagues then update if a valid user
        activeLeague = new LeagueState();
        // Setting this to null stores an empty string, and the setter raises ActiveLeagueChanged
        // so listeners see the cleared league.
        PersistedActiveLeague = null;
        lastLeague = new LeagueState();
        PersistedLastLeague = null;

        if(cloudClient.HasValidUser)
        {
            FiberCtrl.Pool.Run(UpdateActiveLeagueCr());
            FiberCtrl.Pool.Run(UpdateLastLeagueCr());
            FiberCtrl.Pool.Run(SubmitLocalScoreCr());
        }
    }

    /// <summary>
    /// Attaches a video to the score just achieved. For example, after SubmitScore(300),
    /// SubmitVideoIdForScore(300, 7) stores video 7; if the local score has since risen to 400, the
    /// video is dropped, but the submit still runs.
    /// </summary>
    public void SubmitVideoIdForScore(int score, int videoId)
    {
        CloudScore playerScore = GetActiveLeagueScore();

        //Check if the local data is still for this score,
        //a new league could have come in and we should not submit
        bool isTargetScoreValid = localScore.Score == score;
        if(isTargetScoreValid)
        {
            // The check uses >= because SubmitScore has usually already raised the league entry to
            // this same score.
            if(playerScore == null || score >= playerScore.Score)
            {
                localScore.VideoId = videoId;
                // Clearing the flag makes SubmitLocalScoreCr send the score again, this time with
                // the video id.
                localScore.SubmittedToCloud = false;
                PersistedLocalScore = localScore;
            }
        }

        if(cloudClient.HasValidUser)
        {
            FiberCtrl.Pool.Run(SubmitLocalScoreCr());
        }
    }

    /// <summary>
    /// Records a new personal best. For example, local 200, league entry 250 and new score 300: the
    /// entry becomes 300, the list is re-sorted, and the local score becomes 300 with no video and
    /// not yet sent.
    /// </summary>
    public void SubmitScore(int score)
    {
        CloudScore playerScore = GetActiveLeagueScore();

        //only submit if new score higher than old score
        if(score > localScore.Score)
        {
            if(playerScore == null || score > playerScore.Score)
            {
                if(playerScore != null)
                {
                    //we have a previous score and a league, update it
                    playerScore.Score = score;
                    //re - sort
                    activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                    PersistedActiveLeague = activeLeague;
                }
                else
                {
                    //we dont have previous score but have a league so add it to the
                    //scores list
                    TactileCloudUser user = cloudClient.HasValidUser ? cloudClient.CachedMe : localUser;

                    playerScore = new CloudScore();
                    playerScore.Score = score;
                    playerScore.UserId = user.CloudId;
                    activeLeague.Scores.Add(playerScore);

                    activeLeague.Users.Add(user);

                    //re - sort
                    activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                    PersistedActiveLeague = activeLeague;
                }

                localScore.Score = score;
                // A new score starts without a video; SubmitVideoIdForScore may attach one
                // afterwards.
                localScore.VideoId = 0;
                localScore.SubmittedToCloud = false;
                PersistedLocalScore = localScore;
            }
        }

        if(cloudClient.HasValidUser)
        {
            FiberCtrl.Pool.Run(SubmitLocalScoreCr());
        }
    }

    /// <summary>
    /// Sends the pending local score to the cloud and folds the response into the active league. A
    /// default LocalScore is marked as submitted, so nothing is sent on a fresh install.
    /// </summary>
    public IEnumerator SubmitLocalScoreCr()
    {
        if(submitLocalScoreInProgress)
        {
            yield break;
        }
        // The exit hook is registered before the flag is set, so the flag is cleared when this
        // fiber ends, including the early break on an error.
        yield return new Fiber.OnExit(()=>{ submitLocalScoreInProgress = false; });
        submitLocalScoreInProgress = true;

        if(!localScore.SubmittedToCloud)
        {
            // Score and video are captured before the request, so the comparison after it can tell
            // whether they changed while the request was in flight.
            int score = localScore.Score;
            int videoId = localScore.VideoId;
            // The callback stores any error here, because the check must happen after the yield
            // returns.
            object error = null;
            yield return cloudClient.LeagueSubmitScore(score, videoId, (err, updatedCloudScore, periodId, leagueId, leagueEndInSeconds, utcReceived) =>
            {
                error = err;
                if(err == null)
                {
                    //check if the score we're updating is for the expected period and league
                    if(periodId == activeLeague.PeriodId && leagueId == activeLeague.LeagueId)
                    {
                        //check if score is higher than what we know
                        var playerScore = GetActiveLeagueScore(updatedCloudScore.UserId);
                        if(playerScore != null && updatedCloudScore.Score > playerScore.Score)
                        {
                            //update score and save, this is the score with video id
                            playerScore.Score = updatedCloudScore.Score;
                            //who cares if it reorders
                            PersistedActiveLeague = activeLeague;
                        }
                    }
                    else
                    {
                        //this means the period we submitted to has ended already but
                        //we still got a valid score to show
                        var scores = new List<CloudScore>() { updatedCloudScore };
                        // The replacement league holds only the player's own entry;
                        // UpdateLastLeagueCr is started to pick up the league that ended.
                        var users = new List<TactileCloudUser>() { cloudClient.CachedMe };
                        SetActiveLeagueData(scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived);
                        FiberCtrl.Pool.Run(UpdateLastLeagueCr());
                    }

                    //schedule a notification for the end of the league
                    LocalNotificationManager.Schedule("leagueEnded", new LocalNotificationManager.Notification
                    {
                        WhenEpochSeconds = activeLeague.UtcEndTime.ToUtcEpoch(),
                        AlertBody = Language.Get("LEAGUE_CLAIM"),
                        AlertAction = Language.Get("CLAIM_NOW"),
                        BadgeCount = 1
                    });
                }
            });
            if(IsError(error))
            {
                yield break;
            }

            //only set as submitted if its the same score we originally submitted 
            //while sending this request, with the same video id
            if(score == localScore.Score && videoId == localScore.VideoId)
            {
                localScore.SubmittedToCloud = true;
                PersistedLocalScore = localScore;
            }
        }
    }

    /// <summary>
    /// Picks the refresh path: a signed-in user is fetched by identity; a device-only player uses
    /// the device path, which tracks league expiry itself.
    /// </summary>
    public IEnumerator UpdateActiveLeagueCr()
    {
        //should we try to update if we have no score and no active league
        if(!activeLeague.IsValid && localScore.Score == 0)
        {
            yield break;
        }

        if(updateActiveLeagueInProgress)
        {
            yield break;
        }
        yield return new Fiber.OnExit(()=>{ updateActiveLeagueInProgress = false; });
        updateActiveLeagueInProgress = true;

        if(cloudClient.HasValidUser)
        {
            yield return UpdateActiveLeagueForUserCr();
        }
        else if(cloudClient.HasValidDevice)
        {
            yield return UpdateActiveLeagueForDeviceCr();
        }
    }

    /// <summary>
    /// Replaces the active league with the server lists and reconciles them with the local score,
    /// which wins when it has not been sent yet.
    /// </summary>
    IEnumerator UpdateActiveLeagueForUserCr()
    {
        // The previous ids are captured before the request so the callback can detect a move to a
        // new period or league.
        int lastActivePeriodId = activeLeague.PeriodId;
        int lastActiveLeagueId = activeLeague.LeagueId;

        yield return cloudClient.LeagueGetScores((err, scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived) =>
        {
            if(err == null)
            {
                activeLeague.Scores = scores;
                activeLeague.Users = users;

                // The score has not been sent yet, so the server list may be behind; the local
                // score raises or creates the player's entry.
                if(!localScore.SubmittedToCloud)
                {
                    //if we have a user then do below, else we still show and manage a local league
                    //but dont nesccarily update it with our score because its hidden to us
                    if(cloudClient.HasValidUser)
                    {
                        var playerScore = GetActiveLeagueScore();
                        if(playerScore != null)
                        {
                            var isLocalScoreValid = localScore.Score > playerScore.Score;
                            if(isLocalScoreValid)
                            {
                                playerScore.Score = localScore.Score;
                                activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                            }
                        }
                        else
                        {
                            playerScore = new CloudScore();
                            playerScore.Score = localScore.Score;
                            playerScore.UserId = cloudClient.CachedMe.CloudId;
                            activeLeague.Scores.Add(playerScore);
                            activeLeague.Users.Add(cloudClient.CachedMe);

                            //re-sort
                            activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                        }
                    }
                }
                else
                {
                    //if we have a user then do below, else we still show and manage a local league
                    //but dont nesccarily update it with our score because its hidden to us
                    if(cloudClient.HasValidUser)
                    {
                        var playerScore = GetActiveLeagueScore();
                        if(playerScore != null)
                        {
                            //take the cloud score if the local score is higher
                            var isPlayerScoreValid = localScore.Score <= playerScore.Score;
                            if(!isPlayerScoreValid)
                            {
                                localScore.Score = playerScore.Score;
                            }
                        }
                        else
                        {
                            // The player has no entry in this league, so the local score is reset
                            // to match.
                            localScore.Score = 0;
                            localScore.VideoId = 0;
                        }
                    }
                }

                // Persists the merged lists with the new ids and end time, and raises
                // ActiveLeagueChanged through the setter.
                SetActiveLeagueData(activeLeague.Scores, activeLeague.Users, periodId, leagueId, leagueEndInSeconds, utcReceived);

                var hasPeriodIdChanged = lastActivePeriodId != periodId || lastActiveLeagueId != leagueId;
                if(hasPeriodIdChanged)
                {
                    //if new list is different from last get the last list
                    FiberCtrl.Pool.Run(UpdateLastLeagueCr());
                }
            }
            else
            {
                //network failed, retry later
            }
        });
    }

    /// <summary>
    /// Device-only refresh. An expired or missing league is swapped for a new one chosen by score;
    /// a running league is refetched by its ids.
    /// </summary>
    IEnumerator UpdateActiveLeagueForDeviceCr()
    {
        if(!activeLeague.IsValid || activeLeague.UtcEndTime <= DateTime.UtcNow)
        {
            //we never had a league before or we had but its expired 
            //so we dont have a league anymore, so lets try to update
            var lastWeekScore = 0;
            // Only a league that ended within the last 7 days carries its score over: ended 3 days
            // ago sends the player's score, ended 10 days ago sends 0.
            if(activeLeague.IsValid && ((DateTime.UtcNow - activeLeague.UtcEndTime) <= TimeSpan.FromDays(7)))
            {
                //if the league ended within the last week, carry its score over
                var score = GetActiveLeagueScore();
                lastWeekScore = score != null ? score.Score : 0;
            }

            yield return cloudClient.LeagueGetScoresForScore(lastWeekScore, (err, scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived) =>
            {
                if(err == null)
                {
                    //if we have an expired league set the old one as the last league
                    if(activeLeague.IsValid)
                    {
                        // Moves the expired league into lastLeague before it is overwritten; this
                        // raises LastLeagueDataAvailable if it had scores.
                        SetLastLeagueData(activeLeague.Scores, activeLeague.Users, activeLeague.PeriodId, activeLeague.LeagueId, activeLeague.EndsInSeconds, activeLeague.UtcReceived);

                        //and reset local score to 0
                        localScore.Score = 0;
                        localScore.VideoId = 0;
                        PersistedLocalScore = localScore;
                    }

                    //set scores and users
                    activeLeague.Scores = scores;
                    activeLeague.Users = users;

                    //local score is still valid if we had a score before so lets put it back
                    if(localScore.Score > 0)
                    {
                        CloudScore cloudScore = new CloudScore();
                        cloudScore.Score = localScore.Score;
                        cloudScore.UserId = localUser.CloudId;
                        activeLeague.Scores.Add(cloudScore);
                        activeLeague.Users.Add(localUser);

                        //re-sort
                        activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                    }

                    //and save state
                    SetActiveLeagueData(activeLeague.Scores, activeLeague.Users, periodId, leagueId, leagueEndInSeconds, utcReceived);
                }
                else
                {
                    //network failed, retry later
                }
            });
        }
        else
        {
            //this is the case where the user is device only but has a valid league which has not expired
            //we just update the list
            yield return cloudClient.LeagueGetScoresForSpecificLeague(activeLeague.PeriodId, activeLeague.LeagueId,
                (err, scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived) =>
            {
                if(err == null)
                {
                    //set scores and users
                    activeLeague.Scores = scores;
                    activeLeague.Users = users;

                    //local score is still valid if we had a score before so lets put it back
                    if(localScore.Score > 0)
                    {
                        CloudScore cloudScore = new CloudScore();
                        cloudScore.Score = localScore.Score;
                        cloudScore.UserId = localUser.CloudId;
                        activeLeague.Scores.Add(cloudScore);
                        activeLeague.Users.Add(localUser);

                        //re-sort
                        activeLeague.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                    }

                    //and save state
                    SetActiveLeagueData(activeLeague.Scores, activeLeague.Users, periodId, leagueId, leagueEndInSeconds, utcReceived);
                }
                else
                {
                    //network failed, retry later
                }
            });
        }
    }

    /// <summary>
    /// Overwrites every field of the active league and persists it; callers often pass
    /// activeLeague's own lists back in. The setter raises ActiveLeagueChanged.
    /// </summary>
    private void SetActiveLeagueData(List<CloudScore> scores, List<TactileCloudUser> users, int periodId,
        int leagueId, int leagueEndInSeconds, DateTime utcReceived)
    {
        activeLeague.Scores = scores;
        activeLeague.Users = users;
        activeLeague.PeriodId = periodId;
        activeLeague.LeagueId = leagueId;
        activeLeague.EndsInSeconds = leagueEndInSeconds;
        activeLeague.UtcReceived = utcReceived;
        PersistedActiveLeague = activeLeague;
    }

    /// <summary>
    /// Fetches the most recently finished league and stores it only if it has scores and its ids
    /// differ from the stored ones.
    /// </summary>
    public IEnumerator UpdateLastLeagueCr()
    {
        if(updateLastLeagueInProgress)
        {
            yield break;
        }
        yield return new Fiber.OnExit(()=>{ updateLastLeagueInProgress = false; });
        updateLastLeagueInProgress = true;

        int lastPeriodId = lastLeague.PeriodId;
        int lastLeagueId = lastLeague.LeagueId;
        yield return cloudClient.LeagueGetLastScores((err, scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived) =>
        {
            if(err == null)
            {
                if(scores.Count > 0)
                {
                    // ClearLastLeague keeps the ids, so a league already cleared is not loaded and
                    // announced again.
                    if(periodId != lastPeriodId ||
                        leagueId != lastLeagueId)
                    {
                        SetLastLeagueData(scores, users, periodId, leagueId, leagueEndInSeconds, utcReceived);
                    }
                }
            }
            else
            {
                //network failed, retry later
            }
        });
    }

    /// <summary>
    /// Replaces and persists the last league; listeners are notified only when there is something
    /// to show.
    /// </summary>
    private void SetLastLeagueData(List<CloudScore> scores, List<TactileCloudUser> users, int periodId,
        int leagueId, int leagueEndInSeconds, DateTime utcReceived)
    {
        lastLeague.Scores = scores;
        lastLeague.Users = users;
        lastLeague.PeriodId = periodId;
        lastLeague.LeagueId = leagueId;
        lastLeague.EndsInSeconds = leagueEndInSeconds;
        lastLeague.UtcReceived = utcReceived;
        PersistedLastLeague = lastLeague;

        if(scores.Count > 0)
        {
            OnLastLeagueDataAvailable();
        }
    }

    /// <summary>
    /// Looks up the player's entry under the cloud user's id when one exists, otherwise under the
    /// placeholder id.
    /// </summary>
    public CloudScore GetActiveLeagueScore()
    {
        if(cloudClient.HasValidUser)
        {
            return GetActiveLeagueScore(cloudClient.CachedMe.CloudId);
        }

        return GetActiveLeagueScore(localUser.CloudId);
    }

    /// <summary>
    /// Linear search that returns the first entry with this user id, or null when there is none.
    /// </summary>
    public CloudScore GetActiveLeagueScore(string userId)
    {
        foreach(var score in activeLeague.Scores)
        {
            if(score.UserId == userId)
            {
                return score;
            }
        }
        return null;
    }

    public LocalScore LocalScore
    {
        get
        {
            return localScore;
        }
    }

    /// <summary>
    /// Both ids count as the player's own, because entries added in device mode use the placeholder
    /// id even after sign-in.
    /// </summary>
    public bool IsOwnScore(CloudScore score)
    {
        return ((cloudClient.CachedMe != null && score.UserId == cloudClient.CachedMe.CloudId)
                || (score.UserId == localUser.CloudId));
    }

    /// <summary>
    /// Returns the first entry in list order that beats the given score and is not the player's
    /// own. On a list sorted high to low, scores 500, 400, 300 with 250 give 500, the top score
    /// rather than the nearest one above.
    /// </summary>
    public CloudScore GetFirstLeagueScoreBetterThan(int score)
    {
        foreach(var scoreiter in activeLeague.Scores)
        {
            if(scoreiter.Score > score && !IsOwnScore(scoreiter))
            {
                return scoreiter;
            }
        }
        return null;
    }

    public LeagueState ActiveLeague
    {
        get { return activeLeague; }
    }

    public LeagueState LastLeague
    {
        get { return lastLeague; }
    }

    public void ClearLastLeague()
    {
        // Empties the scores and users but keeps the ids, which UpdateLastLeagueCr compares
        // against before reloading.
        lastLeague = new LeagueState { PeriodId = lastLeague.PeriodId, LeagueId = lastLeague.LeagueId };
        PersistedLastLeague = lastLeague;
    }

    void OnActiveLeagueChanged()
    {
        if(ActiveLeagueChanged != null)
        {
            ActiveLeagueChanged();
        }
    }

    void OnLastLeagueDataAvailable()
    {
        if(LastLeagueDataAvailable != null)
        {
            LastLeagueDataAvailable();
        }
    }

    /// <summary>
    /// Reads from prefs on every get; an empty entry gives a new LocalScore, whose SubmittedToCloud
    /// is true. Setting null stores an empty string, which reads back as that default.
    /// </summary>
    LocalScore PersistedLocalScore
    {
        get
        {
            string json = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_SCORE, string.Empty);
            if(json.Length > 0)
            {
                var scoreHashtable = json.hashtableFromJson();
                return JsonSerializer.HashtableToObject<LocalScore>(scoreHashtable);
            }
            return new LocalScore();
        }
        set
        {
            if(value != null)
            {
                string json = value.ObjectToHashtable().toJson();
                TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORE, json);
            }
            else
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORE, string.Empty);
            }
            //save when we last updated this local score
            PersistedLocalScoreLastUpdated = DateTime.UtcNow;
        }
    }

    DateTime PersistedLocalScoreLastUpdated
    {
        get
        {
            string str = TactilePlayerPrefs.GetSecuredString("LeagueManagerLocalScoreLastUpdated", string.Empty);
            if(str.Length > 0)
            {
                return DateTime.ParseExact(str, "yyyy-MM-dd HH:mm:ss", null);
            }
            // DateTime.MinValue stands for "never written".
            return DateTime.MinValue;
        }
        set
        {
            string str = value.ToString("yyyy-MM-dd HH:mm:ss");
            TactilePlayerPrefs.SetSecuredString("LeagueManagerLocalScoreLastUpdated", str);
        }
    }

    /// <summary>
    /// Every set, including null, raises ActiveLeagueChanged, so listeners follow all writes made
    /// through SetActiveLeagueData and SubmitScore.
    /// </summary>
    LeagueState PersistedActiveLeague
    {
        get
        {
            string json = TactilePlayerPrefs.GetSecuredString(PREFS_ACTIVE_LEAGUE, string.Empty);
            if(json.Length > 0)
            {
                var leagueDataHashtable = json.hashtableFromJson();
                return JsonSerializer.HashtableToObject<LeagueState>(leagueDataHashtable);
            }
            return new LeagueState();
        }
        set
        {
            if(value != null)
            {
                string json = value.ObjectToHashtable().toJson();
                TactilePlayerPrefs.SetSecuredString(PREFS_ACTIVE_LEAGUE, json);
            }
            else
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_ACTIVE_LEAGUE, string.Empty);
            }
            OnActiveLeagueChanged();
        }
    }

    /// <summary>
    /// Same storage scheme as the active league, but setting it raises no event; SetLastLeagueData
    /// raises its own.
    /// </summary>
    LeagueState PersistedLastLeague
    {
        get
        {
            string json = TactilePlayerPrefs.GetSecuredString(PREFS_LAST_LEAGUE, string.Empty);
            if(json.Length > 0)
            {
                var leagueDataHashtable = json.hashtableFromJson();
                return JsonSerializer.HashtableToObject<LeagueState>(leagueDataHashtable);
            }
            return new LeagueState();
        }
        set
        {
            if(value != null)
            {
                string json = value.ObjectToHashtable().toJson();
                TactilePlayerPrefs.SetSecuredString(PREFS_LAST_LEAGUE, json);
            }
            else
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_LAST_LEAGUE, string.Empty);
            }
        }
    }
}
