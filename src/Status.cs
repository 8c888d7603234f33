/*
 * Generic two-valued outcome: Success is zero, Fail is one.
 */
using UnityEngine;


public enum Status
{
	Success,
	Fail
}
