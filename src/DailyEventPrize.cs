/*
 * Eight kinds of daily event prize, numbered zero to seven.
 */
using UnityEngine;

public enum DailyEventPrize
{
	Coins,
	Bucks,
	GearBox,
	SuperGearBox,
	FinalBlast,
	Headstart,
	Shield,
	Token
}
