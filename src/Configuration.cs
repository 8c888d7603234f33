/*
 * Holds the game's shop lists and tuning values and answers lookups over them. The constructor
 * gives each list an instance and sets the tuning defaults; each JsonSerializable attribute names
 * the JSON key of its property. The lookup methods scan their lists in order and return the first
 * match or null, so when a type or identifier appears twice the earlier entry wins. FindShopItem
 * and FindShopItemWithIAPIdentifier walk the four item lists through AllItemLists, while
 * FindShopItemWithPowerup reads only ShopItems and FindInAppProductInfoFromPartialId only
 * InAppProducts.
 */
using System.Collections.Generic;

/// <summary>
/// Shop, store products, prices, prizes, events and tuning values of the game, as the
/// configuration JSON gives them. Anything the JSON leaves out keeps the value set here.
/// </summary>
public class Configuration
{
	public Configuration()
	{
		// Lists start as instances rather than null, so the lookup methods can iterate them when
		// the JSON gives no entries; only PowerupDurations starts from
		// PowerupDurationValueExtensions.CreateDefault instead of an empty list.
		ShopItems = new List<ShopItem>();
		ShopCoins = new List<ShopItem>();
		ShopBucks = new List<ShopItem>();
		MissionItems = new List<ShopItem>();
		InAppProducts = new List<InAppProductTactileInfo>();
		Tokens = new List<TokenDefinition>();
		DailyEvents = new List<DailyEventDefinition>();
		BoardPrices = new List<PriceDefinition>();
		CharacterPrices = new List<PriceDefinition>();
		OutfitPrices = new List<PriceDefinition>();
		CharacterRankGatePrices = new List<CharacterRankGatePrice>();
		PowerupDurations = PowerupDurationValueExtensions.CreateDefault();
		TournamentPrizes = new CompetitionPrizes();
		LeaguePrizes = new List<CompetitionPrizes>();
		LeagueQualificationScores = new List<int>();
		LeagueParticipationRewards = new List<ParticipationRewardDefinition>();
		TournamentParticipationRewards = new List<ParticipationRewardDefinition>();

		// Tuning defaults. The properties not set here (the rank requirements, TheoExpireDay,
		// EnableSpecialEvent and the URLs) stay 0, false or null unless the JSON gives them.
		CharacterRankDefaultBucksPrice = 5;
		StarterPackNagEveryNth = 5;
		LoginNagEveryNthRun = 3;
		// 24 * 60 * 60 = 86400, the number of seconds in one day; AskForReviewMinInterval uses the
		// same value.
		LoginNagMinInterval = 24 * 60 * 60;
		LoginNagMaxTimes = 3;
		AskForReviewEveryNthRun = 10;
		AskForReviewMinInterval = 24 * 60 * 60;
		// 10 * 60 = 600 seconds here and 3 * 60 = 180 seconds on the next line, matching the
		// Seconds in both names.
		MinSecondsBeforeFirstAd = 10 * 60;
		MinSecondsBetweenInterstitials = 3 * 60;
		NativexBeatScoreFailFrequency = 3;
		NativexBuyCurrencyViewFrequency = 3;
	}

	/// <summary>
	/// The Container option marks a list property and names its element type, here ShopItem; the
	/// other list properties follow the same pattern.
	/// </summary>
	[JsonSerializable("shopItems", JsonOption.Container, typeof(ShopItem))]
	public List<ShopItem> ShopItems { get; set; }

	[JsonSerializable("shopCoins", JsonOption.Container, typeof(ShopItem))]
	public List<ShopItem> ShopCoins { get; set; }

	[JsonSerializable("shopBucks", JsonOption.Container, typeof(ShopItem))]
	public List<ShopItem> ShopBucks { get; set; }

	[JsonSerializable("missionItems", JsonOption.Container, typeof(ShopItem))]
	public List<ShopItem> MissionItems { get; set; }

	[JsonSerializable("inAppProducts", JsonOption.Container, typeof(InAppProductTactileInfo))]
	public List<InAppProductTactileInfo> InAppProducts { get; set; }

	[JsonSerializable("tokens", JsonOption.Container, typeof(TokenDefinition))]
	public List<TokenDefinition> Tokens { get; set; }

	[JsonSerializable("dailyEvents", JsonOption.Container, typeof(DailyEventDefinition))]
	public List<DailyEventDefinition> DailyEvents { get; set; }

	[JsonSerializable("enableSpecialEvent")]
	public bool EnableSpecialEvent { get; set; }

	[JsonSerializable("boardPrices", JsonOption.Container, typeof(PriceDefinition))]
	public List<PriceDefinition> BoardPrices { get; set; }

	[JsonSerializable("characterPrices", JsonOption.Container, typeof(PriceDefinition))]
	public List<PriceDefinition> CharacterPrices { get; set; }

	[JsonSerializable("outfitPrices", JsonOption.Container, typeof(PriceDefinition))]
	public List<PriceDefinition> OutfitPrices { get; set; }

	[JsonSerializable("characterRankGatePrices", JsonOption.Container, typeof(CharacterRankGatePrice))]
	public List<CharacterRankGatePrice> CharacterRankGatePrices { get; set; }

	[JsonSerializable("characterRankDefaultBucksPrice")]
	public int CharacterRankDefaultBucksPrice { get; set; }

	/// <summary>
	/// Day id after which the limited character is gone; 0 or less means it never expires.
	/// </summary>
	[JsonSerializable("theoExpireDay")]
	public int TheoExpireDay { get; set; }

	[JsonSerializable("powerupDurations", JsonOption.Container, typeof(PowerupDurationValue))]
	public List<PowerupDurationValue> PowerupDurations { get; set; }

