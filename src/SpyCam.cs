/*
 * Camera enemy that pops up when the player is within DistanceToPlayer on X and breaks when the
 * player runs into its box. GameEntered resets it, restarts the reused fiber with Logic and
 * subscribes to the player's collision event; GameUpdated steps the fiber and GameExited
 * unsubscribes. The first contact with colliderBox decides the outcome from the player's height:
 * above it scores and bounces the player, lower hurts the player and removes the camera if the
 * player survives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpyCam : GameElementTraits, IEnemy
{
	[ShowInPrefab]
	public float DistanceToPlayer
	{
		get { return distanceToPlayer; }
		set { distanceToPlayer = value; }
	}
	
	public GameObject pivot;
	public Animation spyCamAnimation;
	public Collider colliderBox;
	public ParticleSystem breakEffect;
	public string upAnimation = "up";
	public string hitAnimation = "hit";

	private Game game;
	private bool isHit;
	
	private Fibers.Fiber fiber;

	private GamePlayer.CollisionEventHandler collisionEventHandler;

	private float distanceToPlayer = 4f;

	void Awake()
	{
		fiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		// The handler is built once so the same delegate is added and removed.
		collisionEventHandler = new GamePlayer.CollisionEventHandler(this.HandleGamePlayerOnCollision);
	}
	
	public override void HandleDrawGizmoSelected()
	{
		base.HandleDrawGizmoSelected();
		
		Vector3 p = transform.position;

		Gizmos.color = Color.white;
		Gizmos.DrawLine(p + new Vector3(-distanceToPlayer, -5, 0), p + new Vector3(-distanceToPlayer, 5, 0));
	}
	
	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;
		
		isHit = false;
		
		pivot.SetActive(true);
		
		fiber.Start(Logic());
		game.Player.OnCollision += collisionEventHandler;

		if (colliderBox != null)
		{
			colliderBox.gameObject.SetActive(true);
		}

		// Play, Sample, Stop poses the camera at the first frame of the up animation without
		// running it; Logic plays it fully once the player is close.
		spyCamAnimation.Play(upAnimation);
		spyCamAnimation.Sample();
		spyCamAnimation.Stop();
	}
	
	public override void GameExited(Game game)
	{
		game.Player.OnCollision -= collisionEventHandler;
	}
	
	public override void GameUpdated()
	{
		if (fiber != null)
		{
			fiber.Step();
		}
	}
	
	void OnCollision(ControllerColliderHit collision)
	{
		if (game == null) return;
		if (isHit) return;
		isHit = true;

		// A new delegate with the same target and method equals the stored one, so this removes
		// the subscription; isHit also blocks repeats.
		game.Player.OnCollision -= new GamePlayer.CollisionEventHandler(this.HandleGamePlayerOnCollision);

		Vector3 contactRelative = transform.InverseTransformPoint(game.Player.transform.position);
		// Player origin in the camera's local space: y of 0.5 counts as landing on top, 0.1 as a
		// side hit.
		bool success = contactRelative.y > 0.2f;

		breakEffect.Play();
		
		spyCamAnimation.Play(hitAnimation);

		game.Director.Sounds.cameraDestroyed.Play();

		if (success)
		{
			game.Director.GameEventManager.FireEvent(GameEventType.HitSpyCam);
			game.Session.GiveScore(game.settings.PointsPerEnemy);
			game.Player.Jump(true);
		}
		else
		{
			game.Player.Hit(GameSession.GameDeathType.Spycam, true);

			if (!game.Player.IsDead)
			{
				Explode();
			}
		}
	}

	public void Explode()
	{
		colliderBox.gameObject.SetActive(false);
		
		pivot.SetActive(false);
		// The puff starts 0.3 units above the camera's origin in local space.
		game.Director.ParticleEffects.enemiesPuff.Play(transform.TransformPoint(0f, 0.3f, 0f), true);
	}
	
	void HandleGamePlayerOnCollision (GamePlayer player, ControllerColliderHit collision)
	{
		// The player raises this for every collision; only hits on this camera's box pass.
		if (collision.collider != colliderBox) return;
		OnCollision (collision);
	}

	private IEnumerator Logic()
	{
		while (true)
		{
			Vector3 toPlayer = game.Player.transform.position - transform.position;
		
			if (Mathf.Abs(toPlayer.x) < distanceToPlayer)
			{
				break;	
			}
			
			yield return null;
		}

		game.Director.Sounds.cameraActivate.Play();

		spyCamAnimation.Play(upAnimation);

		// Idles forever after activating.
		while (true) { yield return null; }
	}

	public override void Load (SerializerHelper serializer)
	{
		distanceToPlayer = serializer.LoadFloat();
	}
}
