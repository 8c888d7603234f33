/*
 * Enemy that stays hidden until the player comes within DistanceToPlayer along X, then raises its
 * pivot and hurts the player on contact. Each GameEntered creates a manually stepped fiber running
 * Logic, which Update steps every frame; GameExited terminates it. Contact counts only while the
 * pivot is up and only once; it then removes the enemy, or, if the player died, runs the death
 * animation on the same fiber.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PeekingEnemy : GameElementTraits, IEnemy 
{
	[ShowInPrefab]
	public float DistanceToPlayer
	{
		get { return distanceToPlayer; }
		set { distanceToPlayer = value; }
	}

	public Transform pivot;
	public AnimationCurve deathCurveY;
	public AnimationCurve deathCurveZ;

	public Vector3 deathRotationSpeed;
	
	private Game game;
	private Fibers.Fiber fiber;
	private bool isUp;
	private bool isHit;
	/// <summary>
	/// Default trigger distance of 4 units; Load replaces it with the saved value.
	/// </summary>
	private float distanceToPlayer = 4f;

	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;

		isUp = false;

		fiber = new Fibers.Fiber(Logic(), Fibers.FiberBucket.Manual);
		pivot.gameObject.SetActive(true);
		pivot.localPosition = Vector3.zero;
		pivot.localRotation = Quaternion.identity;
		isHit = false;

	}

	public override void GameExited(Game game)
	{
		if (fiber != null)
		{
			fiber.Terminate();
		}
		
		fiber = null;
		this.game = null;
	}
	
	void Update()
	{
		if (fiber != null)
		{
			fiber.Step();
		}
	}

	void TriggerEnter(Collider collider)
	{
		if (game == null) return;
		if (!isUp) return;
		if (isHit) return;
		
		isHit = true;

		game.Player.Hit(GameSession.GameDeathType.Drone, false);
		game.Director.GameEventManager.FireEvent(GameEventType.HitMissileOrDrone);

		// Only a surviving player sees the enemy vanish at once; a fatal hit keeps it visible for
		// DeathAnim.
		if (!game.Player.IsDead)
		{
			Explode();
		}
		else
		{
			fiber.Start(DeathAnim());
		}
	}

	IEnumerator Logic()
	{
		// Hands the fiber a callback that lowers the pivot back to zero and clears isUp, so
		// contact stops counting.
		yield return new Fibers.Fiber.OnExit(delegate()
		{
			pivot.localPosition = Vector3.zero;
			isUp = false;
		});
		
		isUp = false;

		while (true)
		{
			Vector3 toPlayer = game.Player.transform.position - transform.position;

			// Only the X distance matters, so height is ignored: with the default 4 the enemy
			// rises once the player is less than 4 units away on X, on either side.
			if (Mathf.Abs(toPlayer.x) < distanceToPlayer)
			{
				break;	
			}

			yield return null;
		}

		isUp = true;

		// The curve eases from zero to one, so the pivot rises to its full height over the 0.5 s.
		yield return MovePivot(pivot, new Vector3(0f, 0f, 0f), new Vector3(0f, pivot.localScale.y, 0f), 0.5f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));

		// Idles forever after rising, so the fiber only ends when terminated or restarted.
		while (true) 
		{ 
			yield return null; 
		}
	}

	IEnumerator MovePivot(Transform pivot, Vector3 start, Vector3 end, float duration, AnimationCurve curve)
	{
		float timer = 0f;

		while (true)
		{
			// The position is set before the time check, so the last frame evaluates the curve at
			// exactly 1 and lands on end. With 0.5 s, the frame where the timer first exceeds 0.5
			// places the pivot at full height and then exits.
			pivot.localPosition = Vector3.Lerp(start, end, curve.Evaluate(Mathf.Clamp01(timer / duration)));

			if (timer > duration)
			{
				break;
			}
			
			timer += Time.deltaTime;

			yield return null;
		}
	}
	
	IEnumerator DeathAnim()
	{
		float duration = 0.6f;
		Vector3 source = pivot.localPosition;

		game.Director.ParticleEffects.enemiesPuff.Play(transform.TransformPoint(0, 0, 0), true);

		float timer = 0f;
		
		while (true)
		{
			float t = Mathf.Clamp01(timer / duration);
			
			float yPos = deathCurveY.Evaluate(t);
			float zPos = deathCurveZ.Evaluate(t);

			pivot.localPosition = source + new Vector3(0f, yPos, zPos);

			// Transform.Rotate takes Euler degrees, so deathRotationSpeed is degrees per second
			// about each axis, adding up frame by frame.
			pivot.Rotate(deathRotationSpeed * Time.deltaTime);
			
			if (timer > duration)
			{
				break;
			}
			
			timer += Time.deltaTime;
			
			yield return null;
		}
		
		// Hidden only after the curve has reached its final point.
		pivot.gameObject.SetActive(false);
	}
	
	public override void HandleDrawGizmoSelected()
	{
		base.HandleDrawGizmoSelected();
		
		Vector3 p = transform.position;
		
		Gizmos.color = Color.white;
		// Marks the trigger distance on the negative X side of the enemy.
		Gizmos.DrawLine(p + new Vector3(-distanceToPlayer, -5, 0), p + new Vector3(-distanceToPlayer, 5, 0));
	}

	public void Explode()
	{
		pivot.gameObject.SetActive(false);
		game.Director.ParticleEffects.enemiesPuff.Play(transform.TransformPoint(0, 0, 0), true);
	}
	
	public override void Load(SerializerHelper serializer)
	{
		distanceToPlayer = serializer.LoadFloat();
	}
}
