/*
 * Defines one reward tier: a run count with coin and bucks prizes, serialized under JSON keys.
 * GetState places the tier as not reached, awaiting claim or claimed by comparing the manager's
 * run and claimed-run counters with RunCount.
 */
using Fibers;
using UnityEngine;

public class ParticipationRewardDefinition
{
    [JsonSerializable("runCount")]
    public int RunCount { get; set; }

    [JsonSerializable("coinPrize")]
    public int CoinPrize { get; set; }

    [JsonSerializable("bucksPrize")]
    public int BucksPrize { get; set; }

    public State GetState(ParticipationRewardManager manager)
    {
        return manager.Runs < RunCount ? State.NotReached : (manager.ClaimedRun < RunCount ? State.NeedsClaiming : State.Claimed);
    }

    public enum State
    {
        NotReached,
        NeedsClaiming,
        Claimed
    }
}
