/*
 * Spins its object in local space at a per-axis speed chosen once in Awake, each component drawn
 * between min and max and then given a random sign; Update applies it as degrees per second.
 */
using UnityEngine;

public class RotatorEffect : MonoBehaviour
{
	public Vector3 MinRotationVelocity;
	public Vector3 MaxRotationVelocity;

	private Vector3 rotationVelocity;
	private Transform _transform;

	void Awake()
	{
		_transform = transform;

		rotationVelocity = new Vector3(
			Mathf.Lerp(MinRotationVelocity.x, MaxRotationVelocity.x, Random.value),
			Mathf.Lerp(MinRotationVelocity.y, MaxRotationVelocity.y, Random.value),
			Mathf.Lerp(MinRotationVelocity.z, MaxRotationVelocity.z, Random.value) );
		if (Random.value < 0.5f)
			rotationVelocity.x = -rotationVelocity.x;
		if (Random.value < 0.5f)
			rotationVelocity.y = -rotationVelocity.y;
		if (Random.value < 0.5f)
			rotationVelocity.z = -rotationVelocity.z;
	}

	void Update()
	{
		_transform.Rotate( rotationVelocity * Time.deltaTime );
	}
}
