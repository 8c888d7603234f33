/*
 * Collectible that shows either the next letter of the session's SuperSkate word or, when the
 * token settings say a token should spawn at the current distance, a token icon. In letter mode it
 * follows LetterIndexChanged to keep its label current and to hide once all letters are collected;
 * in token mode it marks the run's token as spawned. A valid trigger collects the letter or token
 * once and starts a manually stepped fiber that hides the visual and plays the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperSkateLetter : GameElementTraits 
{
	public ParticleSystem pickupEffect;
	public Transform pivot;
	public UILabel letterLabel;
	public GameObject tokenPivot; //pickup should use this if toking is active
	public UISprite tokenIcon;

	private bool isPickedup;
	private Fibers.Fiber pickupFiber;
	private Game game;
	private bool isTokenActive;
	private TokenDefinition currentToken;

	public override void HandleDrawGizmo()
	{
		Gizmos.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		Gizmos.DrawCube(transform.position, new Vector3(0.3f, 0.3f, 0.001f));
	}
	
	public override void HandleDrawGizmoSelected()
	{
		Gizmos.color = new Color(1f, 1f, 1f, 0.6f);
		Gizmos.DrawWireCube(transform.position + new Vector3(0f, 0f, 0.3f), new Vector3(0.3f, 0.3f, 0.001f));
	}
	
	protected override void GameEntered(Game game, int moduleIndex)
	{
		this.game = game;
		
		isPickedup = false;
		// A null session always gives letter mode.
		isTokenActive = game.Session != null && game.Director.UserSettings.Tokens.ShouldTokenSpawn(game.Session.SkateDistanceDisplayValue);
		if (!isTokenActive)
		{
			pivot.gameObject.SetActive(true);
			tokenPivot.SetActive(false);
			if (game.Session != null)
			{
				this.game.Session.SuperSkate.LetterIndexChanged += LetterIndexChanged;
				// Called once directly so the label is right before any change event fires.
				LetterIndexChanged(this.game.Session.SuperSkate);
			}
			currentToken = null;
		}
		else
		{
			currentToken = game.Director.UserSettings.Tokens.TokenThisRun;
			pivot.gameObject.SetActive(false);
			tokenPivot.SetActive(true);
			tokenIcon.spriteName = currentToken.Icon;
			tokenIcon.MakePixelPerfect();
			game.Director.UserSettings.Tokens.MarkTokenAsSpawned();
		}
	}
	
	public override void GameExited(Game game)
	{
		// Only letter mode subscribed, so token mode has nothing to remove.
		if (!isTokenActive && game.Session != null)
		{
			this.game.Session.SuperSkate.LetterIndexChanged -= LetterIndexChanged;
		}
	}
	
	public override void GameUpdated()
	{
		if (pickupFiber != null)
		{
			pickupFiber.Step();
		}
	}
	
	void OnTriggerEnter(Collider collider)
	{
		if (game == null) return;
		if (game.Player.IsResurrecting) return;
		if (game.Player.IsDead) return;
		// In token mode the token can be taken even when the player cannot collect letters.
		if (!game.Player.CanCollectSuperSkateLetters && !isTokenActive) return;
		if (isPickedup) return;
		
		isPickedup = true;
		game.Director.Sounds.superSkateLetterPickup.Play();
		if (!isTokenActive)
		{
			// The handler is removed before CollectLetter, so this letter no longer reacts to
			// index changes.
			game.Session.SuperSkate.LetterIndexChanged -= LetterIndexChanged;
			game.Session.SuperSkate.CollectLetter();
		}
		else
		{
			game.Director.UserSettings.Tokens.PickupToken();
			// Shows the token level over its required amount, such as "2/5", for 3 seconds.
			game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification(string.Format("{0}/{1}", game.Director.UserSettings.Tokens.GetTokenLevel(currentToken.ID), currentToken.Amount), null, NotificationView.MessageType.Token, 3f, currentToken.Icon);
		}
		
		pickupFiber = new Fibers.Fiber(this.PickupLogic(), Fibers.FiberBucket.Manual);
		// The first Step hides the visual and plays the effect in the pickup frame.
		pickupFiber.Step();
	}
	
	private IEnumerator PickupLogic()
	{
		if (!isTokenActive)
		{
			pivot.gameObject.SetActive(false);
		}
		else
		{
			tokenPivot.SetActive(false);
		}
		pickupEffect.Play();
		
		yield return new Fibers.Fiber.Wait(1f);
	}
	
	private void LetterIndexChanged(GameSessionSuperSkate superSkate)
	{
		// Hides the whole object once every letter is collected; otherwise it shows the next one.
		gameObject.SetActive(!superSkate.AllLettersCollected);
		letterLabel.text = superSkate.NextLetter;
		letterLabel.ForceUpdate();
	}
}
