/*
 * Six turn-based match states, with AutoMatching at zero through Deleted at five.
 */
using UnityEngine;


public enum GPGTurnBasedMatchStatus
{
	AutoMatching,
	Active,
	Complete,
	Canceled,
	Expired,
	Deleted
}
