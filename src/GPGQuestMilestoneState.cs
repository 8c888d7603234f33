/*
 * Quest milestone states, NotCompleted through CompletedNotClaimed to Claimed, numbered zero to
 * two.
 */
using UnityEngine;


public enum GPGQuestMilestoneState
{
	NotCompleted,
	CompletedNotClaimed,
	Claimed
}
