/// <summary>
/// One tier of token odds loaded from JSON: the minimum token count it applies from, the run spawn
/// chance, the spawn distance range and the gearbox chance.
/// </summary>
[System.Serializable]
public class TokenProbabilityTier
{
	public TokenProbabilityTier() { }

	[JsonSerializable("amountLimit")]
	public int AmountLimit { get; set; }

	[JsonSerializable("chance")]
	public float ChanceTokenWillSpawnNextRun { get; set; }

	[JsonSerializable("minDistance")]
	public float MinDistance { get; set; }

	[JsonSerializable("maxDistance")]
	public float MaxDistance { get; set; }

	[JsonSerializable("gearboxChance")]
	public float GearboxChance { get; set; }
}
