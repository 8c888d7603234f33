/*
 * Celebrates buying or upgrading a powerup. Show starts FlowLogic in a fiber, which sets the title
 * and icon and fills two six-slot bars to the previous level. It then shakes the active bar,
 * advances it to the new level with a glow on the last filled slot, and plays confetti. A click
 * closes the view, turning Finished true, only once that fiber has terminated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31;

using Fibers;

public class PowerLevelUpView : View, IGameView
{
	public UILabel titleLabel;
	public UISprite icon;
	public ParticleSystem confetti;
	public SlotProgressBar slotBar;
	public SlotProgressBar slotBar2;
	
	public ParticleSystem glowParticle;

	private ShopItem shopItem;
	private Game game;
	private bool finished = false;

	private Fiber flowFiber = new Fiber();

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		// The first bar always has six slots; the second gets six only when it is shown.
		slotBar.SlotCount = 6;
	}

	public void Show(ShopItem shopItem)
	{
		finished = false;
		this.shopItem = shopItem;
		flowFiber.Start(FlowLogic());
		var entry = game.Director.characterDatabase.powerupValues[(int)shopItem.PowerupType];

		var currentPoints = game.Director.UserSettings.Powerups.GetPowerupLevel(shopItem.PowerupType);
		var previousPoints = currentPoints - 1;

		int addPoints = Mathf.RoundToInt((previousPoints < shopItem.CoinPricesPerLevel.Count ? shopItem.CoinPricesPerLevel[previousPoints] : shopItem.CoinPricesPerLevel[shopItem.CoinPricesPerLevel.Count-1]) * 0.1f);
	}

	IEnumerator Shake(Transform transform, float start, float end, float duration)
	{
		var position = transform.localPosition;
		float timer = 0;
		while(true){
                // Strength rises linearly from start to end over duration. Each frame the position
                // is offset by a random vector in the unit cube, scaled by strength and another
                // random factor. The original position is restored after the loop.
                var shakeStrength = Mathf.Lerp(start, end, Mathf.Clamp01(timer / duration));
			var shake =
				new Vector3(-1f + Random.value * 2f, -1f + Random.value * 2f, -1f + Random.value * 2f) * shakeStrength;
			transform.localPosition = position + shake * Random.value;

			if (timer > duration)
				break;

			timer += Time.deltaTime;
			yield return null;
		}

		transform.localPosition = position;
	}
	
	IEnumerator FlowLogic(){
		game.Director.Sounds.levelUp.Play();
		confetti.Stop();
		confetti.time = 0;
		confetti.Simulate(0.001f);

		int currentPoints = game.Director.UserSettings.Powerups.GetPowerupLevel(shopItem.PowerupType);

		int previousPoints = currentPoints - 1;
		
		// Level 1 means the powerup was just unlocked; higher levels read as an upgrade.
		if (currentPoints > 1)
		{
			titleLabel.text = string.Format(NGUILocalization.Get("ITEM_UPGRADED"), Language.Get(shopItem.Title));
		}
		else
		{
			titleLabel.text = string.Format(NGUILocalization.Get("ITEM_UNLOCKED"), Language.Get(shopItem.Title));
		}
		
		icon.spriteName = shopItem.Icon;

		int gateNo = game.Director.UserSettings.Powerups.GetUpgradeGate(shopItem.PowerupType);
		slotBar.SlotBehaviour = null;
		slotBar2.SlotBehaviour = null;

		// Levels above six spill into the second bar, which is shown only then, with the first bar
		// drawn full.
		slotBar2.gameObject.SetActive(currentPoints > 6);

		if (slotBar2.gameObject.activeSelf)
		{
			slotBar2.SlotCount = 6;
		}
	
		if(currentPoints <= 6){
			// Bar progress is the level minus the levels of completed gates. For example, with
			// gateNo 0 and a new level of 4, the bar shows 3 slots, then 4 after the shake.
			slotBar.Progress = previousPoints - (gateNo * PowerupSettingsManager.POWERUP_LEVEL_PER_GATE);
			slotBar2.Progress = 0;
	
			// The glow and tick fire only for the slot at index Progress − 1, the last filled one.
			slotBar.SlotBehaviour = delegate(SlotProgressBarSlot slot, bool active, int index) {
				if (index == slotBar.Progress - 1)
				{
					glowParticle.transform.position = slot.transform.position + new Vector3(0, 0, -0.2f);
					glowParticle.Play();
	
					game.Director.Sounds.tutorialStepTick.Play();
				}
			};
	
			yield return FiberHelper.Wait(0.5f);
	
			yield return Shake(slotBar.transform, 0, 0.05f, 0.5f);
	
			slotBar.Progress = currentPoints - (gateNo * PowerupSettingsManager.POWERUP_LEVEL_PER_GATE);
		}
		else
		{
			slotBar.Progress = 6;
			slotBar2.Progress = previousPoints - (gateNo * PowerupSettingsManager.POWERUP_LEVEL_PER_GATE);
			
			slotBar2.SlotBehaviour = delegate(SlotProgressBarSlot slot, bool active, int index) {
				if (index == slotBar2.Progress - 1)
				{
					glowParticle.transform.position = slot.transform.position + new Vector3(0, 0, -0.2f);
					glowParticle.Play();
					
					game.Director.Sounds.tutorialStepTick.Play();
				}
			};
			
			yield return FiberHelper.Wait(0.5f);
			
			yield return Shake(slotBar2.transform, 0, 0.05f, 0.5f);
			
			slotBar2.Progress = currentPoints - (gateNo * PowerupSettingsManager.POWERUP_LEVEL_PER_GATE);
		}
		
		yield return FiberHelper.Wait(0.3f);
		
		slotBar.SlotBehaviour = null;

		confetti.Play();
	}

	public bool Finished
	{
		get { return finished; }
	}

	private void Clicked(UIEvent e)
	{
		// Clicks during the animation are ignored; the view finishes only after FlowLogic has run
		// to its end.
		if (flowFiber.IsTerminated)
		{
			finished = true;
			confetti.Stop();
		}
	}

}
