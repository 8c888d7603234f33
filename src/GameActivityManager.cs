/*
 * Loads server-defined activities and their awards, tracks the player's progress toward them, and
 * grants award currency when an award is claimed. `loadActivity` fetches the activity list, and
 * `loadConfig` parses it into `activityInfos`, restoring progress, award status and rank index
 * from `TactilePlayerPrefs`. `addProgress` later raises progress against server time and unlocks
 * awards whose condition is met. `receiveAward` then claims an unlocked award through
 * `receiveAwardCallback`. All persisted values share one key scheme: a prefix, the user, the
 * activity and a day-of-year, with -1 as the day for activities settled at their end time.
 */
using System;
using System.Collections;
using UnityEngine;
using Prime31;


public class GameActivityManager  {
    /// <summary>
    /// Prefix of every saved preference key. Changing it makes all earlier saved progress, status
    /// and rank values unreachable, so they read back as defaults.
    /// </summary>
    public const string date_version = "data_version_0_0_1";

    /// <summary>
    /// Filled by `loadConfig`. It stays empty until the server answers, so `addProgress` and
    /// `receiveAward` find nothing to act on before then.
    /// </summary>
    public BetterList<ActivityInfo> activityInfos;

    /// <summary>
    /// Set only by `loadActivity(Game)`. `receiveAwardCallback` needs it to credit currency, so
    /// claiming after only the parameterless `loadActivity` would dereference null.
    /// </summary>
    private Game game;
    /// <summary>
    /// Static, so the value is shared by every instance; `reset` sets it and `GrindBonus` back to
    /// zero.
    /// </summary>
    public static int StreakBonus = 0;
    public static int GrindBonus = 0;

    /// <summary>
    /// Invoked at the end of each `addProgress` server reply, even when the reply could not be
    /// decoded or no activity matched.
    /// </summary>
    public Action onProgressChange;
    public GameActivityManager(){}

    /// <summary>
    /// Creates the list only if it is missing, so callers can iterate it at once. The real contents
    /// arrive asynchronously in `loadConfig`, which replaces this list.
    /// </summary>
    public void loadActivity() 
    {
        if (activityInfos == null)
        {
            activityInfos = new BetterList<ActivityInfo>();
        }
        WWWForm form = new WWWForm();
        form.AddField("uId", SdkWorkManager.instance.getSdkUserName());
        FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getActivities.do", form, new Action<WWW>(loadConfig)), false);
    }

