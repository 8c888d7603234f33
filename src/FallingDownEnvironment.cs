/*
 * Holds inspector references to a camera, curves, transforms and a particle system; its own logic
 * only disables that camera on Start.
 */
using UnityEngine;

public class FallingDownEnvironment : MonoBehaviour
{
	public Camera FollowCamera;
	public Transform startPosition;
	public AnimationCurve FallingCurve;
	public AnimationCurve TimeScaleCurve;
	public Transform GroundPosition;
	public ParticleSystem landingParticleSystem;

	void Start()
	{
		FollowCamera.enabled = false;
	}
}
