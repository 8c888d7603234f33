/*
 * One random value serves all three axes, so every scale lies on the line from MinScale to
 * MaxScale.
 */
using UnityEngine;

public class RandomScale : MonoBehaviour 
{
	public Vector3 MinScale;
	public Vector3 MaxScale;

	void OnEnable()
	{
		transform.localScale = Vector3.Lerp(MinScale, MaxScale, Random.value);
	}
}
