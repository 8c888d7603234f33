/*
 * Obstacle cone that on first contact plays the hit sound, makes the player stumble and swaps the
 * cone for a puff. GameEntered clears the flag and shows the cone again, so each entry allows one
 * contact.
 */
using UnityEngine;

public class TrafficCone : GameElementTraits, IEnemy 
{
	public Transform conePivot;
	
	private bool isTriggered;
	private Game game;
	
	private GameObject conePivotGameObject;
	
	public TrafficCone()
	{
		
	}
	
	void Awake()
	{
		// Cached in Awake, so conePivot must already be assigned by then.
		conePivotGameObject = conePivot.gameObject;
	}

	protected override void GameEntered(Game game, int moduleIndex)
	{
		isTriggered = false;

		this.game = game;

		conePivotGameObject.SetActive(true);
	}

	void CollisionEnter(Collider collider)
	{
		if (isTriggered)
		{
			return;
		}

		isTriggered = true;
		
		game.Director.Sounds.hitCone.Play();
		
		game.Player.Stumble(false);
		
		conePivotGameObject.SetActive(false);
		
		Explode();
	}

	public void Explode()
	{
		game.Director.ParticleEffects.enemiesPuff.Play(transform.TransformPoint(0f, 0.2f, 0f), true);
		
		conePivotGameObject.SetActive(false);
	}
}
