/*
 * TTS queue modes: Flush is zero and Add is one.
 */
using UnityEngine;


public enum TTSQueueMode
{
	Flush,
	Add
}
