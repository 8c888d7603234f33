/// <summary>
/// Coin and bucks reward for one finishing place, read from JSON.
/// </summary>
public class CompetitionPlacementPrize
{
	[JsonSerializable("coins")]
	public int Coins { get; set; }
	
	[JsonSerializable("bucks")]
	public int Bucks { get; set; }
}
