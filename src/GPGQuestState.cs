/*
 * Six quest states, with Upcoming at zero through Failed at five.
 */
using UnityEngine;


public enum GPGQuestState
{
	Upcoming,
	Open,
	Accepted,
	Completed,
	Expired,
	Failed
}
