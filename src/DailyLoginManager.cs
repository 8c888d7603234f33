using System;

/// <summary>
/// Tracks the last day a login was counted, as a day number kept in player prefs.
/// </summary>
public class DailyLoginManager
{
	private int lastDailyLoginDayID;
	private const string PREFS_DAILY_LOGIN_MANAGER_MARKED_TIME = "DailyLoginManagerDayID";
	 
	private static int PersistedDailyLoginDayID
	{
		// -1 means nothing stored yet; the constructor treats any negative value as a first run.
		get {return TactilePlayerPrefs.GetInt(PREFS_DAILY_LOGIN_MANAGER_MARKED_TIME, -1);}
		set {TactilePlayerPrefs.SetInt(PREFS_DAILY_LOGIN_MANAGER_MARKED_TIME, value);}
	}
	
	public DailyLoginManager ()
	{
		lastDailyLoginDayID = PersistedDailyLoginDayID;
		if (lastDailyLoginDayID < 0)
		{
			ResetTimer();
		}
	}

	//Reset the timer to give you another 24hr countdown.
	public void ResetTimer()
	{
		lastDailyLoginDayID = DateHelper.GetDayID();
		PersistedDailyLoginDayID = lastDailyLoginDayID;
	}

	public bool MarkLogin()
	{
		//Mark the log in time, and if it is another day, reset the timer.
		int dayID = DateHelper.GetDayID();
		// Only a strictly later day counts, so turning the device clock back never grants a second
		// reward.
		if (dayID  > lastDailyLoginDayID)
		{
			ResetTimer();
			
			DateTime localDateTime = DateHelper.GetLocalTimeFromDayID(dayID);
            // Day IDs start at local midnight, so 33 hours after it is 09:00 on the following day.
            localDateTime = localDateTime.AddHours(33);
            //Schedule the daily login bonus local notification.  		
            var timeUtc = localDateTime.ToUniversalTime();
			
			LocalNotificationManager.Schedule("dailyLoginBonusReady", new LocalNotificationManager.Notification()
			                                  {
				WhenEpochSeconds    = timeUtc.ToUtcEpoch(),
				AlertBody           = Language.Get("DAILY_LOGIN_CLAIM"),
				AlertAction         = Language.Get("CLAIM_NOW"),
				BadgeCount          = 1,
			});
			
			//Yes, you earned a new daily reward.
			return true;
		}
		
		//No, you already logged in today.
		return false;
	}
}
