/// <summary>
/// Prices to unlock the rank to the character
/// Character := the name of the character
/// Rank := The rank to level to from current
/// CoinPrice := the price of the item in coins
/// BucksPrice := the price of the item in gems
/// Contains one of the two prices
/// </summary>
using System;
using P31.RestKit;

/// <summary>
/// Rank gate price per character. Zero means no price in that currency.
/// </summary>
[Serializable]
public class CharacterRankGatePrice
{
	[JsonSerializable("character")]
	public string Character { get; set; }
	[JsonSerializable("rank")]
	public int Rank { get; set; }
	[JsonSerializable("coinprice")]
	public int CoinPrice { get; set; }
	[JsonSerializable("bucksprice")]
	public int BucksPrice { get; set; }
}
