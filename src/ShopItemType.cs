/*
 * Twenty-five shop item kinds, LabelSplitter at zero to TheDeer at 24; inserting a member shifts
 * every later value.
 */
using UnityEngine;

public enum ShopItemType
{
	LabelSplitter,
	BuyCoins,
	BuyDiamonds,
	Lives,
	Gearbox,
	SuperBox,
	FinalBlast,
	Headstart,
	Shield,
	Mission,
	Skateboard,
	FacebookLogin,
	PowerupLevelup,
	FacebookLike,
	TwitterFollow,
	Collection,
	WatchAd,
	Link,
	RemoveAds,
	ShieldOnce,
	Character,
	LimitedRole,
	LimitSkateboard,
	DoubleGold,
	TheDeer
}
