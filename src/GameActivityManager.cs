using System;
using System.Collections;
using UnityEngine;
using Prime31;


public class GameActivityManager  {
    public const string date_version = "data_version_0_0_1";

    public BetterList<ActivityInfo> activityInfos;

    private Game game;
    public static int StreakBonus = 0;
    public static int GrindBonus = 0;

    public Action onProgressChange;
    public GameActivityManager(){}

    public void loadActivity() 
    {
        if (activityInfos == null)
        {
            activityInfos = new BetterList<ActivityInfo>();
        }
        WWWForm wWWForm = new WWWForm();
        wWWForm.AddField("uId", SdkWorkManager.instance.getSdkUserName());
        FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getActivities.do", wWWForm, new Action<WWW>(loadConfig)), false);
    }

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

    private void loadConfig(WWW request)
    {
        if (request.error == null)
        {
            this.activityInfos = new BetterList<ActivityInfo>();
            Hashtable hashtable = (Hashtable)MiniJSON.jsonDecode(request.text);
            if (hashtable != null)
            {
                string text = (string)hashtable["result"];
                DateTime dateTime = UnixTime.UnixTimestampToDateTime((double)hashtable["time"]);
                ArrayList arrayList = (ArrayList)MiniJSON.jsonDecode(text);
                for (int i = 0; i < arrayList.Count; i++)
                {
                    ActivityInfo activityInfo = new ActivityInfo();
                    Hashtable hashtable2 = (Hashtable)arrayList[i];
                    activityInfo.name = (string)hashtable2["name"];
                    activityInfo.content = (string)hashtable2["content"];
                    activityInfo.startTime = UnixTime.UnixTimestampToDateTime((double)hashtable2["startTime"]);
                    activityInfo.endTime = UnixTime.UnixTimestampToDateTime((double)hashtable2["endTime"]);
                    activityInfo.awards = new BetterList<ActivityAward>();
                    activityInfo.settlementType = Convert.ToInt32(hashtable2["settlementType"]);
                    activityInfo.endHour = Convert.ToInt32(hashtable2["endHour"]);
                    activityInfo.startHour = Convert.ToInt32(hashtable2["startHour"]);
                    activityInfo.type = Convert.ToInt32(hashtable2["type"]);
                    activityInfo.aId = (string)hashtable2["activityId"];
                    activityInfo.curProgress = this.getActivityProgress(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityInfo.settlementType, dateTime.DayOfYear);
                    ArrayList arrayList2 = (ArrayList)hashtable2["awards"];
                    for (int j = 0; j < arrayList2.Count; j++)
                    {
                        Hashtable hashtable3 = (Hashtable)arrayList2[j];
                        ActivityAward activityAward = new ActivityAward();
                        activityAward.awardId = (string)hashtable3["awardId"];
                        activityAward.status = this.getActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, dateTime.DayOfYear, Convert.ToInt32(hashtable3["status"]));
                        activityAward.awardReceiveCondition = Convert.ToInt32(hashtable3["condition"]);
                        activityAward.awardReceiveNumberLimit = Convert.ToInt32(hashtable3["number"]);
                        activityAward.awardReceiveCurNumber = Convert.ToInt32(hashtable3["curNumber"]);
                        activityAward.activityAwardDetail = new BetterList<ActivityAwardDetail>();
                        activityAward.desc = (string)hashtable3["desc"];
                        activityAward.curReceiveRankIndex = this.getActivityAwardRankIndex(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, dateTime.DayOfYear);
                        ArrayList arrayList3 = (ArrayList)hashtable3["awardDetails"];
                        for (int k = 0; k < arrayList3.Count; k++)
                        {
                            Hashtable hashtable4 = (Hashtable)arrayList3[k];
                            ActivityAwardDetail item = new ActivityAwardDetail
                            {
                                awardType = Convert.ToInt32(hashtable4["awardType"]),
                                number = Convert.ToInt32(hashtable4["number"])
                            };
                            activityAward.activityAwardDetail.Add(item);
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

    public void addProgress(int activityType, int progress, bool isProgressReplace = true) 
    {
        if (progress == 0)
        {
            return;
        }
        FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate(WWW request)
        {
            Hashtable hashtable = (Hashtable)MiniJSON.jsonDecode(request.text);
            if (hashtable != null)
            {
                DateTime dateTime = UnixTime.UnixTimestampToDateTime((double)hashtable["time"]);
                for (int j = 0; j < this.activityInfos.size; j++)
                {
                    ActivityInfo activityInfo = this.activityInfos[j];
                    if (activityInfo.type == activityType)
                    {
                        if (dateTime.Hour >= activityInfo.startHour  && dateTime.Hour <= activityInfo.endHour)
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
                            saveActivityProgress(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityInfo.settlementType, dateTime.DayOfYear, activityInfo.curProgress);
                            for (int k = 0; k < activityInfo.awards.size; k++)
                            {
                                ActivityAward activityAward = activityInfo.awards[k];
                                if (activityAward.status == 2 && activityInfo.curProgress >= activityAward.awardReceiveCondition )
                                {
                                    activityAward.status = 3;
                                    saveActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, dateTime.DayOfYear, activityAward.status);
                                    //如果该奖项可领取
                                    activityAward.curReceiveRankIndex = activityAward.awardReceiveCurNumber + 1;
                                    saveActivityAwardRankIndex(SdkWorkManager.instance.getSdkUserName(), activityInfo.aId, activityAward.awardId, activityInfo.settlementType, dateTime.DayOfYear, activityAward.curReceiveRankIndex);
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

    private void saveActivityAwardRankIndex(string uid,string aid,string awardId ,int  settlementType ,int day ,int index) {
        if (settlementType == 2) {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-rank_index-" + uid + "-" + aid + "-" + awardId + "-" + day,index);
        PlayerPrefs.Save();
    }

    private int getActivityAwardRankIndex(string uid, string aid, string awardId, int settlementType, int day)
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-rank_index-" + uid + "-" + aid + "-" + awardId + "-" + day, 0);
    }

    private void saveActivityProgress(string uid, string aid,int settlementType,int day,int progress)
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-progress-"+uid+"-"+aid+"-"+day,progress);
        PlayerPrefs.Save();
    }

    private int getActivityProgress(string uid,string aid,int settlementType,int day) 
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-progress-" + uid + "-" + aid + "-" + day, 0);
    }

    private void saveActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day, int status) 
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        TactilePlayerPrefs.SetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, status);
        PlayerPrefs.Save();
    }

    private int getActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day)
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, 2);
    }

    private int getActivityAwardStatus(string uid, string aId, string awardId, int settlementType, int day, int status) 
    {
        if (settlementType == 2)
        {
            day = -1;
        }
        return TactilePlayerPrefs.GetInt(date_version+"-awardStatus-" + uid + "-" + aId + "-" + awardId + "-" + day, status);
    }

    public void receiveAward(string aId,string awardId,Action<int> callback)
    {
        try
        {
            ActivityInfo activityInfo = null;
            ActivityAward activityAward = null;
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
            if (!(activityInfo == null || activityAward == null || activityAward.status != 3))
            {
                if (activityAward.awardReceiveCurNumber!=-1 &&activityAward.awardReceiveCurNumber >= activityAward.awardReceiveNumberLimit)
                {
                    FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate(WWW request)
                    {
                        if (request.error != null)
                        {
                            callback.Invoke(-1);
                            return;
                        }
                        if (activityAward.status == 3)
                        {
                            receiveAwardCallback(aId, activityAward, activityInfo.settlementType, request.text, callback);
                        }
                    }), false);
                }
                else
                {
                    WWWForm wWWForm = new WWWForm();
                    wWWForm.AddField("aId", aId);
                    wWWForm.AddField("awardId", awardId);
                    wWWForm.AddField("uId", SdkWorkManager.instance.getSdkUserName());
                    FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/receiveAward.do", wWWForm, delegate(WWW request)
                    {
                        if (request.error != null)
                        {
                            callback.Invoke(-1);
                            return;
                        }
                        if (activityAward.status == 3)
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

    private void receiveAwardCallback(string aId, ActivityAward activityAward, int settlement, string result, Action<int> callback)
    {
        Hashtable hashtable = (Hashtable)MiniJSON.jsonDecode(result);
        int code = Convert.ToInt32(hashtable["status"]);
        DateTime dateTime = UnixTime.UnixTimestampToDateTime((double)hashtable["time"]);
        activityAward.awardReceiveCurNumber++;
        activityAward.status = 4;
        saveActivityAwardStatus(SdkWorkManager.instance.getSdkUserName(), aId, activityAward.awardId , settlement ,dateTime.DayOfYear , activityAward.status  );
        for (int i = 0; i < activityAward.activityAwardDetail.size; i++)
        {
            ActivityAwardDetail activityAwardDetail = activityAward.activityAwardDetail[i];
            if (activityAwardDetail.awardType == 4)
            {
                this.game.Director.UserSettings.Currency.Coins += activityAwardDetail.number;
                this.game.Director.UserSettings.Save();
            }
            if (activityAwardDetail.awardType == 5)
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
