/*
 * Chooses the daily event that applies today from the configuration's list, keeps its missions and
 * prize-claimed state, and schedules local notifications for events one and seven days ahead.
 * DailyEventDefinition is a serialized event on a UTC calendar date, with its missions and prize.
 * DailyEventManager holds the chosen definition and chooses again on every configuration update,
 * and again through CheckForChanges when the day ID moves on. Initialize must be called first,
 * because the handlers read configurationManager. An event ends at the date of the next later
 * event in the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DailyEventDefinition {
    
    /// <summary>
    /// Day, Month and Year form a UTC date. An invalid combination makes GetDayID throw from the
    /// DateTime constructor.
    /// </summary>
    [JsonSerializable("day")]
    public int Day { get; set; }

    [JsonSerializable("month")]
    public int Month { get; set; }

    [JsonSerializable("year")]
    public int Year { get; set; }

    [JsonSerializable("missionIDs", JsonOption.Container, typeof(string))]
    public List<string> MissionIDs { get; set; }

    [JsonSerializable("prize")]
    public DailyEventPrize Prize { get; set; }

    [JsonSerializable("prizeAmount")]
    public int PrizeAmount { get; set; }

    /// <summary>
    /// For token prizes, this holds the token ID that GetPrizeDesription looks up.
    /// </summary>
    [JsonSerializable("prizeData")]
    public string PrizeData { get; set; }

    /// <summary>
    /// Converts the date at UTC midnight into the day ID that the manager uses for all its
    /// comparisons.
    /// </summary>
    public int GetDayID()
    {
        return DateHelper.GetDayIDFromDate(new DateTime(Year, Month, Day, 0, 0, 0, DateTimeKind.Utc));
    }

    /// <summary>
    /// Compares all scalar fields, then compares the mission lists by count and membership. Order
    /// is therefore ignored, and duplicates are not tallied. For example, this ['a','b'] equals d
    /// ['b','a'], and also d ['a','a'].
    /// </summary>
    public bool Equals(DailyEventDefinition d)
    {
        if(d == null)
        {
            return false;
        }

        bool outerEquals = 
            d.Day == Day &&
            d.Month == Month &&
            d.Year == Year &&
            this.Prize == d.Prize &&
            this.PrizeAmount == d.PrizeAmount &&
            this.PrizeData == d.PrizeData;

        if(!outerEquals)
        {
            return false;
        }

        if(d.MissionIDs == null && this.MissionIDs == null)
        {
            return true;
        }

        if(d.MissionIDs != null && this.MissionIDs == null)
        {
            return false;
        }

        if(d.MissionIDs == null && this.MissionIDs != null)
        {
            return false;
        }

        if(d.MissionIDs.Count != this.MissionIDs.Count)
        {
            return false;
        }

        for(int q=0; q<d.MissionIDs.Count; q++)
        {
            if(!this.MissionIDs.Contains(d.MissionIDs[q]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Searches the tokens in order by ID and returns null when none matches.
    /// </summary>
    TokenDefinition GetTokenFromID(List<TokenDefinition> tokens, string ID)
    {
        for(int q=0; q<tokens.Count; q++)
        {
            if(tokens[q].ID == ID)
            {
                return tokens[q];
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the localized prize text. A token prize uses a singular or plural format with the
    /// amount and the token's entity name, which is empty when PrizeData matches no token. Other
    /// listed prizes are the formatted amount followed by a word. Any other prize falls back to the
    /// enum name. An amount of 1 picks the singular key; any other amount, 0 included, picks the
    /// plural key.
    /// </summary>
    public string GetPrizeDesription(List<TokenDefinition> tokens, TokenManager tokenManager)
    {
        switch(this.Prize)
        {
            case DailyEventPrize.Token:
            {
                string tokenName = null;
                TokenDefinition td = GetTokenFromID(tokens, this.PrizeData);
                if(td != null)
                {
                    tokenName = tokenManager.GetTokenEntityName(td);
                }

                return string.Format(
                                    Language.Get(this.PrizeAmount == 1 ? "TOKEN_PRIZE_TEXT_SINGULAR" : "TOKEN_PRIZE_TEXT_PLURAL"), 
                                    Language.FormatNumber(this.PrizeAmount),
                                    tokenName != null ? tokenName : string.Empty
                                    );
            }
            case DailyEventPrize.Bucks:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "BUCK" : "BUCK_PLURAL"));
            case DailyEventPrize.Coins:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "COIN" : "COINS"));
            case DailyEventPrize.FinalBlast:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "FINAL_BLAST" : "FINAL_BLAST_PLURAL"));
            case DailyEventPrize.Headstart:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "HEAD_START" : "HEADSTART_PLURAL"));
            case DailyEventPrize.Shield:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "FORCE_FIELD" : "FORCE_FIELD_PLURAL"));
            case DailyEventPrize.GearBox:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "GEARBOX" : "GEARBOX"));
            case DailyEventPrize.SuperGearBox:
                return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), Language.Get((this.PrizeAmount == 1) ? "SUPERBOX" : "SUPERBOX"));
        }

        return string.Format("{0} {1}", Language.FormatNumber(this.PrizeAmount), this.Prize.ToString());
    }
}

public class DailyEventManager {

    /// <summary>
    /// Raised by CheckForChanges after the event has been chosen again for a new day.
    /// </summary>
    public event System.Action DailyEventChanged;

    public DailyEventManager()
    {
        this.Missions = new MissionManager();
    }

    /// <summary>
    /// Missions are serialized embedded in this object's JSON. PrizeClaimed and CurrentEventDayID
    /// are persisted too, and SwitchDailyEvent uses them to decide whether progress is kept.
    /// </summary>
    [JsonSerializable("missions", JsonOption.Embedded)]
    public MissionManager Missions { get; private set; }

    [JsonSerializable("claimed")]
    public bool PrizeClaimed { get; private set; }

    [JsonSerializable("eventID")]
    public int CurrentEventDayID { get; set; }
    
    /// <summary>
    /// True when every active mission is complete and the prize is still unclaimed. It is false
    /// when there are no active missions.
    /// </summary>
    public bool NeedBadge {
        get {
            return IsCompleted && !PrizeClaimed;
        }
    }
    
    bool hasEndTime;
    public bool HasEndTime {
        get {
            return hasEndTime;
        }
    }
    
    DateTime endTime;
    public DateTime EndTime {
        get {
            return endTime;
        }
    }
    
    ConfigurationManager configurationManager;

    TokenManager tokenManager;
    
    /// <summary>
    /// Subscribes to configuration updates, applies the current configuration at once and records
    /// today as checked. It then schedules notifications and reschedules them each time the app
    /// resumes.
    /// </summary>
    public void Initialize(ConfigurationManager configurationManager, TokenManager tokenManager) {
        this.configurationManager = configurationManager;
        this.tokenManager = tokenManager;
        this.configurationManager.ConfigurationUpdated += HandleConfigurationUpdated;
        HandleConfigurationUpdated(this.configurationManager.Config);
        lastDayIDCheckedForChanges = DateHelper.GetDayID();

        ScheduleNotifications();
        ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
    }
    
    void ApplicationWillEnterForeground() {
        ScheduleNotifications();
    }

    private void HandleConfigurationUpdated(Configuration obj)
    {
        DailyEventDefinition dailyEvent = FindDailyEvent(obj.DailyEvents);
        SwitchDailyEvent(dailyEvent);
        FindEndTime(dailyEvent);

        if(!obj.EnableSpecialEvent)
        {
            Missions.ActivateAllActiveMissions();
        }

        ScheduleNotifications();
    }

    /// <summary>
    /// Returns null for a missing or empty list, and the only entry when there is one, even if that
    /// entry is in the future. Otherwise it sorts the configuration's list in place. Events on or
    /// before today come first, nearest first, then future events, nearest first. With today as day
    /// 100 and events on 95, 99 and 102, the order becomes 99, 95, 102, and 99 is chosen.
    /// </summary>
    DailyEventDefinition FindDailyEvent(List<DailyEventDefinition> dailyEvents)
    {
        if(dailyEvents == null)
        {
            return null;
        }
        
        if(dailyEvents.Count == 0)
        {
            return null;
        }
        
        if(dailyEvents.Count == 1)
        {
            return dailyEvents[0];
        }

        int currentDayID = DateHelper.GetDayID();

        dailyEvents.Sort((DailyEventDefinition a, DailyEventDefinition b)=>
        {
            var aDayID = a.GetDayID();
            var bDayID = b.GetDayID();
            int aDiff = aDayID - currentDayID;
            int bDiff = bDayID - currentDayID;
            
            if(aDiff > 0 && bDiff > 0 || aDiff <= 0 && bDiff <= 0)
            {
                return Mathf.Abs(aDiff).CompareTo(Mathf.Abs(bDiff));
            }
            
            // Here exactly one event is in the future, and the one on or before today sorts first.
            if(aDiff <= 0)
            {
                return -1;
            }
            
            return 1;
        });

        return dailyEvents[0];
    }

    /// <summary>
    /// Called with null when there are no events; the current event is then left as it is.
    /// </summary>
    void SwitchDailyEvent(DailyEventDefinition dailyEvent)
    {
        if(dailyEvent == null)
        {
            return;
        }
        // don't switch if they are the same def
        if(this.currentEvent != null && this.currentEvent.Equals(dailyEvent))
        {
            return;
        }

        // Missions are ended first on every real switch, whether or not progress is then kept.
        this.Missions.End();

        int eventID = dailyEvent.GetDayID();

        // Only a different day resets the claim and clears the active missions. A changed
        // definition for the same day keeps both and goes straight to CreateMissionsWithIDs.
        bool dayEventChanged = this.CurrentEventDayID != eventID;
        if(dayEventChanged)
        {
            this.PrizeClaimed = false;
            this.Missions.ActiveMissions.Clear();
        }

        if(dailyEvent.MissionIDs != null)
        {
            Missions.CreateMissionsWithIDs(dailyEvent.MissionIDs);
        }

        this.CurrentEventDayID = eventID;
        this.currentEvent = dailyEvent;
    }

    DailyEventDefinition currentEvent;
    public DailyEventDefinition CurrentEvent
    {
        get
        {
            return currentEvent;
        }
    }

    public bool IsCompleted {
        get
        {
            if(Missions.ActiveMissions.Count == 0)
            {
                return false;
            }
            for(int q=0; q<Missions.ActiveMissions.Count; q++)
            {
                if(!Missions.ActiveMissions[q].IsComplete)
                {
                    return false;
                }
            }
            
            return true;
        }
    }


    public void ClaimPrize()
    {
        PrizeClaimed = true;
    }

    /// <summary>
    /// Sets the end to UTC midnight of the nearest later event date in the configuration's list.
    /// For example, with the current event on day 99 and others on 102 and 110, the end is day
    /// 102's date. When no later event exists, HasEndTime is false and EndTime keeps its previous
    /// value.
    /// </summary>
    void FindEndTime(DailyEventDefinition currentEvent)
    {
        if(currentEvent == null)
        {
            hasEndTime = false;
            return;
        }
        int currentEventDayID = currentEvent.GetDayID();

        int shortest = int.MaxValue;
        DailyEventDefinition eventEnd = null;
        for(int q=0; q<configurationManager.Config.DailyEvents.Count; q++)
        {
            DailyEventDefinition def = configurationManager.Config.DailyEvents[q];
            int defDayID = def.GetDayID();
            int diff = defDayID - currentEventDayID;
            if(diff <= 0)
            {
                continue;
            }
            
            if(diff < shortest)
            {
                shortest = diff;
                eventEnd = def;
            }
        }
        
        hasEndTime = eventEnd != null;
        if(hasEndTime)
        {
            endTime = new DateTime(eventEnd.Year, eventEnd.Month, eventEnd.Day, 0, 0, 0, DateTimeKind.Utc);
        }
    }
    
    int lastDayIDCheckedForChanges;
    /// <summary>
    /// Costs little when called repeatedly, because it does work only once per new day ID. On a new
    /// day it applies the configuration again and then raises DailyEventChanged.
    /// </summary>
    public void CheckForChanges() {
        int todayDayID = DateHelper.GetDayID();
        if(todayDayID == lastDayIDCheckedForChanges) {
            return;
        }
        
        lastDayIDCheckedForChanges = todayDayID;
        
        HandleConfigurationUpdated(configurationManager.Config);
        
        if(DailyEventChanged != null) {
            DailyEventChanged();
        }
    }
    
    /// <summary>
    /// Calls CompleteOneMission repeatedly until IsCompleted turns true.
    /// </summary>
    public void CompleteAllMissions() {
        while(!IsCompleted) {
            Missions.CompleteOneMission();
        }
    }
    
    /// <summary>
    /// Returns the event whose day ID equals today's plus daysAhead, or null when there is none.
    /// </summary>
    DailyEventDefinition FindDailyEventFromNowOn(List<DailyEventDefinition> dailyEvents, int daysAhead)
    {
        if(dailyEvents == null)
        {
            return null;
        }

        int todayDayID = DateHelper.GetDayID();
        int matchDayID = todayDayID + daysAhead;

        for(int q=0; q<dailyEvents.Count; q++)
        {
            if(dailyEvents[q].GetDayID() == matchDayID)
            {
                return dailyEvents[q];
            }
        }

        return null;
    }

    /// <summary>
    /// Schedules only when an event falls exactly daysFromNow days ahead. The time is local
    /// midnight of today plus 24 hours per day plus 9 hours, which is 09:00 local on that day. It
    /// is converted to UTC epoch seconds; for daysFromNow 7 that is 177 hours after today's local
    /// midnight.
    /// </summary>
    void ScheduleNotfication(string notificationID, int daysFromNow)
    {
        DailyEventDefinition def = FindDailyEventFromNowOn(configurationManager.Config.DailyEvents, daysFromNow);

        if(def != null)
        {
			int dayID = DateHelper.GetDayID();
			var time = DateHelper.GetLocalTimeFromDayID(dayID);
			time = time.AddHours(24.0 * daysFromNow + 9.0);
			var localUtcTime = time.ToUniversalTime();
			LocalNotificationManager.Schedule(notificationID, new LocalNotificationManager.Notification() {
				WhenEpochSeconds = localUtcTime.ToUtcEpoch(),
				AlertBody = string.Format(Language.Get("DAILY_EVENT_PUSH_NOTIFICATION"), def.GetPrizeDesription(configurationManager.Config.Tokens, tokenManager)),
				AlertAction = Language.Get("DAILY_EVENT_CLAIM_NOTIFICATION"),
				BadgeCount = 1
			});
        }
    }

    /// <summary>
    /// Skipped until a configuration is loaded. Each slot uses a fixed notification ID.
    /// </summary>
    void ScheduleNotifications()
    {
        if(configurationManager.Config == null)
        {
            return;
        }

        // First slot = 1 day
        // Second slot = 7 days

        ScheduleNotfication("dailyEvent1Day", 1);
        ScheduleNotfication("dailyEvent7Days", 7);
    }
}
