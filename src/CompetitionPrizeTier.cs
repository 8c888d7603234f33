/*
 * Prize list for competitions with up to MaxOpponents opponents, indexed by placement.
 */
using System.Collections.Generic;

public class CompetitionPrizeTier
{
	[JsonSerializable("maxOpponents")]
	public int MaxOpponents { get; set; }
	
	[JsonSerializable("placementPrizes", JsonOption.Container, typeof(CompetitionPlacementPrize))]
	public List<CompetitionPlacementPrize> PlacementPrizes { get; set; }

	public CompetitionPlacementPrize GetPlacementPrize(int placement)
	{
		if (PlacementPrizes == null)
			return null;
		// Placement is zero-based, so three prizes cover placements 0 to 2; anything else gives
		// null.
		return placement >= 0 && placement < PlacementPrizes.Count ? PlacementPrizes[placement] : null;
	}
}
