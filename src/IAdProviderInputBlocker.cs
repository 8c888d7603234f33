/*
 * Internal contract whose Show and Hide are IEnumerator coroutine steps.
 */
using UnityEngine;
using System.Collections;

internal interface IAdProviderInputBlocker
{
	IEnumerator Show();
	
	IEnumerator Hide();
}
