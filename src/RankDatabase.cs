/*
 * Converts a medal total into a rank: each listed Rank costs its own medal count, every rank past
 * the list costs 8, and GetMedalsToReachRank gives the inverse sum.
 */
using UnityEngine;
using System.Collections.Generic;
public class RankDatabase : MonoBehaviour
{
	public List<Rank> ranks;
	static int undefinedRankMedalsCount = 8;
	
	[System.Serializable]
	public class Rank
	{
		public int medals;
	}
	
	public int GetMedalsInRank (int rank)
	{
		return ranks[rank].medals;
	}

	public struct Result
	{
		public int rank;
		public int nextRank;
		public int medalsInRank;
		public int medalsAcross;
		public bool wasMaxedOut;
	}

	/// <summary>
	/// With ranks costing 5 and 10, 12 medals give rank 1 with 7 of 10 across, and 30 medals pass
	/// both (15) plus one extra rank of 8, giving rank 3 with 7 across; exactly filling a rank
	/// moves on with 0 across.
	/// </summary>
	public Result GetRank (int medals, int maxRank)
	{
		int medalsSum = 0;
		
		Result result = new Result();
		for (int i = 0; i < ranks.Count; i++)
		{
			Rank rank = ranks[i];
			result.medalsInRank = rank.medals;
			if (medalsSum + rank.medals > medals)
			{
				result.medalsAcross = medals - medalsSum;
				break;
			}
			else
			{
				medalsSum += rank.medals;
				result.rank++;
			}
		}
		
		//if we hit this, it means we're out of defined ranks, let's figure it out below
		if (result.rank == ranks.Count)
		{
			result.medalsInRank = undefinedRankMedalsCount;
			int extraRanks = (medals - medalsSum) / result.medalsInRank;
			result.rank += extraRanks;
			result.medalsAcross = medals - (medalsSum + extraRanks * result.medalsInRank);
		}
		
		// Capping leaves medalsAcross as computed for the uncapped rank, so IsRankResultMaxedOut
		// needs no leftover medals there as well.
		if (result.rank >= maxRank)
		{
			result.rank = maxRank;
			result.nextRank = result.rank + 1;
			result.wasMaxedOut = true;
		}
		else
		{
			result.nextRank = result.rank + 1;
		}
		
		return result;
	}

	public bool IsRankResultMaxedOut (Result result)
	{
		return (result.wasMaxedOut && result.medalsAcross == 0);
	}

	/// <summary>
	/// With ranks costing 5 and 10, rank 3 needs 15 + 8 = 23 medals.
	/// </summary>
	public int GetMedalsToReachRank (int rank)
	{
		int medals = 0;
		int rankMedals = Mathf.Min(rank, ranks.Count);
		for (int i = 0; i < rankMedals; i++)
		{
			medals += ranks[i].medals;
		}
		
		if (rank > ranks.Count)
		{
			//add the extra amount for those undefined ranks
			medals += (rank - ranks.Count) * undefinedRankMedalsCount;
		}
		
		return medals;
	}
}
