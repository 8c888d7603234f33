/*
 * Participant states; Unknown is -1, so NotInvited takes zero and Unresponsive six.
 */
using UnityEngine;


public enum GPGTurnBasedParticipantStatus
{
	Unknown = -1,
	NotInvited,
	Invited,
	Joined,
	Declined,
	Left,
	Finished,
	Unresponsive
}
