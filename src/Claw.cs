/*
 * Animates a claw from one Progress value: setting it places, rotates, scales from zero and opens
 * the claw through four curves, so Start, End and both rotations must be set beforehand.
 */
using UnityEngine;

public class Claw : MonoBehaviour
{
	public AnimationCurve PositionCurve;
	public AnimationCurve RotationCurve;
	public AnimationCurve ScaleCurve;
	public AnimationCurve OpenClawsCurve;
	public Transform anchor;
	public ParticleSystem puffParticleSystem;
	public MorphAnimator morphing;
    public Vector3 Start { get; set; }
    public Vector3 End { get; set; }
    public Quaternion StartRotation { get; set; }
    public Quaternion EndRotation { get; set; }
	private float progress = 0.0f;
	private float clawOpen = 0.0f;

	public float Progress
	{
		get
		{
			return progress;
		}
		set
		{
			progress = value;

			transform.position = Vector3.Lerp( Start, End, PositionCurve.Evaluate( progress ) );
			transform.rotation = Quaternion.Slerp( StartRotation, EndRotation, RotationCurve.Evaluate( progress ) );
			transform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one, ScaleCurve.Evaluate( progress ) );
			ClawOpen = Mathf.Lerp(0.0f, 1.0f, OpenClawsCurve.Evaluate( progress ) );
		}
	}

	public float ClawOpen
	{
		get
		{
			return clawOpen;
		}
		set
		{
			clawOpen = value;
			// A ClawOpen of 0.35 drives morph channel 0 to 35; values outside 0..1 are held at 0
			// or 100.
			morphing.channels[0] = Mathf.Clamp( clawOpen * 100, 0, 100 );
		}
	}

	/// <summary>
	/// Plays the shared enemy puff effect at the puff particle system's position.
	/// </summary>
	public void Puff(Game game)
	{
		game.Director.ParticleEffects.enemiesPuff.Play( puffParticleSystem.transform.position, true );
	}
}
