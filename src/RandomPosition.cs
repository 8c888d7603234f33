/*
 * On every enable, picks a local position inside the MinPosition to MaxPosition box, each axis
 * drawn separately; min 0, max 4 and a draw of 0.25 give 1.
 */
using UnityEngine;

public class RandomPosition : MonoBehaviour 
{
	public Vector3 MinPosition;
	public Vector3 MaxPosition;

	void OnEnable()
	{
		transform.localPosition = new Vector3(MinPosition.x + (MaxPosition.x - MinPosition.x) * Random.value,
		                                      MinPosition.y + (MaxPosition.y - MinPosition.y) * Random.value,
		                                      MinPosition.z + (MaxPosition.z - MinPosition.z) * Random.value);
	}
}