    /// <summary>
    /// Stores the game before loading activities, so later award callbacks can reach its user
    /// settings. It also fetches push settings separately; a failed request or an undecodable body
    /// leaves the saved settings unchanged.
    /// </summary>
    public void loadActivity(Game game)
    {
        this.game = game;
        this.loadActivity();
        FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getGamePushData.do", delegate(WWW request)
        {
            if (request.error != null)
            {
                return;
            }
            object obj = JsonSerializer.Decode(typeof(GamePushSettings), request.text);
            if (obj == null)
            {
                return;
            }
            game.Director.UserSettings.gamePushSettings = (GamePushSettings)obj;
            game.Director.UserSettings.Save();
        }), false);
    }

    /// <summary>
    /// Does nothing on a request error, which keeps the previous list. On success it replaces the
    /// list, so a reload never duplicates entries.
    /// </summary>
    private void loadConfig(WWW request)
    {
        if (request.error == null)
        {
            this.activityInfos = new BetterList<ActivityInfo>();
            Hashtable response = (Hashtable)MiniJSON.jsonDecode(request.text);
            if (response != null)
            {
                // The activity array arrives as a JSON string nested inside the outer JSON, hence
                // the second decode below.
                string resultJson = (string)response["result"];
                // Server time, not device time, picks the day-of-year used in every preference key
                // below.
                DateTime serverTime = UnixTime.UnixTimestampToDateTime((double)response["time"]);
                ArrayList activities = (ArrayList)MiniJSON.jsonDecode(resultJson);
                for (int i = 0; i < activities.Count; i++)
                {
                    ActivityInfo activityInfo = new ActivityInfo();
                    Hashtable activityJson = (Hashtable)activities[i];
                    activityInfo.name = (string)activityJson["name"];
                    activityInfo.content = (string)activityJson["content"];
                    activityInfo.startTime = UnixTime.UnixTimestampToDateTime((double)activityJson["startTime"]);
                    activityInfo.endTime = UnixTime.UnixTimestampToDateTime((double)activityJson["endTime"]);
                    activityInfo.awards = new BetterList<ActivityAward>();
                    activityInfo.settlementType = Convert.ToInt32(activityJson["settlementType"]);
                    activityInfo.endHour = Convert.ToInt32(activityJson["endHour"]);
                    activityInfo.startHour = Convert.ToInt32(activityJson["startHour"]);
                    activityInfo.type = Convert.ToInt32(activityJson["type"]);
                    activityInfo.aId = (string)activityJson["activityId"];
                    // Restores locally saved progress; it defaults to 0 when nothing is saved for
                    // this user, activity and day. For a daily activity on day 45 the key ends in
                    // "-45", so progress effectively restarts each new day.
                    activityInfo.curProgress = this.getActivityProgress(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityInfo.settlementType, serverTime.DayOfYear);
                    ArrayList awardsJson = (ArrayList)activityJson["awards"];
                    for (int j = 0; j < awardsJson.Count; j++)
                    {
                        Hashtable awardJson = (Hashtable)awardsJson[j];
                        ActivityAward activityAward = new ActivityAward();
                        activityAward.awardId = (string)awardJson["awardId"];
                        // Uses the overload whose default is the server's status, so a locally
                        // saved status wins and the server value applies only when nothing was
                        // saved.
                        activityAward.status = this.getActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, serverTime.DayOfYear, Convert.ToInt32(awardJson["status"]));
                        activityAward.awardReceiveCondition = Convert.ToInt32(awardJson["condition"]);
                        activityAward.awardReceiveNumberLimit = Convert.ToInt32(awardJson["number"]);
                        activityAward.awardReceiveCurNumber = Convert.ToInt32(awardJson["curNumber"]);
                        activityAward.activityAwardDetail = new BetterList<ActivityAwardDetail>();
                        activityAward.desc = (string)awardJson["desc"];
                        activityAward.curReceiveRankIndex = this.getActivityAwardRankIndex(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, serverTime.DayOfYear);
                        ArrayList detailsJson = (ArrayList)awardJson["awardDetails"];
                        for (int k = 0; k < detailsJson.Count; k++)
                        {
                            Hashtable detailJson = (Hashtable)detailsJson[k];
                            ActivityAwardDetail detail = new ActivityAwardDetail
                            {
                                awardType = Convert.ToInt32(detailJson["awardType"]),
                                number = Convert.ToInt32(detailJson["number"])
                            };
                            activityAward.activityAwardDetail.Add(detail);
                        }
                        activityInfo.awards.Add(activityAward);
                    }
                    this.activityInfos.Add(activityInfo);
                }
            }
        }
    }

    public void reset()
    {
        GrindBonus = 0;
        StreakBonus = 0;
    }

    /// <summary>
    /// Two modes apply. With `isProgressReplace`, progress is treated as a best score: current 5
    /// and new 3 keeps 5, while new 7 gives 7. Otherwise it is added, so 5 plus 3 gives 8. Zero
    /// progress returns before any request is made.
    /// </summary>
    public void addProgress(int activityType, int progress, bool isProgressReplace = true) 
    {
        if (progress == 0)
        {
            return;
        }
        // The server time decides both the daily key and the hour window, so the device clock
        // cannot shift either one.
        FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate(WWW request)
        {
            Hashtable response = (Hashtable)MiniJSON.jsonDecode(request.text);
            if (response != null)
            {
                DateTime serverTime = UnixTime.UnixTimestampToDateTime((double)response["time"]);
                for (int j = 0; j < this.activityInfos.size; j++)
                {
                    ActivityInfo activityInfo = this.activityInfos[j];
                    if (activityInfo.type == activityType)
                    {
                        // Both hour bounds are inclusive on whole hours. With `startHour` 8 and
                        // `endHour` 20, 20:59 still counts and 21:00 does not.
                        if (serverTime.Hour >= activityInfo.startHour  && serverTime.Hour <= activityInfo.endHour)
                        {
                            if (isProgressReplace)
                            {
                                if (progress > activityInfo.curProgress)
                                {
                                    activityInfo.curProgress = progress;
                                }
                            }
                            else
                            {
                                activityInfo.curProgress += progress;
                            }
                            // Progress is saved even in replace mode when it did not change. This
                            // is harmless, since the same value is written again.
                            saveActivityProgress(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityInfo.settlementType, serverTime.DayOfYear, activityInfo.curProgress);
                            for (int k = 0; k < activityInfo.awards.size; k++)
                            {
                                ActivityAward activityAward = activityInfo.awards[k];
                                // Only awards still unfinished are unlocked, so an award already
                                // finished or received is never reset by later progress.
                                if (activityAward.status == ActivityConstants.UnFinish_Activity && activityInfo.curProgress >= activityAward.awardReceiveCondition )
                                {
                                    activityAward.status = ActivityConstants.Finish_Activity;
                                    saveActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, serverTime.DayOfYear, activityAward.status);
                                    //如果该奖项可领取
                                    activityAward.curReceiveRankIndex = activityAward.awardReceiveCurNumber + 1;
                                    // The rank recorded is one past the server's claim count at
                                    // unlock time. For example, if 4 players had claimed it, this
                                    // player's rank is 5.
                                    saveActivityAwardRankIndex(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, serverTime.DayOfYear, activityAward.curReceiveRankIndex);
                                }
                            }
                        }
                    }
                }

            }
            if (this.onProgressChange != null)
            {
                this.onProgressChange();
            }
        }), false);
    }

    /// <summary>
    /// All six save and load helpers build the same key shape. `EndTime` settlement replaces the
    /// day with -1, so a single value spans the whole activity instead of one per day.
    /// </summary>
    private void saveActivityAwardRankIndex(string uid,string aid,string awardId ,int  settlementType ,int day ,int index) {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime) {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-rank_index-" + uid + "-" + aid + "-" + awardId + "-" + day,index);
        PlayerPrefs.Save();
    }

    private int getActivityAwardRankIndex(string uid, string aid, string awardId, int settlementType, int day)
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-rank_index-" + uid + "-" + aid + "-" + awardId + "-" + day, 0);
    }

    /// <summary>
    /// Each save calls `PlayerPrefs.Save` at once, so a crash right after progress is recorded does
    /// not lose it.
    /// </summary>
    private void saveActivityProgress(string uid, string aid,int settlementType,int day,int progress)
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-progress-"+uid+"-"+aid+"-"+day,progress);
        PlayerPrefs.Save();
    }

    private int getActivityProgress(string uid,string aid,int settlementType,int day) 
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-progress-" + uid + "-" + aid + "-" + day, 0);
    }

    private void saveActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day, int status) 
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, status);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The default `UnFinish_Activity` means an award with no saved status reads as not yet
    /// reached.
    /// </summary>
    private int getActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day)
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, ActivityConstants.UnFinish_Activity);
    }

    /// <summary>
    /// Identical to the overload above except that the caller supplies the fallback status.
    /// `loadConfig` uses this overload to fall back to the server's status.
    /// </summary>
    private int getActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day, int status) 
    {
        if (settlementType == ActivityConstants.Activity_SettlementType_EndTime)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, status);
    }

    /// <summary>
    /// Errors are reported only through `callback`. Any exception thrown while starting the request
    /// is caught and dropped, and in that case `callback` is never invoked.
    /// </summary>
    public void receiveAward(string aId,string awardId,Action<int> callback)
    {
        try
        {
            ActivityInfo activityInfo = null;
            ActivityAward activityAward = null;
            // The search does not stop at the first matching activity. `activityInfo` ends up as
            // the last activity with this `aId`, and `activityAward` as the last award found with
            // this `awardId`.
            for (int i = 0; i < this.activityInfos.size; i++)
            {
                if (this.activityInfos[i].aId == aId)
                {
                    activityInfo = this.activityInfos[i];
                    for (int j = 0; j < activityInfo.awards.size; j++)
                    {
                        if (activityInfo.awards[j].awardId == awardId)
                        {
                            activityAward = activityInfo.awards[j];
                            break;
                        }
                    }
                }
            }
            // Proceeds only for an award that is finished but not yet received; any other state
            // returns silently without a callback.
            if (!(activityInfo == null || activityAward == null || activityAward.status != ActivityConstants.Finish_Activity))
            {
                // When the claim count is known (not -1) and has reached the limit, the claim
                // server is skipped. Only the server time is fetched, and `receiveAwardCallback`
                // treats that reply as a success because it has no status field.
                if (activityAward.awardReceiveCurNumber!=-1 &&activityAward.awardReceiveCurNumber >= activityAward.awardReceiveNumberLimit)
                {
                    FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate(WWW request)
                    {
                        if (request.error != null)
                        {
                            callback.Invoke(ActivityConstants.Status_Error);
                            return;
                        }
                        // The status is rechecked when the reply arrives, so two overlapping
                        // claims for the same award cannot both grant it.
                        if (activityAward.status == ActivityConstants.Finish_Activity)
                        {
                            receiveAwardCallback(aId, activityAward, activityInfo.settlementType, request.text, callback);
                        }
                    }), false);
                }
                else
                {
                    // This path sends the player, activity and award to the server and lets the
                    // server's status decide the outcome.
                    WWWForm form = new WWWForm();
                    form.AddField("aId", aId);
                    form.AddField("awardId", awardId);
                    form.AddField("uId", SdkWorkManager.instance.getSdkUserName());
                    FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/receiveAward.do", form, delegate(WWW request)
                    {
                        if (request.error != null)
                        {
                            callback.Invoke(ActivityConstants.Status_Error);
                            return;
                        }
                        if (activityAward.status == ActivityConstants.Finish_Activity)
                        {
                            this.receiveAwardCallback(aId, activityAward, activityInfo.settlementType, request.text, callback);
                        }
                    }), false);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// On success it increments the local claim count and marks the award received. It persists
    /// only the status, then credits each detail's amount to the matching currency.
    /// </summary>
    private void receiveAwardCallback(string aId, ActivityAward activityAward, int settlement, string result, Action<int> callback)
    {
        Hashtable response = (Hashtable)MiniJSON.jsonDecode(result);
        // When "status" is missing, `Convert.ToInt32` of null yields 0. That 0 is also what the
        // success callback receives on the server-time path.
        int code = Convert.ToInt32(response["status"]);
        // Only the receive-award answer carries a status; the server-time answer used past the limit has none.
        if (response.ContainsKey("status") && code != ActivityConstants.Status_Successful)
        {
            if (callback != null)
            {
                callback.Invoke(code);
            }
            return;
        }
        // The reply's time picks the day key for the saved status, matching the day the progress
        // was stored under for daily activities.
        DateTime serverTime = UnixTime.UnixTimestampToDateTime((double)response["time"]);
        activityAward.awardReceiveCurNumber++;
        activityAward.status = ActivityConstants.Has_Receive_Award;
        saveActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), aId, activityAward.awardId , settlement ,serverTime.DayOfYear , activityAward.status  );
        // Gold details add to `Coins` and key details add to `Diamonds`. Detail types matching
        // neither constant are skipped, and settings are saved after each credited detail.
        for (int i = 0; i < activityAward.activityAwardDetail.size; i++)
        {
            ActivityAwardDetail activityAwardDetail = activityAward.activityAwardDetail[i];
            if (activityAwardDetail.awardType == ActivityConstants.Award_Type_Gold)
            {
                this.game.Director.UserSettings.Currency.Coins += activityAwardDetail.number;
                this.game.Director.UserSettings.Save();
            }
            if (activityAwardDetail.awardType == ActivityConstants.Award_Type_Key)
            {
                this.game.Director.UserSettings.Currency.Diamonds += activityAwardDetail.number;
                this.game.Director.UserSettings.Save();
            }
        }
        if (callback != null)
        {
            callback.Invoke(code);
        }

    }

}