	/// <summary>
	/// A single object, unlike LeaguePrizes below, which holds one CompetitionPrizes per entry.
	/// </summary>
	[JsonSerializable("tournamentPrizes")]
	public CompetitionPrizes TournamentPrizes { get; set; }

	[JsonSerializable("leaguePrizes", JsonOption.Container, typeof(CompetitionPrizes))]
	public List<CompetitionPrizes> LeaguePrizes { get; set; }

	[JsonSerializable("leagueQualificationScores", JsonOption.Container, typeof(int))]
	public List<int> LeagueQualificationScores { get; set; }

	[JsonSerializable("leagueParticipationRewards", JsonOption.Container, typeof(ParticipationRewardDefinition))]
	public List<ParticipationRewardDefinition> LeagueParticipationRewards { get; set; }

	[JsonSerializable("tournamentParticipationRewards", JsonOption.Container, typeof(ParticipationRewardDefinition))]
	public List<ParticipationRewardDefinition> TournamentParticipationRewards { get; set; }

	[JsonSerializable("starterPackNagEveryNth")]
	public int StarterPackNagEveryNth { get; set; }

	[JsonSerializable("loginNagEveryNthRun")]
	public int LoginNagEveryNthRun { get; set; }

	[JsonSerializable("loginNagMinInterval")]
	public int LoginNagMinInterval { get; set; }

	[JsonSerializable("loginNagMaxTimes")]
	public int LoginNagMaxTimes { get; set; }

	[JsonSerializable("askForReviewEveryNthRun")]
	public int AskForReviewEveryNthRun { get; set; }

	[JsonSerializable("askForReviewMinInterval")]
	public int AskForReviewMinInterval { get; set; }

	[JsonSerializable("askForReviewFeedbackUrl")]
	public string AskForReviewFeedbackUrl { get; set; }

	[JsonSerializable("facebookLikeNormalUrl")]
	public string FacebookLikeNormalUrl { get; set; }

	[JsonSerializable("facebookLikeAppUrl")]
	public string FacebookLikeAppUrl { get; set; }

	[JsonSerializable("twitterFollowNormalUrl")]
	public string TwitterFollowNormalUrl { get; set; }

	[JsonSerializable("twitterFollowAppUrl")]
	public string TwitterFollowAppUrl { get; set; }

	[JsonSerializable("rankRequiredForKiip")]
	public int RankRequiredForKiip { get; set; }

	[JsonSerializable("rankRequiredForInterstitials")]
	public int RankRequiredForInterstitials { get; set; }

	[JsonSerializable("rankRequiredForStartSessionInterstitials")]
	public int RankRequiredForStartSessionInterstitials { get; set; }

	[JsonSerializable("minSecondsBeforeFirstAd")]
	public int MinSecondsBeforeFirstAd { get; set; }

	[JsonSerializable("minSecondsBetweenInterstitials")]
	public int MinSecondsBetweenInterstitials { get; set; }

	[JsonSerializable("nativexBeatScoreFailFrequency")]
	public int NativexBeatScoreFailFrequency { get; set; }

	[JsonSerializable("nativexBuyCurrencyViewFrequency")]
	public int NativexBuyCurrencyViewFrequency { get; set; }

	/// <summary>
	/// The first item of the shop, coin or bucks lists with this type; amount -1 matches any
	/// amount.
	/// </summary>
	public ShopItem FindShopItem(ShopItemType type, int amount = -1)
	{
		// Lists are searched in the order AllItemLists yields them, so a type present in both
		// ShopItems and ShopCoins resolves to the ShopItems entry.
		foreach (List<ShopItem> list in AllItemLists())
		{
			foreach (ShopItem item in list)
			{
				// Example: with two Shield items of Amount 1 and 3, amount -1 returns whichever is
				// listed first and amount 3 returns the second; amount 5 matches neither, and the
				// search falls through to null.
				if (item.Type == type && (amount == -1 || item.Amount == amount))
				{
					return item;
				}
			}
		}
		return null;
	}

	public ShopItem FindShopItemWithIAPIdentifier(string partialIdentifier)
	{
		// A null or empty identifier returns null at once, so items whose PartialIAPIdentifier is
		// null or empty are never returned for such a query.
		if (string.IsNullOrEmpty(partialIdentifier))
		{
			return null;
		}
		foreach (List<ShopItem> list in AllItemLists())
		{
			foreach (ShopItem item in list)
			{
				// The match is exact string equality on the stored partial identifier, not a
				// prefix or substring test.
				if (item.PartialIAPIdentifier == partialIdentifier)
				{
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The level-up offer of a powerup.
	/// </summary>
	public ShopItem FindShopItemWithPowerup(PowerupType powerupType)
	{
		// Only ShopItems is searched; powerup level-ups placed in the coin, bucks or mission lists
		// are not found here.
		foreach (ShopItem item in ShopItems)
		{
			// Both the item type and the powerup must match; an item of another type with the same
			// PowerupType is skipped.
			if (item.Type == ShopItemType.PowerupLevelup && item.PowerupType == powerupType)
			{
				return item;
			}
		}
		return null;
	}

	public InAppProductTactileInfo FindInAppProductInfoFromPartialId(string partialIdentifier)
	{
		// Same guard as FindShopItemWithIAPIdentifier: null or empty returns null without
		// scanning.
		if (string.IsNullOrEmpty(partialIdentifier))
		{
			return null;
		}
		foreach (InAppProductTactileInfo info in InAppProducts)
		{
			if (info.PartialIdentifier == partialIdentifier)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// The yield order here decides which list wins when FindShopItem or
	/// FindShopItemWithIAPIdentifier could match entries in more than one.
	/// </summary>
	IEnumerable<List<ShopItem>> AllItemLists()
	{
		yield return ShopItems;
		yield return ShopCoins;
		yield return ShopBucks;
		yield return MissionItems;
	}
}
