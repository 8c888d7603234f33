/*
 * Chooses the prize tier that matches an opponent count.
 */
using System.Collections.Generic;

public class CompetitionPrizes
{
	[JsonSerializable("prizeTiers", JsonOption.Container, typeof(CompetitionPrizeTier))]
	public List<CompetitionPrizeTier> PrizeTiers { get; set; }

	public CompetitionPrizeTier GetPrizeTier (int opponents)
	{
		if (PrizeTiers == null)
			return null;
		
		if (PrizeTiers.Count == 0)
			return null;

		if (PrizeTiers.Count == 1)
			return PrizeTiers[0];
		
		// The first tier whose MaxOpponents covers the count wins, so with ascending limits 5 and
		// 10, 7 opponents get the second tier and 12 fall back to the last.
		for (int i = 0; i < PrizeTiers.Count; ++i)
		{
			if (opponents <= PrizeTiers[i].MaxOpponents)
				return PrizeTiers[i];
		}

		return PrizeTiers[PrizeTiers.Count - 1];
	}
}
