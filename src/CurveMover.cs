/*
 * On each enable, picks a random offset and duration and moves the object from the local position
 * it had at that moment along offset, scaled by curve.
 */
using UnityEngine;

public class CurveMover : MonoBehaviour
{
	public Vector3 MinOffset;
	public Vector3 MaxOffset;

	public float MinDuration;
	public float MaxDuration;

	public AnimationCurve curve;

	private Transform _transform;
	private float timer;
	private float duration;
	private Vector3 origin;
	private Vector3 offset;

	void Awake()
	{
		_transform = transform;
	}

	void OnEnable()
	{
		timer = 0;
		duration = Mathf.Lerp(MinDuration, MaxDuration, Random.value);

		origin = _transform.localPosition;
		offset = new Vector3( 
			Mathf.Lerp(MinOffset.x, MaxOffset.x, Random.value),
			Mathf.Lerp(MinOffset.y, MaxOffset.y, Random.value),
			Mathf.Lerp(MinOffset.z, MaxOffset.z, Random.value) );
	}

	void Update()
	{
		timer += Time.deltaTime;
		// timer / duration goes from 0 to 1 over the chosen duration.
		_transform.localPosition = origin + offset * curve.Evaluate( timer / duration );
	}
}
