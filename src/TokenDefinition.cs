/*
 * Describes one collectible token loaded from JSON and picks the probability tier matching how
 * many of it a player holds. The spawn and gearbox chance lookups read from that tier and return 0
 * when no tiers exist.
 */
using System.Collections.Generic;

[System.Serializable]
public class TokenDefinition
{
    public TokenDefinition()
    {
        
    }
    [JsonSerializable("id")]
    public string ID { get; set;}
    [JsonSerializable("amount")]
    public int Amount { get; set;}

    [JsonSerializable("maxTokensPerDay")]
    public int MaxTokensPerDay { get; set; }

    [JsonSerializable("guaranteedTokenAfterHours")]
    public int GuaranteedTokenAfterHours { get; set; }

    [JsonSerializable("icon")]
    public string Icon { get; set; }

	[JsonSerializable("probabilitytiers", JsonOption.Container, typeof(TokenProbabilityTier))]
	public List<TokenProbabilityTier> ProbabilityTiers { get; set; }

	public TokenProbabilityTier GetProbabilityTier(int tokenCount)
	{
		if (ProbabilityTiers == null)
			return null;
		if (ProbabilityTiers.Count == 0)
			return null;

		// Scans from the last tier back and returns the first whose AmountLimit is at most
		// tokenCount. With limits 0, 5 and 10, a count of 7 gets the 5 tier, and a count below
		// every limit gets tier 0.
		for (int i = (ProbabilityTiers.Count-1) ; i >= 0 ; i--)
		{
			if (tokenCount >= ProbabilityTiers[i].AmountLimit)
				return ProbabilityTiers[i];
		}
		
		return ProbabilityTiers[0];
	}

    public float GetChanceOfSpawningTokenNextRun(int tokenCount)
    {
		TokenProbabilityTier probabilityTier = GetProbabilityTier(tokenCount);
		if (probabilityTier == null)
			return 0;
		return probabilityTier.ChanceTokenWillSpawnNextRun;
    }

	public float GetChanceOfTokenInGearbox(int tokenCount)
	{
		TokenProbabilityTier probabilityTier = GetProbabilityTier(tokenCount);
		if (probabilityTier == null)
			return 0;
		return probabilityTier.GearboxChance;
	}
}
