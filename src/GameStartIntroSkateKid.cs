/*
 * Runs a scripted intro on a manually driven fiber that Update steps once per frame: after a wait,
 * the object moves 8 units along world x while its animation routine runs, then deactivates
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class GameStartIntroSkateKid : MonoBehaviour
{
	private Fiber fiber = new Fiber(FiberBucket.Manual);

	private void Start()
	{
		fiber.Start(Logic());
	}

	private void Update()
	{
		fiber.Step();
	}

	private IEnumerator Animations()
	{
		animation.Play("JumpStart");
		animation.Play("Streakbonus03");
		yield return new Fiber.Wait(1.1f);
		animation.Play("Streakbonus03");
	}

	private IEnumerator Logic()
	{
		yield return new Fiber.Wait(5.0f);

		yield return FiberHelper.Compound(
			FiberAnimations.MoveTransform(transform, transform.position, transform.position + Vector3.right * 8f, null, 5.0f),
			Animations());

		gameObject.SetActive(false);
	}
}
