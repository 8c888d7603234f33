/*
 * Counts completed runs and records up to which run count rewards were claimed; both counters are
 * serialized under JSON keys. Reward tiers come from a handler that Initialize stores, and it must
 * be set before any reward query or MarkRun.
 */
using System;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

[Serializable]
public class ParticipationRewardManager
{
    private GetRewardsHandler getRewardsHandler;

    public void Initialize(GetRewardsHandler getRewardsHandler)
    {
        this.getRewardsHandler = getRewardsHandler;
    }

    [JsonSerializable("runs")]
    public int Runs { get; set; }

    public void MarkRun()
    {
        // Runs stop counting while any tier awaits claiming. With tiers at 3 and 5, Runs 3 and
        // ClaimedRun 0, the tier at 3 needs claiming, so Runs stays at 3 until SetClaimedRun(3).
        if (IsThereAnythingThatNeedsClaiming())
        {
            return;
        }
        Runs++;
    }

    [JsonSerializable("claimedRun")]
    public int ClaimedRun { get; set; }

    public event Action<ParticipationRewardManager> ClaimingChanged;

    public void SetClaimedRun(int runs)
    {
        ClaimedRun = runs;

        // Only this setter raises ClaimingChanged; Reset changes the counters silently.
        if (ClaimingChanged != null)
        {
            ClaimingChanged(this);
        }
    }

    public void Reset()
    {
        Runs = 0;
        ClaimedRun = 0;
    }

    public delegate List<ParticipationRewardDefinition> GetRewardsHandler();

    public List<ParticipationRewardDefinition> Rewards
    {
        // Invokes the handler on every read, so the methods below copy it into a local once.
        get { return getRewardsHandler(); }
    }

    /// <summary>
    /// Returns the largest RunCount, or 0 when the handler returns null or an empty list.
    /// </summary>
    public int GetMaxRuns()
    {
        var rewards = Rewards;
        if (rewards == null)
        {
            return 0;
        }
        var maxRunCount = 0;
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].RunCount > maxRunCount)
            {
                maxRunCount = rewards[i].RunCount;
            }
        }
        return maxRunCount;
    }

    public bool IsThereAnythingThatNeedsClaiming()
    {
        var rewards = Rewards;
        if (rewards == null)
        {
            return false;
        }
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].GetState(this) == ParticipationRewardDefinition.State.NeedsClaiming)
            {
                return true;
            }
        }
        return false;
    }
}
