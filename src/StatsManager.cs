/*
 * Accumulates lifetime play statistics, serialized key by key. RunCompleted updates the bests and
 * totals after each run. Coin and diamond earned and spent totals come from CurrencyManager change
 * events, which only arrive after SetCurrencyManager is called; UserSettingsManager.Load makes
 * that call. The averages floor each total divided by TotalRuns.
 */
using UnityEngine;

public class StatsManager
{
	/// <summary>
	/// This subscription is not serialized, so it must be wired again after every load.
	/// </summary>
	private CurrencyManager currencyManager;
	
	
	
	
	[JsonSerializable("bestScore")]
	public int BestScore { get; private set; }
	
	[JsonSerializable("totalScore")]
	public int TotalScore { get; private set; }

	
	[JsonSerializable("bestDistance")]
	public int BestDistance { get; private set; }
	
	[JsonSerializable("totalDistance")]
	public int TotalDistance { get; private set; }

	
	[JsonSerializable("bestCoinsCollected")]
	public int BestCoinsCollected { get; private set; }
	
	[JsonSerializable("totalCoinsCollected")]
	public int TotalCoinsCollected { get; private set; }
	
	[JsonSerializable("totalCoinsEarned")]
	public int TotalCoinsEarned { get; private set; }
	
	[JsonSerializable("totalCoinsSpent")]
	public int TotalCoinsSpent { get; private set; }
	
	
	[JsonSerializable("totalBucksEarned")]
	public int TotalBucksEarned { get; private set; }
	
	[JsonSerializable("totalBucksSpent")]
	public int TotalBucksSpent { get; private set; }
	
	[JsonSerializable("totalBoostVideosSeen")]
	public int TotalBoostVideosSeen { get; set; }
	
	[JsonSerializable("totalCoinsVideosSeen")]
	public int TotalCoinsVideosSeen { get; set; }
	
	[JsonSerializable("totalContinueVideosSeen")]
	public int TotalContinueVideosSeen { get; set; }
	
	[JsonSerializable("totalRuns")]
	public int TotalRuns { get; private set; }
	
	
	/// <summary>
	/// For example, a TotalScore of 250 over 3 runs gives floor(83.3) = 83.
	/// </summary>
	public int AverageScore { get { return Mathf.FloorToInt((float)TotalScore / (float)TotalRuns); } }
	
	public int AverageDistance { get { return Mathf.FloorToInt((float)TotalDistance / (float)TotalRuns); } }
	
	public int AverageCoins { get { return Mathf.FloorToInt((float)TotalCoinsCollected / (float)TotalRuns); } }

	
	/// <summary>
	/// Each value is compared with its best before being added to its total, and TotalRuns goes up
	/// by one per call.
	/// </summary>
	public void RunCompleted(int score, int distance, int coins)
	{
		if (score > BestScore) {
			BestScore = score;
		}

		TotalScore += score;


		if (distance > BestDistance) {
			BestDistance = distance;
		}

		TotalDistance += distance;



		if (coins > BestCoinsCollected) {
			BestCoinsCollected = coins;
		}
		TotalCoinsCollected += coins;

		TotalRuns++;
	}
	
	/// <summary>
	/// The handlers are removed from any previous manager first, so the same change is never
	/// counted twice, including when the same manager is passed again.
	/// </summary>
	public void SetCurrencyManager(CurrencyManager mgr)
	{
		if (currencyManager != null) {
			currencyManager.CoinsChanged -= HandleCoinsChanged;
			currencyManager.DiamondChanged -= HandleDiamondChanged;
		}
		
		currencyManager = mgr;
		
		currencyManager.CoinsChanged += HandleCoinsChanged;
		currencyManager.DiamondChanged += HandleDiamondChanged;
	}
	
	/// <summary>
	/// Runs at garbage collection and detaches the handlers from the current manager, if one is
	/// set.
	/// </summary>
	~StatsManager()
	{
		if (currencyManager != null) {
			currencyManager.CoinsChanged -= HandleCoinsChanged;
			currencyManager.DiamondChanged -= HandleDiamondChanged;
		}
	}
	
	
	/// <summary>
	/// Diamonds feed the Bucks totals. Going from 50 to 30 adds 20 to TotalBucksSpent; an unchanged
	/// value adds nothing.
	/// </summary>
	private void HandleDiamondChanged (CurrencyManager mgr, int lastDiamonds, int newDiamonds)
	{
		if (lastDiamonds < newDiamonds) {
			TotalBucksEarned += newDiamonds - lastDiamonds;
		} else if (lastDiamonds > newDiamonds) {
			TotalBucksSpent += lastDiamonds - newDiamonds;
		}
	}

	/// <summary>
	/// Going from 100 to 160 coins adds 60 to TotalCoinsEarned; a drop adds the difference to
	/// TotalCoinsSpent.
	/// </summary>
	private void HandleCoinsChanged (CurrencyManager mgr, int lastCoins, int newCoins)
	{
		if (lastCoins < newCoins) {
			TotalCoinsEarned += newCoins - lastCoins;
		} else if (lastCoins > newCoins) {
			TotalCoinsSpent += lastCoins - newCoins;
		}
	}
	
}
