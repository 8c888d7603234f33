/*
 * Keeps the player's best local tournament score, the active tournament's leaderboard and the
 * previous tournament's results, and reconciles them with a cloud client. Each of the three is
 * stored as JSON in secured player prefs. The constructor loads all three and subscribes to user
 * changes. A valid user starts coroutines that fetch both tournaments and push any unsubmitted
 * local score, while losing the user resets both tournament states. Score submissions update the
 * local score and the cached leaderboard first, then run SubmitLocalScoreCr, which marks the score
 * as sent only if it did not change during the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class TournamentManager
{
    /// <summary>
    /// These keys name the stored prefs entries, so changing one orphans data already saved under
    /// the old key.
    /// </summary>
    private const string PREFS_LOCAL_SCORE = "TournamentManagerLocalScore";
    private const string PREFS_ACTIVE_TOURNAMENT = "TournamentManagerActiveTournament";
    private const string PREFS_LAST_TOURNAMENT = "TournamentManagerLastTournament";

    private CloudClient cloudClient;

    private LocalScore localScore;
    private TournamentState activeTournament;
    private TournamentState lastTournament;

    public event Action ActiveTournamentChanged;
    public event Action LastTournamentDataAvailable;

    public TournamentManager(CloudClient cloudClient)
    {
        this.cloudClient = cloudClient;

        localScore = PersistedLocalScore;
        activeTournament = PersistedActiveTournament;
        lastTournament = PersistedLastTournament;

        cloudClient.UserChanged += UserChangedHandler;
    }
    ~TournamentManager()
    {
        cloudClient.UserChanged -= UserChangedHandler;
    }

    private bool IsError(object error)
    {
        return error != null;
    }

    private void UserChangedHandler(TactileCloudUser user)
    {
        if (cloudClient.HasValidUser)
        {
            // Each refresh is started as its own coroutine; none of them waits for another here.
            FiberCtrl.Pool.Run(UpdateActiveTournamentCr(), false);
            FiberCtrl.Pool.Run(UpdateLastTournamentCr(), false);
            FiberCtrl.Pool.Run(SubmitLocalScoreCr(), false);
        }
        else
        {
            // Writing null stores an empty string, which later reads turn back into an empty
            // TournamentState. The local score is left as it is.
            activeTournament = new TournamentState();
            PersistedActiveTournament = null;

            lastTournament = new TournamentState();
            PersistedLastTournament = null;
        }
    }

    public void SubmitVideoIdForScore(int score, int videoId)
    {
        CloudScore cloudScore = null;
        if (cloudClient.HasValidUser)
        {
            cloudScore = GetActiveTournamentScore(cloudClient.CachedMe.CloudId);
        }

        // the video only matters, if its score wins at least localScore or the cloud record
        if (localScore.Score == score && (cloudScore == null || score >= cloudScore.Score))
        {
            localScore.VideoId = videoId;
            localScore.SubmittedToCloud = false;
            PersistedLocalScore = localScore;
        }

        if (cloudClient.HasValidUser)
        {
            FiberCtrl.Pool.Run(SubmitLocalScoreCr(), false);
        }
    }

    public void SubmitScore(int score)
    {
        CloudScore cloudScore = null;
        if (cloudClient.HasValidUser)
        {
            cloudScore = GetActiveTournamentScore(cloudClient.CachedMe.CloudId);
        }

        // Both comparisons are strict. Example: local 300, cloud 350, score 320 is not a new best.
        // The cloud score is null when there is no valid user or no own entry.
        if (score > localScore.Score && (cloudScore == null || score > cloudScore.Score))
        {
            // Update local active tournament scores, if this would make it.
            if (cloudScore != null)
            {
                cloudScore.Score = score;

                // Keeps the leaderboard in descending order after the player's own entry is
                // raised; GetFirstFriendScoreBetterThan relies on this order.
                activeTournament.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                PersistedActiveTournament = activeTournament;
            }
            else if (cloudClient.HasValidUser)
            {
                // An own leaderboard entry is only created for a logged-in user, because it needs
                // the cloud id.
                cloudScore = new CloudScore();
                cloudScore.Score = score;
                cloudScore.UserId = cloudClient.CachedMe.CloudId;
                activeTournament.Scores.Add(cloudScore);

                activeTournament.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                PersistedActiveTournament = activeTournament;
            }
            
            // store the new score locally
            localScore.Score = score;
            // A new best score drops the video id, since any stored video belonged to the earlier
            // score.
            localScore.VideoId = 0;
            localScore.SubmittedToCloud = false;
            PersistedLocalScore = localScore;
        }        

        // always submit the score to the cloud. The cloud must keep track of the "latest" or "lastFail" data.
        if (cloudClient.HasValidUser)
        {
            FiberCtrl.Pool.Run(SubmitLocalScoreCr(), false);
        }
    }

    /// <summary>
    /// Does nothing if the local score is already marked as sent. Otherwise it drives the cloud
    /// client's enumerator inline, passing each of its steps on to the caller.
    /// </summary>
    public IEnumerator SubmitLocalScoreCr()
    {
        if (!localScore.SubmittedToCloud)
        { // take a copy of the local score, to prevent race conditions. We want to submit a stable value to the cloud.
            var score = localScore.Score;
            var videoId = localScore.VideoId;

            // try submitting the score
            object error = null;
            var it = cloudClient.SubmitScore(
                score,
                videoId,
                delegate(object err, CloudScore updatedCloudScore, int tournamentId, int tournamentEndInSeconds, DateTime utcReceived)
                {
                    error = err;

                    if (err == null)
                    {
                        // In the same tournament, the own entry is only raised, never lowered. A
                        // different id means the server moved on. The active leaderboard is then
                        // replaced with just the returned score, and the finished tournament's
                        // results are fetched.
                        if (tournamentId == activeTournament.TournamentId)
                        {
                            var myScore = GetActiveTournamentScore(updatedCloudScore.UserId);
                            if (myScore != null && (updatedCloudScore.Score > myScore.Score))
                            {
                                myScore.Score = updatedCloudScore.Score;
                                PersistedActiveTournament = activeTournament;
                            }
                        }
                        else
                        {
                            var scores = new List<CloudScore>();
                            scores.Add(updatedCloudScore);

                            SetActiveTournamentData(scores, tournamentId, tournamentEndInSeconds, utcReceived);
                            FiberCtrl.Pool.Run(UpdateLastTournamentCr(), false);
                        }

                        // schedule the claim at the time the tournament ends
                        LocalNotificationManager.Schedule("tournamentEnded", new LocalNotificationManager.Notification
                        {
                            WhenEpochSeconds = activeTournament.UtcEndTime.ToUtcEpoch(),
                            AlertBody = Language.Get("TOURNAMENT_CLAIM"),
                            AlertAction = Language.Get("CLAIM_NOW"),
                            BadgeCount = 1,
                        });
                    }
                }
            );

            while (it.MoveNext())
                yield return it.Current;

            // On error, SubmittedToCloud stays false, so the next submission or user change
            // retries.
            if (IsError(error))
                yield break;

            // If the local score was not updated while submitting, we can safely say, we are done.
            if (score == localScore.Score)
            {
                localScore.SubmittedToCloud = true;
                PersistedLocalScore = localScore;
            }
        }
    }

    public IEnumerator UpdateActiveTournamentCr()
    {
        // Captured before the request so the callback can tell whether the server switched
        // tournaments.
        var lastActiveTournamentId = activeTournament.TournamentId;

        // get the active tournament
        var it = cloudClient.GetScores(
            delegate(object err, List<CloudScore> scores, int tournamentId, int tournamentEndInSeconds, DateTime utcReceived)
            {
                if (err == null)
                {
                    // The server list replaces the cached scores before the local score is merged
                    // in.
                    activeTournament.Scores = scores;

                    // While unsubmitted, the local best is shown in the leaderboard. Example:
                    // local 700, server 650 puts the own entry at 700 and re-sorts.
                    if (!localScore.SubmittedToCloud)
                    {
                        // if user is logged in, we replace all our scores and update, if local is better
                        if (cloudClient.HasValidUser)
                        {
                            var myScore = GetActiveTournamentScore(cloudClient.CachedMe.CloudId);
                            if (myScore != null)
                            {
                                if (localScore.Score > myScore.Score)
                                {
                                    myScore.Score = localScore.Score;

                                    activeTournament.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                                }
                            }
                            else
                            {
                                // ok, we don't have a score. So let's take our local score and add that.
                                myScore = new CloudScore();
                                myScore.Score = localScore.Score;
                                myScore.UserId = cloudClient.CachedMe.CloudId;
                                activeTournament.Scores.Add(myScore);

                                activeTournament.Scores.Sort((x, y) => y.Score.CompareTo(x.Score));
                            }
                        }
                    }
                    else
                    {
                        // the server already knows of our local score. If it returned something worse, we take that.
                        if (cloudClient.HasValidUser)
                        {
                            // Once submitted, the server is authoritative: a higher local score is
                            // lowered to the server's value.
                            var myScore = GetActiveTournamentScore(cloudClient.CachedMe.CloudId);
                            if (myScore != null)
                            {
                                if (localScore.Score > myScore.Score)
                                {
                                    localScore.Score = myScore.Score;
                                    PersistedLocalScore = localScore;
                                }                              
                            }
                            else
                            {
                                // our local score was not submitted (but maybe older videos)
                                // set clean score (video will be deleted by client)
                                localScore.Score = 0;
                                localScore.VideoId = 0;
                                PersistedLocalScore = localScore;                            
                            }
                        }
                    }

                    // This also persists the data and raises ActiveTournamentChanged, whether or
                    // not anything changed.
                    SetActiveTournamentData(activeTournament.Scores, tournamentId, tournamentEndInSeconds, utcReceived);

                    // When the tournament changes, we need to get the scores of the last tournament.
                    if (lastActiveTournamentId != tournamentId)
                    {
                        FiberCtrl.Pool.Run(UpdateLastTournamentCr(), false);
                    }
                }
                else
                {
                    // something failed, leave the old scores intact.
                }
            }
        );
        while (it.MoveNext())
            yield return it.Current;
    }

    private void SetActiveTournamentData(List<CloudScore> scores, int tournamentId, int tournamentEndInSeconds, DateTime utcReceived)
    {
        // the timer starts the end of the download (now)
        activeTournament.Scores = scores;
        activeTournament.TournamentId = tournamentId;
        activeTournament.EndsInSeconds = tournamentEndInSeconds;
        activeTournament.UtcReceived = utcReceived;

        PersistedActiveTournament = activeTournament;
    }

    public IEnumerator UpdateLastTournamentCr()
    {
        // Results are accepted only when non-empty and from a different id. This way a state
        // cleared by ClearLastTournament, which keeps its id, is not refilled with the same
        // tournament.
        var lastTournamentId = lastTournament.TournamentId;

        var it = cloudClient.GetLastScores(
            delegate(object err, List<CloudScore> scores, int tournamentId, int tournamentEndInSeconds, DateTime utcReceived)
            {
                if (err == null)
                {
                    // Don't update, if the ids did not change. Or we might remove the meaning of the lastTournament.
                    if (scores.Count > 0 && tournamentId != lastTournamentId)
                    {
                        SetLastTournamentData(scores, tournamentId, tournamentEndInSeconds, utcReceived);
                    }
                }
                else
                {
                    // something failed, leave the old ones intact.
                }
            }
        );
        while (it.MoveNext())
            yield return it.Current;
    }

    private void SetLastTournamentData(List<CloudScore> scores, int tournamentId, int tournamentEndInSeconds, DateTime utcReceived)
    {
        lastTournament.Scores = scores;
        lastTournament.TournamentId = tournamentId;
        lastTournament.EndsInSeconds = tournamentEndInSeconds;
        lastTournament.UtcReceived = utcReceived;

        PersistedLastTournament = lastTournament;

        // Only call event when we have scores
        if (scores.Count > 0)
        {
            OnLastTournamentDataAvailable();
        }
    }

    public CloudScore GetActiveTournamentScore()
    {
        // Returns null without a valid user.
        if (cloudClient.HasValidUser)
            return GetActiveTournamentScore(cloudClient.CachedMe.CloudId);
        else
            return null;
    }

    public CloudScore GetActiveTournamentScore(string userId)
    {
        // Linear search returning the first entry with a matching id, or null.
        foreach (var s in activeTournament.Scores)
        {
            if (s.UserId == userId)
            {
                return s;
            }
        }
        return null;
    }

    public LocalScore LocalScore { get { return localScore; } }

    private bool IsOwnScore(CloudScore score)
    {
        // The CachedMe check avoids a null dereference when no user is cached.
        return cloudClient.CachedMe != null && score.UserId == cloudClient.CachedMe.CloudId;
    }

    /// <summary>
    /// Because the list is sorted in descending order, the last score above the given one is the
    /// lowest such score, the next one to beat, excluding the player's own entry.
    /// </summary>
    public CloudScore GetFirstFriendScoreBetterThan(int score)
    {
        // Example: scores 900, 700, 500 (own), 400 with score 450 gives 700. The 900 is passed
        // over, the own 500 is skipped, and 400 is not above 450. Returns null when nothing is
        // higher.
        CloudScore nextBetter = null;
        foreach (var s in activeTournament.Scores)
        {
            if (s.Score > score && !IsOwnScore(s))
            {
                nextBetter = s;
            }
        }
        return nextBetter;
    }

    public TournamentState ActiveTournament { get { return activeTournament; } }
    public TournamentState LastTournament { get { return lastTournament; } }

    public void ClearLastTournament()
    {
        // Scores and timing are dropped but the id is kept, so the same finished tournament is not
        // reloaded.
        lastTournament = new TournamentState { TournamentId = lastTournament.TournamentId };
        PersistedLastTournament = lastTournament;
    }

    private void OnActiveTournamentChanged()
    {
        if (ActiveTournamentChanged != null)
        {
            ActiveTournamentChanged();
        }
    }

    private void OnLastTournamentDataAvailable()
    {
        if (LastTournamentDataAvailable != null)
        {
            LastTournamentDataAvailable();
        }
    }

    #region persisted data

    private LocalScore PersistedLocalScore
    {
        get
        {
            // Each read deserializes afresh from prefs, giving a new object. An empty stored
            // string means nothing was saved, and a default LocalScore is returned.
            var str = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_SCORE, string.Empty);
            if (str.Length > 0)
            {
                return JsonSerializer.HashtableToObject<LocalScore>(MiniJsonExtensions.hashtableFromJson(str));
            }
            return new LocalScore();
        }
        set
        {
            if (value != null)
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORE, MiniJsonExtensions.toJson(JsonSerializer.ObjectToHashtable(value)));
            }
            else
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORE, string.Empty);
            }
        }
    }

    private TournamentState PersistedActiveTournament
    {
        get
        {
            var str = TactilePlayerPrefs.GetSecuredString(PREFS_ACTIVE_TOURNAMENT, string.Empty);
            if (str.Length > 0)
            {
                return JsonSerializer.HashtableToObject<TournamentState>(MiniJsonExtensions.hashtableFromJson(str));
            }
            return new TournamentState();
        }
        set
        {
            if (value != null)
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_ACTIVE_TOURNAMENT, MiniJsonExtensions.toJson(JsonSerializer.ObjectToHashtable(value)));
            }
            else
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_ACTIVE_TOURNAMENT, string.Empty);
            }
            // Raised on every write, including null and unchanged values.
            OnActiveTournamentChanged();
        }
    }

    private TournamentState PersistedLastTournament
    {
        get
        {
            var str = TactilePlayerPrefs.GetSecuredString(PREFS_LAST_TOURNAMENT, string.Empty);
            if (str.Length > 0)
            {
                return JsonSerializer.HashtableToObject<TournamentState>(MiniJsonExtensions.hashtableFromJson(str));
            }
            return new TournamentState();
        }
        set
        {
            if (value != null)
            {
                TactilePlayerPrefs.SetSecuredString(PREFS_LAST_TOURNAMENT, MiniJsonExtensions.toJson(JsonSerializer.ObjectToHashtable(value)));
            }
            else
            {
                // No event here; LastTournamentDataAvailable is only raised from
                // SetLastTournamentData.
                TactilePlayerPrefs.SetSecuredString(PREFS_LAST_TOURNAMENT, string.Empty);
            }
        }
    }

    #endregion

    public class TournamentState
    {
        public TournamentState()
        {
            Scores = new List<CloudScore>();
        }

        /// <summary>
        /// These short keys are the stored JSON names, so renaming one makes existing saved data
        /// unreadable for that field.
        /// </summary>
        [JsonSerializable("t")]
        public int TournamentId { get; set; }

        [JsonSerializable("sc", JsonOption.Container, typeof(CloudScore))]
        public List<CloudScore> Scores { get; set; }

        [JsonSerializable("e")]
        public int EndsInSeconds { get; set; }

        [JsonSerializable("r")]
        public DateTime UtcReceived { get; set; }

        /// <summary>
        /// Example: received at 12:00 with EndsInSeconds 3600 gives an end time of 13:00 UTC.
        /// </summary>
        public DateTime UtcEndTime { get { return UtcReceived + TimeSpan.FromSeconds(EndsInSeconds); } }
    }
}
