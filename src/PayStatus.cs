/*
 * Two-valued pay outcome: Success is zero, Fail is one.
 */
using UnityEngine;


public enum PayStatus 
{
	Success,
	Fail
}
