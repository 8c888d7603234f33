/*
 * Keeps a horizontal row of powerup icons. It reacts to game events by showing a localized message
 * and spawning an icon that flies from the player's on-screen position to the end of the row.
 * Initialize hides the template prefab and stores the game and message display. SetActive(true)
 * starts listening for game events, and SetActive(false) stops listening and destroys every icon.
 * Each frame, Update steps every icon, destroys icons that have finished and lerps the rest toward
 * packed positions. Those positions run rightward from pivot, spaced by each icon's container
 * width, so the row closes up when an icon is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGamePowerupIcons : MonoBehaviour
{
	public Transform pivot;
	public GameObject powerupIconPrefab;
	
	private List<InGamePowerupIcon> powerupIcons;
	
	private Game game;

	private InGameMessages messages;

	public void Initialize(Game game, InGameMessages messages)
	{
		// The template is deactivated so it never shows itself; each clone is activated in
		// CreatePowerupIcon.
		this.powerupIconPrefab.SetActive(false);
		
		this.game = game;
		this.messages = messages;
		
		this.powerupIcons = new List<InGamePowerupIcon>();
	}
	
	private void Update()
	{
		if(this.powerupIcons == null)
		{
			return;
		}

		var pivotPos = this.pivot.position;

		for(int i = 0; i < this.powerupIcons.Count; i++)
		{
			if(this.powerupIcons[i].Step() == false)
			{
				Destroy(this.powerupIcons[i].gameObject);
				// The post-decrement revisits the same index, so the icon that shifts into the
				// removed slot is not skipped.
				this.powerupIcons.RemoveAt(i--);
			}
			else
			{
				this.powerupIcons[i].transform.position = Vector3.Lerp(this.powerupIcons[i].transform.position, pivotPos, 10 * Time.deltaTime);		
				// Each slot is offset by the widths of the icons before it. With 50-wide icons,
				// for example, the third icon targets pivot.x + 100.
				pivotPos += new Vector3(this.powerupIcons[i].size.size.x, 0f, 0f);
			}
		}
	}
	
	public void SetActive(bool isActive)
	{
		// unsubscribe (just in case)

		this.game.Director.GameEventManager.OnEvent -= HandleGameDirectorGameEventManagerOnEvent;
		
		if(isActive)
		{
			this.game.Director.GameEventManager.OnEvent += HandleGameDirectorGameEventManagerOnEvent;
		}
		else
		{
			this.game.Director.GameEventManager.OnEvent -= HandleGameDirectorGameEventManagerOnEvent;
			
			// Deactivation destroys every live icon immediately, whatever its state.
			for(int i = 0; i < this.powerupIcons.Count; i++)
			{
				Destroy(this.powerupIcons[i].gameObject);
			}
			this.powerupIcons.Clear();
		}
	}
	
	private Vector3 GetIconPosition()
	{	
		// Converts the player's world position into the game camera's viewport and then into the
		// menu camera's world space, so the icon starts where the player appears on screen. z is
		// then set to the row's depth.
		Vector3 pos = this.game.gameCamera.camera.WorldToViewportPoint(this.game.Player.transform.position);

        pos = this.game.GameMenu.menuCamera.ViewportToWorldPoint(pos);

        pos.z = this.pivot.transform.position.z;

		return pos;
	}
	
	private void HandleGameDirectorGameEventManagerOnEvent (GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
	{
		switch(gameEvent)
		{			
			case GameEventType.PickupMagnet:
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("MAGNET")), 2f);
				// The magnet icon's duration comes from the character database for the current
				// game.
				CreatePowerupIcon("magnet", this.game.Director.characterDatabase.GetPowerupValue(PowerupType.Magnet, this.game), this.GetIconPosition());
				break;
			case GameEventType.PickupRocket:		
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("ROCKET")), 2f);
				CreatePowerupIcon("rocket", this.game.Director.characterDatabase.GetPowerupValue(PowerupType.Rocket, this.game), this.GetIconPosition());
				break;
			case GameEventType.PickupScoreDoubler:
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("DOUBLE_SCORE")), 2f);
				CreatePowerupIcon("doublescore", this.game.Director.characterDatabase.GetPowerupValue(PowerupType.Score2x, this.game), this.GetIconPosition());
				break;
			case GameEventType.GoldDoublerForever:
				// Unlike the pickups, this event shows no message, only an icon.
				CreatePowerupIcon("doublegold", 10000000, this.GetIconPosition());
				break;
			case GameEventType.PickupShield:			
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("SHIELD")), 2f);
				CreatePowerupIcon("shield", this.game.Director.characterDatabase.GetPowerupValue(PowerupType.Shield, this.game), this.GetIconPosition());				
				break;
			case GameEventType.ShieldBoostStarted:
				// Reports 1 while any ShieldBoost is active, updating the fill from its
				// RegenerateTimer, and 2 once none remains. It never returns 0, so the icon
				// activates right after its slide.
				CreatePowerupIcon("shieldboost", 0, this.GetIconPosition(), delegate (InGamePowerupIcon icon) {
					for(int i = 0; i < game.Player.ActiveBoosts.Count; i++)
					{
						var boost = game.Player.ActiveBoosts[i] as ShieldBoost;
					
						if(boost != null)
						{
							if(icon.filledSprite != null)
							{
								icon.filledSprite.fillAmount = boost.RegenerateTimer;
							}
						
							return 1;
						}
					}
					return 2;
				});				
				break;
			// Shows a message only; it creates no icon.
			case GameEventType.UseShield:			
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("FORCE_FIELD")), 2f);
				break;
			case GameEventType.UseHeadstart:
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("HEAD_START")), 2f);
				// A timer of 5 gives a 3.45 s wait after the slide, followed by a 1.25 s blink.
				CreatePowerupIcon("headstart", 5, this.GetIconPosition());
				break;
			case GameEventType.FinalBlastActivated:
				// Returns 0 while a FinalBlast exists but is not yet activated, which keeps the
				// icon inactive. Returns 1 once it is activated and 2 when no FinalBlast is
				// present.
				CreatePowerupIcon("finalblast", 0, this.GetIconPosition(), delegate (InGamePowerupIcon icon) {
					for(int i = 0; i < game.Player.ActiveBoosts.Count; i++)
					{
						var boost = game.Player.ActiveBoosts[i] as FinalBlast;
				
						if(boost != null)
						{
							if(boost.IsActivated)
							{
								return 1;
							}
							return 0;
						}
					}
					return 2;
				});
				break;
			case GameEventType.UseFinalBlast:
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("FINAL_BLAST")), 2f);
				break;
			case GameEventType.PickupCloud:
                this.messages.ShowMessage(string.Format(Language.Get("POWERUP_ACTIVATED"), Language.Get("RAINBOW")), 2f);
				CreatePowerupIcon("cloud", this.game.Director.characterDatabase.GetPowerupValue(PowerupType.Cloud, this.game), this.GetIconPosition());
				break;
			default: break;
		}
	}

	private void CreatePowerupIcon(string id, float timer, Vector3 sourcePosition)
	{
		this.CreatePowerupIcon(id, timer, sourcePosition, null);
	}

	private void CreatePowerupIcon(string id, float timer, Vector3 sourcePosition, InGamePowerupIcon.PowerupFinishedHandler finishedHandler)
	{
		var go = (GameObject)Instantiate(this.powerupIconPrefab);
		go.SetActive(true);
		var icon = go.GetComponent<InGamePowerupIcon>();
		
		// The destination is computed before the new icon is added, so it lands just past the
		// existing icons.
		icon.Initialize(this.game, id, timer, sourcePosition, FindDestPosition(), finishedHandler);
		
		this.powerupIcons.Add(icon);
	}
	
	private Vector3 FindDestPosition()
	{			
		var pos = this.pivot.position;
		// Sums the widths of all current icons to find the first free slot.
		for(int i = 0; i < this.powerupIcons.Count; i++)
		{
			pos += new Vector3(this.powerupIcons[i].size.size.x, 0f, 0f);
		}
		return pos;
	}
	
}
