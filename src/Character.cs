/*
 * Holds one owned character's saved progress: medals, a rank cap that grows in steps of 25 up to
 * 75, missions, and outfit ownership. Rank is derived through GetRank, which can rewrite MaxRank
 * and Medals the first time it sees an unset cap, so even query methods may change saved state.
 * CheckForMaxedOut and UpgradeMaxRank feed IsRankMaxedOut, whose listeners hear only real changes.
 */
using System;
using System.Collections.Generic;
using P31.RestKit;
using UnityEngine;

public class Character : Entity<Character, CharacterDefinition>
{

    public const int MaxRankStep = 25;

    public const int MaxRankOverall = 75;

    bool isRankMaxedOut;

    /// <summary>
    /// Invoked with this character only when IsRankMaxedOut actually flips.
    /// </summary>
    public Action<Character> IsRankMaxedOutChanged;

    public Character()
    {
        Missions = new MissionManager();
        BoughtOutfits = new List<string>();
        ClaimedOutfits = new List<string>();
    }

    [JsonSerializable("medals")]
    public int Medals
    {
        get;
        set;
    }

    [JsonSerializable("missions", JsonOption.Embedded)]
    public MissionManager Missions
    {
        get;
        private set;
    }

    [JsonSerializable("maxRank")]
    public int MaxRank
    {
        get;
        set;
    }

    public bool IsRankMaxedOut
    {
        get { return isRankMaxedOut; }
        private set
        {
            if (isRankMaxedOut != value)
            {
                isRankMaxedOut = value;
                if (IsRankMaxedOutChanged != null)
                    IsRankMaxedOutChanged(this);
            }
        }
    }

    public void CheckForMaxedOut(RankDatabase rankDatabase)
    {
        var result = GetRank(rankDatabase);
        IsRankMaxedOut = result.wasMaxedOut;
    }

    /// <summary>
    /// When MaxRank is 0, the cap is first derived from medals. The rank is computed with 74 as the
    /// second argument, clamped to 49 with Medals reset to match, and rounded up to the next
    /// multiple of 25. Rank 30 gives (floor(1.2)+1)*25 = 50, and rank 10 gives 25. Every call then
    /// passes MaxRank - 1.
    /// </summary>
    public RankDatabase.Result GetRank(RankDatabase rankDatabase)
    {
        if(MaxRank == 0)
        {
            var r = rankDatabase.GetRank(Medals, MaxRankOverall-1);
            if(r.rank > MaxRankStep*2-1)
            {
                r.rank = MaxRankStep*2-1;
                Medals = rankDatabase.GetMedalsToReachRank(r.rank);
            }
            MaxRank = (Mathf.FloorToInt(r.rank/(float)MaxRankStep)+1)*MaxRankStep;
        }
        return rankDatabase.GetRank(Medals, MaxRank-1);
    }

    /// <summary>
    /// Raises the cap by 25 and clamps it at 75, so 75 stays 75. It then rechecks the maxed-out
    /// flag, which may notify listeners.
    /// </summary>
    public void UpgradeMaxRank(RankDatabase rankDatabase)
    {
        MaxRank += MaxRankStep;
        if (MaxRank >= MaxRankOverall)
            MaxRank = MaxRankOverall;
        CheckForMaxedOut(rankDatabase);
    }

    public bool IsUpgradeRankMaxedOut()
    {
        return MaxRank >= MaxRankOverall;
    }

    /// <summary>
    /// True once the rank reaches 74, the same limit GetRank uses for the full cap.
    /// </summary>
    public bool IsCharacterRankMaxedOut(RankDatabase.Result result)
    {
        return result.rank >= MaxRankOverall-1;
    }

    [JsonSerializable("outfit")]
    public string CurrentOutfitID
    {
        get;
        set;
    }

    [JsonSerializable("boughtOutfits", JsonOption.Container, typeof(string))]
    public List<string> BoughtOutfits
    {
        get;
        set;
    }

    [JsonSerializable("claimedOutfits", JsonOption.Container, typeof(string))]
    public List<string> ClaimedOutfits
    {
        get;
        set;
    }

