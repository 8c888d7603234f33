/*
 * Coin magnet powerup: Started ends any other active Magnet, attaches a pivot to the player's skin
 * root and creates a MagnetLogic with acceleration 15. Each frame Logic captures coins near the
 * pivot while time remains, then keeps pulling the captured ones after time runs out until all of
 * them are picked up. A fiber exit callback resets Coin.ParticleEffectEvery to 0.05.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public class Magnet : Powerup
{
	public Transform pivot;
	public ParticleSystem particleEffect;
	public GameObject abilityEffectPivot;

	private MagnetLogic magnet;

	public float range = 3.0f;

	protected override void Started()
	{
		// Ending earlier magnets first means only one magnet effect stays attached to the player.
		for (int i=0; i<player.ActivePowerups.Count; ++i)
		{
			Powerup powerup = player.ActivePowerups[i];
			
			if (powerup is Magnet) {
				powerup.End();
			}
		}
		
		pivot.parent = player.skinner.skin.rootTransform;
		pivot.localPosition = Vector3.zero;
		// Rotates the pivot 90 degrees about z relative to the skin root.
		pivot.localRotation = Quaternion.AngleAxis(90.0f, new Vector3(0, 0, 1));

		magnet = new MagnetLogic(game, range, 15);
		magnet.PickedUpCoin += HandlePickedUpCoin;

		particleEffect.Play();
		
		game.Director.Sounds.powerupMagnetCollect.Play();

		game.Director.GameEventManager.FireEvent(GameEventType.PickupMagnet);

		game.Session.NotifyPowerupPickedUp(PowerupType.Magnet, game);

		abilityEffectPivot.SetActive(game.IsSpecialAbilityActive(SpecialAbility.BoostMagnet));
	}

	void HandlePickedUpCoin ()
	{
		game.Director.GameEventManager.FireEvent(GameEventType.PickupCoinsWithMagnet);
	}

	protected override void Ended()
	{
		magnet.PickedUpCoin -= HandlePickedUpCoin;

		pivot.parent = transform;
		particleEffect.Stop();

		abilityEffectPivot.SetActive(false);
	}
	
	protected override IEnumerator Logic ()
	{
		yield return new Fiber.OnExit(() => 
		{                                                                           
			Coin.ParticleEffectEvery = 0.05f;
		});  
		
		float timer = game.Director.characterDatabase.GetPowerupValue(PowerupType.Magnet, game);

		// A positive superSkateMagnetTime replaces the database duration and is consumed, so it
		// applies to this magnet only.
		if (game.Player.superSkateMagnetTime > 0.0f)
		{
			timer = game.Player.superSkateMagnetTime;
			game.Player.superSkateMagnetTime = 0.0f;
		}
		
		while (true) 
		{
			Coin.ParticleEffectEvery = 4.35f;

			var attractPoint = pivot.position;
			
			// New coins are captured only while time remains; coins captured earlier keep being
			// pulled afterwards.
			if (timer > 0)
			{
				magnet.FindCoins(attractPoint);
			}

			// Magnetize returns true when no captured coin is still unpicked, including when none
			// were captured, so with no coins the loop ends on the first frame after the timer
			// goes negative.
			if (magnet.Magnetize(attractPoint) && timer < 0) 
			{
				break;
			}

			timer -= Time.deltaTime;
			
			yield return null;
		}
	}

	public override void SkateDistanceChanged(int delta)
	{
		game.Director.GameEventManager.FireEvent(GameEventType.SkateMetersWithMagnet, delta);
	}

	/// <summary>
	/// Both properties forward to the MagnetLogic, so they can be used only after Started has
	/// created it; the public range field is read once, at creation.
	/// </summary>
	public float Range 
	{
		get 
		{ 
			return magnet.Range;
		} 
		set 
		{
			magnet.Range = value;
		}
	}

	public float Acceleration 
	{
		get 
		{ 
			return magnet.Acceleration;
		} 
		set 
		{
			magnet.Acceleration = value;
		}
	}
} 
