/*
 * Bird that flies off when the player reaches it. One manually stepped fiber is reused across
 * entries: GameEntered terminates any leftover flight and resets the pose, PlayerHitTrigger
 * switches the morph animation, fires the scare event and starts FlyAway, and GameUpdated steps
 * the fiber. Once scared, ShouldDespawn returns false, and FlyAway requests despawn when the
 * flight ends.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pidgeon : GameElementTraits
{
	private Game game;
	
	private bool isHit;

	public MorphAnimationPlayer morphAnimationPlayer;
	
	public Transform pivot;
	
	private Fibers.Fiber fiber;

	protected override void GameEntered(Game game, int moduleIndex)
	{
		if (fiber == null)
		{
			fiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		}
		
		fiber.Terminate();

		this.game = game;

		isHit = false;
		
		morphAnimationPlayer.Play(0);

		pivot.gameObject.SetActive(true);
		pivot.localPosition = Vector3.zero;
		// Random yaw so birds face varied directions.
		pivot.localRotation = Quaternion.Euler(0f, UnityEngine.Random.value*360f, 0f);
	}

	private void PlayerHitTrigger(Collider collider)
	{
		if (isHit) return;

		isHit = true;

		morphAnimationPlayer.Play(1);

		game.Director.GameEventManager.FireEvent(GameEventType.ScareBirds);
		game.Director.Sounds.birds.Play();
		
		fiber.Start(FlyAway());
	}

	IEnumerator FlyAway()
	{
		float elapsed = 0f;
		bool back = UnityEngine.Random.value > 0.5f;
		pivot.localRotation = Quaternion.Euler(0f, back ? 0 : 180, 0f);

		// Backward flight moves -4 on X and 4 up per second, forward flight 8 and 4; over 1.8 s
		// that is 7.2 or 14.4 units along X.
		Vector3 velocity = new Vector3(back ? -4 : 8, 4, 0f);

		while (elapsed < 1.8f)
		{
			pivot.localPosition += velocity * Time.deltaTime;

			elapsed += Time.deltaTime;

			yield return null;
		}

		pivot.gameObject.SetActive(false);
		WantsToBeDespawned = true;
	}

	public override bool ShouldDespawn(ref Vector2 minMax, float position)
	{
		if (isHit)
		{
			return false;
		}

		return base.ShouldDespawn(ref minMax, position);
	}

	public override void GameUpdated()
	{
		fiber.Step();
	}
}
