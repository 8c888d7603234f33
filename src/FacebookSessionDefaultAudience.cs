/*
 * Default audience for a Facebook session, from None (0) to Everyone (3).
 */
using UnityEngine;

public enum FacebookSessionDefaultAudience
{
	None = 0,
	OnlyMe = 1,
	Friends = 2,
	Everyone = 3
}
