/*
 * Keeps a spinning ball attached to the player, and the ball bombs enemies around its own world
 * position every frame. Started parents the object to the player. Logic hooks game events so the
 * rotation pivot is hidden while the player is dead or the state is not Playing. It also pauses
 * the particles while the game is paused.
 */
using System;
using UnityEngine;
using System.Collections;
using Fibers;

public class CoinBall : BoostBehaviour
{
	public Transform rotationPivot;
	public Transform ballPivot;
	public Vector3 rotationSpeed;
	public ParticleSystem particleEffect;
	private BombLogic bomb;
	
	protected override void Started()
	{
		transform.parent = player.transform;
		transform.localPosition = Vector3.zero;
		bomb = new BombLogic(game);
	}
	
	protected override void Ended()
	{
		transform.parent = null;
	}
	
	protected override IEnumerator Logic()
	{
		particleEffect.Play();
		rotationPivot.gameObject.SetActive(true);
		Action<Game> gamePaused = g =>
		{
			if (g.Paused)
			{
				particleEffect.Pause();
			}
			else
			{
				particleEffect.Play();
			}
		};
		Action<GamePlayer> hitPointsChanged = p => {
			rotationPivot.gameObject.SetActive(!p.IsDead && game.CurrentState == Game.State.Playing);
		};
		Game.GameEventHandler gameStateChanged = g => {
			rotationPivot.gameObject.SetActive(!player.IsDead && game.CurrentState == Game.State.Playing);
		};
		game.PausedChanged += gamePaused;
		game.Player.HitPointsChanged += hitPointsChanged;
		game.CurrentStateChanged += gameStateChanged;
		// When the fiber terminates, for example through End, this callback unsubscribes the three
		// handlers, pauses the particles and hides the pivot.
		yield return new Fiber.OnExit(delegate {
			game.PausedChanged -= gamePaused;
			particleEffect.Pause();
			rotationPivot.gameObject.SetActive(false);
			game.Player.HitPointsChanged -= hitPointsChanged;
			game.CurrentStateChanged -= gameStateChanged;
		});
		while (true)
		{
			rotationPivot.Rotate(rotationSpeed * Time.deltaTime);
			ballPivot.Rotate(500 * Time.deltaTime, 0, 560 * Time.deltaTime);
			Vector3 worldPosition = ballPivot.TransformPoint(Vector3.zero);
			// The bomb radius of 0.5 is centred on the spinning ball, not on the player.
			bomb.BombEnemies(worldPosition, 0.5f);
			yield return null;
		}
	}
}
