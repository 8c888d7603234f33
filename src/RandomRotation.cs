/*
 * On every enable, sets a local rotation from Euler angles in degrees, each axis drawn separately
 * between MinRotation and MaxRotation.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour 
{
	public Vector3 MinRotation;
	public Vector3 MaxRotation;

	void OnEnable()
	{
		transform.localRotation = Quaternion.Euler(MinRotation.x + (MaxRotation.x - MinRotation.x) * Random.value,
		                                      MinRotation.y + (MaxRotation.y - MinRotation.y) * Random.value,
		                                      MinRotation.z + (MaxRotation.z - MinRotation.z) * Random.value);
	}
}
