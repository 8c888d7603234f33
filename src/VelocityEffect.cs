/*
 * Moves its object in local space with a velocity re-rolled on every enable, while Gravity is
 * added to the y velocity over time, so a negative Gravity pulls downward.
 */
using UnityEngine;

public class VelocityEffect : MonoBehaviour 
{
	public Vector3 MinVelocity;
	public Vector3 MaxVelocity;
	public float Gravity;

	private Vector3 velocity;
	private Transform _transform;

	void Awake()
	{
		_transform = transform;
	}

	void OnEnable()
	{
		velocity = new Vector3(
			Mathf.Lerp(MinVelocity.x, MaxVelocity.x, Random.value),
			Mathf.Lerp(MinVelocity.y, MaxVelocity.y, Random.value),
			Mathf.Lerp(MinVelocity.z, MaxVelocity.z, Random.value) );
	}

	void Update()
	{
		velocity += new Vector3(0, Gravity * Time.deltaTime, 0);
		_transform.localPosition += velocity * Time.deltaTime;
	}
}
