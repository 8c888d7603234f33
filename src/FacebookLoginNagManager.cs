/*
 * Decides on each run whether a prompt should be shown, keeping a run counter, an ask counter and
 * the last ask time in SynetroPlayerPrefs so they outlive the session. MarkRun counts one run and
 * returns true only when the ask limit, the run threshold and the minimum interval all allow it.
 * It then resets the run counter and records the ask.
 */
using System;

using UnityEngine;

public class FacebookLoginNagManager
{
    /// <summary>
    /// Example: with askEveryNthRun 3 the counter reads 1, 2, 3, and on the third run it returns
    /// true if fewer than maxAskCount asks were made and minIntervalSeconds has passed. A negative
    /// askEveryNthRun returns false without counting the run.
    /// </summary>
    public bool MarkRun(int askEveryNthRun, int minIntervalSeconds, int maxAskCount)
    {
        // Disable checks if negative interval
        if (askEveryNthRun < 0)
           return false;

        ++PersistedRunsCount;

        if (PersistedAskCount < maxAskCount
            && PersistedRunsCount >= askEveryNthRun
            && DateTime.UtcNow - PersistedLastAskTime > TimeSpan.FromSeconds(minIntervalSeconds))
        {
            PersistedRunsCount = 0;
            
            PersistedLastAskTime = DateTime.UtcNow;
            ++PersistedAskCount;

            return true;
        }
        else
        {
            return false;
        }
    }

    private const string PREFS_PERSISTED_RUNS_COUNT = "FacebookLoginNagManagerRunsCount";
    private const string PREFS_PERSISTED_ASK_COUNT = "FacebookLoginNagManagerAskCount";
    private const string PREFS_LAST_ASK_TIME = "FacebookLoginNagManagerLastAskTime";

    static private int PersistedRunsCount
    {
        get { return SynetroPlayerPrefs.GetInt(PREFS_PERSISTED_RUNS_COUNT, 0); }
        set { SynetroPlayerPrefs.SetInt(PREFS_PERSISTED_RUNS_COUNT, value); }
    }

    static private int PersistedAskCount
    {
        get { return SynetroPlayerPrefs.GetInt(PREFS_PERSISTED_ASK_COUNT, 0); }
        set { SynetroPlayerPrefs.SetInt(PREFS_PERSISTED_ASK_COUNT, value); }
    }

    static private DateTime PersistedLastAskTime
    {
        // The time is stored as the string of DateTime.ToBinary. When nothing is stored it reads
        // as DateTime.MinValue, so the interval test passes before the first ask.
        get { return DateTime.FromBinary(Convert.ToInt64(SynetroPlayerPrefs.GetString(PREFS_LAST_ASK_TIME, DateTime.MinValue.ToBinary().ToString()))); }
        set { SynetroPlayerPrefs.SetString(PREFS_LAST_ASK_TIME, value.ToBinary().ToString()); }
    }
}
