/*
 * Three Facebook session login behaviours, numbered zero to two in order.
 */
using UnityEngine;


public enum FacebookSessionLoginBehavior
{
	SSO_ONLY,
	SSO_WITH_FALLBACK,
	SUPPRESS_SSO
}
