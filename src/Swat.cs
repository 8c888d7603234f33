/*
 * Standing enemy that reacts when the player comes within DistanceToPlayer on X and hurts the
 * player on contact with its collider box. GameEntered creates a new fiber running Logic and
 * subscribes to the player's collision event; GameUpdated steps the fiber and GameExited
 * unsubscribes. Logic waits for the player to come close, plays the reaction and then the
 * idle-reaction animation, and fires JumpOverSwat once the player is more than 0.5 units past it
 * on X.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Swat : GameElementTraits, IEnemy
{
	[ShowInPrefab]
	public float DistanceToPlayer
	{
		get { return distanceToPlayer; }
		set { distanceToPlayer = value; }
	}
	
	public GameObject pivot;
	public Animation swatAnimations;
	public Collider colliderBox;
	public ParticleSystem hitEffect;

	public string idleAnimation = "idle";
	public string reactionAnimation = "reaction";
	public string idleReactionAnimation = "idleReaction";
	public string hitAnimation = "hit";
	public string hitIdleAnimation = "hitIdle";
	
	private Game game;
	private bool isHit;
	
	private Fibers.Fiber fiber;

	private float distanceToPlayer = 4f;
	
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
		
		fiber = new Fibers.Fiber(Logic(), Fibers.FiberBucket.Manual);
		// A new delegate with the same target and method equals this one, so the removals in
		// GameExited and OnCollision take it off.
		game.Player.OnCollision += new GamePlayer.CollisionEventHandler(HandleGamePlayerOnCollision);
		
		colliderBox.gameObject.SetActive(true);
		swatAnimations.Play(idleAnimation);
	}
	
	public override void GameExited(Game game)
	{
		game.Player.OnCollision -= new GamePlayer.CollisionEventHandler(HandleGamePlayerOnCollision);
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
		
		game.Player.OnCollision -= new GamePlayer.CollisionEventHandler(HandleGamePlayerOnCollision);
		
		swatAnimations.Play(hitAnimation);
		// PlayQueued starts hitIdle when hit finishes, so the knocked-down pose follows the hit.
		swatAnimations.PlayQueued(hitIdleAnimation);
		hitEffect.Play();
		
		game.Director.Sounds.swatDown.Play();

		Vector3 contactRelative = transform.InverseTransformPoint(game.Player.transform.position);
		// Player origin in the enemy's local space; above 0.2 on y counts as coming from above.
		bool success = contactRelative.y > 0.2f;
		
		game.Director.GameEventManager.FireEvent(GameEventType.HitSwat);
		
		// Both branches hit the player; only the second argument differs: false when the player is
		// above 0.2 in local y (0.5, say), true otherwise.
		if (success)
		{
			game.Player.Hit(GameSession.GameDeathType.Spycam, false);
		}
		else
		{
			game.Player.Hit(GameSession.GameDeathType.Spycam, true);
		}
	}
	
	public void Explode()
	{
		colliderBox.gameObject.SetActive(false);
		
		pivot.SetActive(false);
		// The puff plays at the object's position with no height offset.
		game.Director.ParticleEffects.enemiesPuff.Play(transform.position, true);
	}
	
	void HandleGamePlayerOnCollision (GamePlayer player, ControllerColliderHit collision)
	{
		if (collision.collider != colliderBox) return;
		OnCollision (collision);
	}
	
	private IEnumerator Logic()
	{
		while (true)
		{
			Vector3 toPlayer = game.Player.transform.position - transform.position;
			// Only the X distance is checked, so height is ignored.
			if (Mathf.Abs(toPlayer.x) < distanceToPlayer)
			{
				break;	
			}
			
			yield return null;
		}
		
		swatAnimations.Play(reactionAnimation);
		swatAnimations.PlayQueued(idleReactionAnimation);
		
		while (true)
		{
			Vector3 toPlayer = game.Player.transform.position - transform.position;
			// Positive X means the player has passed the enemy: with the enemy at x = 10, a player
			// at 10.6 ends the wait.
			if (toPlayer.x > 0.5f)
			{
				break;
			}
			
			yield return null;
		}
		
		game.Director.GameEventManager.FireEvent(GameEventType.JumpOverSwat);
		
		// Idles forever once the event has fired.
		while (true) { yield return null; }
	}

	public override void Load (SerializerHelper serializer)
	{
		distanceToPlayer = serializer.LoadFloat();
	}
}
