/*
 * Turn-based participant results, with Win at zero through Disagreed at five.
 */
using UnityEngine;


public enum GPGTurnBasedParticipantResultStatus
{
	Win,
	Loss,
	Tie,
	None,
	Disconnect,
	Disagreed
}
