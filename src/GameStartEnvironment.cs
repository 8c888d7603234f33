/*
 * Manages the camera setup for the start and menu scene. Initialize stores the game, disables the
 * main camera component, deactivates the idle, chopper and board cameras, and builds an
 * ease-in-out curve from 0 to 1. FadeToCamera starts a FadeCamera coroutine on the fiber pool,
 * which animates the main camera toward a target over 0.5 seconds. Initialize must run before
 * that, because the easing curve is created there. LookingAtChopper and BackInMainMenu deactivate
 * and reactivate the objects listed for hiding, skipping null entries.
 */
using UnityEngine;
using System.Collections;

public class GameStartEnvironment : MonoBehaviour
{
	public float IntroCameraDuration = 3;
	public float AlignToIdleDuration = 0.4f;
	public Transform PlayerLocation;
	public Transform ModuleSpawnLocation;
	public Camera camera;
	public Camera IdleCamera;
	public Camera LookAtChopper;
	public Camera IntroCamera;
	public Camera IntroCamera2;
	public Camera BoardCamera;
	public Camera EventCamera;
	public MainMenuCharacterLocation locationFocus;
	public MainMenuCharacterLocation locationPrev;
	public MainMenuCharacterLocation locationNext;
	public Transform helicopterStartPosition;
	public Transform helicopterEndPosition;
	public Transform petLocation;
	public AnimationCurve IntroCameraCurve;
	public AnimationCurve AlignToIdleCurve;
	public Animation rampGuyAnimation;
	public GameObject[] stuffToHideWhenLookingAtChopper;

	private AudioSource rampGuyAudio;
	private Game game;
	private AnimationCurve easeCurve;

	public void Initialize(Game game)
	{
		this.game = game;
		this.camera.enabled = false;
		IdleCamera.gameObject.SetActive(false);
		LookAtChopper.gameObject.SetActive(false);
		BoardCamera.gameObject.SetActive(false);
		this.easeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
	}

	public void FadeToCamera(Camera target)
	{
		FiberCtrl.Pool.Run(FadeCamera(target), false);
	}

	public System.Collections.IEnumerator FadeCamera(Camera target)
	{
		// The same ease curve is passed for all three curve parameters of the animation.
		yield return FiberAnimations.AnimateCameraLocal(camera, camera, target, 0.5f, this.easeCurve, this.easeCurve, this.easeCurve);
	}

	public void LookingAtChopper()
	{
		// hide all the stuff behind the player when we're looking at the chopper
		if (this.stuffToHideWhenLookingAtChopper != null)
		{
			for (int i = 0; i < this.stuffToHideWhenLookingAtChopper.Length; i++)
			{
				if (this.stuffToHideWhenLookingAtChopper[i] != null)
				{
					this.stuffToHideWhenLookingAtChopper[i].SetActive(false);
				}
			}
		}
	}

	public void BackInMainMenu()
	{
		// show the stuff that was hidden while looking at the chopper
		if (this.stuffToHideWhenLookingAtChopper != null)
		{
			for (int i = 0; i < this.stuffToHideWhenLookingAtChopper.Length; i++)
			{
				if (this.stuffToHideWhenLookingAtChopper[i] != null)
				{
					this.stuffToHideWhenLookingAtChopper[i].SetActive(true);
				}
			}
		}
	}
}
