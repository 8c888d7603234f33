/*
 * Breakable glass element: each game entry shows the glass and hides its particles, and the first
 * player trigger hit after that swaps them and plays a break sound.
 */
using UnityEngine;

public class WindowGlass : GameElementTraits {	
	
	private Game game;
	private bool isHit;
	public GameObject glassPivot;
	public GameObject particleEffect;
	
	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;
		
		this.isHit = false;
		
		this.glassPivot.SetActive(true);
		this.particleEffect.SetActive(false);
	}
	
	private void PlayerHitTrigger(Collider collider)
	{
		if (this.isHit)
			return;
		
		this.isHit = true;
		
		this.game.Director.Sounds.glassBreak.Play();

		this.glassPivot.SetActive(false);
		this.particleEffect.SetActive(true);		
	}
}
