/*
 * The player's own match state, Invited at zero through MatchCompleted at three.
 */
using UnityEngine;


public enum GPGTurnBasedUserMatchStatus
{
	Invited,
	AwaitingTurn,
	YourTurn,
	MatchCompleted
}
