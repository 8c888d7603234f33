/*
 * Design-time description of one board: its modifier formula, rarity, in-app identifier and
 * prices. Price and token ID prefer values from the configuration manager stored by Initialize and
 * fall back to the serialized fields.
 */
using UnityEngine;
using System;

[System.Serializable]
public class BoardDefinition : EntityDefinition<BoardDefinition>, ITokenizable
{
	public enum BoardClass
	{
		Skateboard,
		Scooter
	}

	public string Name;
	public string NameCN;
	public BoardDatabase.BoardType boardType;
	public BoardRarity rarity;
    public string PartialIAPIdentifier;
    
    public SpecialAbility ability;
    public float startingValue;
    public float deltaValue;
    
	public GameObject prefab;
 
    /// <summary>
    /// Linear in level: startingValue 1 and deltaValue 0.1 give 1.5 at level 5. The FriendX10
    /// ability adds 10 per cached friend while a Facebook session is valid, so 3 friends make it
    /// 31.5.
    /// </summary>
    public float GetModifierValue(Game game, int level)
	{
		float value = startingValue + level * deltaValue;
		if (ability == SpecialAbility.FriendX10 && game.Director.FacebookClient.IsSessionValid)
		{
			var cachedFriends = game.Director.CloudClient.CachedFriends;
			if (cachedFriends != null)
				value += cachedFriends.Count * 10f;
		}
		return value;
	}
    
	public float ProbabilityWeight;

	public string openGraphObjectIdDev;
	public string openGraphObjectIdProd;


	public BoardClass boardClass;

	public string tokenID;
	public int originalCoinPrice;
	public int originalBucksPrice;

	public string TokenID
	{
		get
		{
			if (ConfigurationManager != null && ConfigurationManager.Config.BoardPrices != null)
			{
				PriceDefinition price = ConfigurationManager.Config.BoardPrices.GetPrice(Name);
				if (price != null)
					return price.TokenID;
			}
			return tokenID;
		}
		set { tokenID = value; }
	}

	private float GetStartValue(PowerupType powerupType)
	{
		return 0;
    }

    public float GetPowerupValue(PowerupType powerupType, BoardDatabase database, int level)
    {
        return 0;
    }

    /// <summary>
    /// Compares bucks when both have a bucks price, else coins when both have a coin price.
    /// Otherwise this sorts first (-1) when it has a coin price, so a 500-coin board comes before a
    /// 20-bucks one.
    /// </summary>
    public int ComparePurchasePrices(BoardDefinition other)
    {
		if(Price.BucksPrice > 0 && other.Price.BucksPrice > 0)
			return Price.BucksPrice.CompareTo(other.Price.BucksPrice);

		if(Price.CoinPrice > 0 && other.Price.CoinPrice > 0)
			return Price.CoinPrice.CompareTo(other.Price.CoinPrice);

		if(Price.CoinPrice > 0)
			return -1;
		return 1;
    }

	public string GetOpenGraphObjectId ()
	{
		return openGraphObjectIdProd;
	}

	public PriceDefinition Price
	{
		get
		{
			PriceDefinition price = (ConfigurationManager != null && ConfigurationManager.Config.BoardPrices != null) ? ConfigurationManager.Config.BoardPrices.GetPrice(Name) : null;
			return price == null ? new PriceDefinition { NormalCoinPrice = originalCoinPrice, NormalBucksPrice = originalBucksPrice } : price;
		}
	}

}
