/// <summary>
/// Four board rarity tiers, numbered zero to three in declared order.
/// </summary>
public enum BoardRarity
{
	Common,
	Rare,
	SuperRare,
	Legendary
}