    /// <summary>
    /// Makes sure the default outfit (lowest MinimumRank) is bought and claimed, and equips it if
    /// nothing is equipped. It then applies the current outfit to the definition's shared skin
    /// model.
    /// </summary>
    public void ApplyOutfit()
    {
        var defaultOutfit = Definition.FindDefaultOutfit();
        if(defaultOutfit != null)
        {
            if (!BoughtOutfits.Contains(defaultOutfit.ID))
            {
                BoughtOutfits.Add(defaultOutfit.ID);
            }
            ClaimOutfit(defaultOutfit.ID);
            if(string.IsNullOrEmpty(CurrentOutfitID))
            {
                CurrentOutfitID = defaultOutfit.ID;
            }
        }
        Definition.ApplyOutfit(CurrentOutfitID);
    }

    public CharacterDefinition.Outfit CurrentOutfit
    {
        get
        {
            return Definition.GetOutfitFromID(CurrentOutfitID);
        }
    }

    /// <summary>
    /// Highest MinimumRank among unlocked outfits; 0 when none is unlocked.
    /// </summary>
    public int GetMaximumUnlockedOutfit(RankDatabase rankDatabase)
    {
        int max = 0;
        for (int i = 0; i < Definition.Outfits.Count; i++)
        {
            if(Definition.Outfits[i].IsUnlocked(this, rankDatabase))
                max = Mathf.Max(max, Definition.Outfits[i].MinimumRank);
        }
        return max;
    }

    public bool IsNewOutfitsAvailable(RankDatabase rankDatabase)
    {
        int unlocked = 0;
        for (int i = 0; i < Definition.Outfits.Count; i++)
        {
            if (Definition.Outfits[i].IsUnlocked(this, rankDatabase))
                unlocked++;
        }
        // Compares counts only: more unlocked outfits than claimed IDs means something new is
        // available.
        return (unlocked > ClaimedOutfits.Count);
    }

    /// <summary>
    /// Returns false when the ID was already claimed, so the list never gains a duplicate.
    /// </summary>
    public bool ClaimOutfit(string outfitID)
    {
        if (!ClaimedOutfits.Contains(outfitID))
        {
            ClaimedOutfits.Add(outfitID);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the outfit whose MinimumRank lies the smallest amount above the current rank; on ties
    /// the earlier outfit wins. At rank 10 with minimums 0, 15 and 30 the diffs are -10, 5 and 20,
    /// so the 15 outfit is chosen. Returns null when no minimum lies above.
    /// </summary>
    public CharacterDefinition.Outfit GetNextOutfit(RankDatabase rankDatabase)
    {
        CharacterDefinition.Outfit bestOutfit = null;
        int bestValue = int.MaxValue;
        int currentRank = GetRank(rankDatabase).rank;
        for (int i = 0; i < Definition.Outfits.Count; i++)
        {
            int diff = Definition.Outfits[i].MinimumRank - currentRank;
            if (diff <= 0)
                continue;

            if(diff < bestValue)
            {
                bestOutfit = Definition.Outfits[i];
                bestValue = diff;
            }
        }

        return bestOutfit;
    }

    /// <summary>
    /// Picks the outfit with the largest MinimumRank not above the current rank, so rank 10 with 0,
    /// 15 and 30 gives the 0 outfit. Returns null if every minimum is higher.
    /// </summary>
    public CharacterDefinition.Outfit GetHighestUnlockedOutfit(RankDatabase rankDatabase)
    {
        CharacterDefinition.Outfit bestOutfit = null;
        int bestValue = int.MinValue;
        int currentRank = GetRank(rankDatabase).rank;
        for (int i = 0; i < Definition.Outfits.Count; i++)
        {
            int diff = Definition.Outfits[i].MinimumRank - currentRank;
            if (diff > 0)
                continue;

            if (diff > bestValue)
            {
                bestOutfit = Definition.Outfits[i];
                bestValue = diff;
            }
        }

        return bestOutfit;
    }
}
