/*
 * Drives one powerup icon in the powerup row. Initialize shows only the pivot whose Name matches
 * powerupName, ignoring case, and builds a manual fiber that runs Movement. The owner calls Step
 * every frame and destroys the icon once Step returns false. Movement slides the icon into place
 * over 0.3 s with the inactive background. It then runs either a timed phase that ends with
 * blinking, or a phase that polls a handler.
 */
using System;
using System.Collections;
using UnityEngine;

public class InGamePowerupIcon : MonoBehaviour 
{
	[Serializable]
	public class Pivot
	{
		public string Name;
		public GameObject pivot;
	}
	public Pivot[] pivots;
	public UIContainer size;
	public GameObject activeBackground;
	public GameObject inactiveBackground;
	public UIFilledSprite filledSprite;
	
	private Fibers.Fiber fiber;
	private Game game;
	
	/// <summary>
	/// The handler's return value steers Movement: 0 keeps the icon waiting inactive, 1 keeps it
	/// active, and any other value ends it.
	/// </summary>
	public delegate int PowerupFinishedHandler(InGamePowerupIcon icon);
		
	public void Initialize(Game game, string powerupName, float timer, Vector3 sourcePosition, Vector3 destPosition, PowerupFinishedHandler finishedHandler)
	{
		this.game = game;
		
		for (int i = 0; i < pivots.Length; i++)
		{
			// Each pivot is toggled, so pivots with a non-matching name are turned off and several
			// pivots sharing the name all turn on.
			pivots[i].pivot.SetActive(pivots[i].Name.Equals(powerupName, StringComparison.OrdinalIgnoreCase));
		}

		this.fiber = new Fibers.Fiber(Movement(sourcePosition, destPosition, timer, finishedHandler), Fibers.FiberBucket.Manual);
	}
	
	public bool Step()
	{
		if(this.fiber == null)
		{
			return false;
		}
		
		// The sine term maps to 0..1, so the scale swings between 0.9 and 1.1 with a period of
		// about 0.63 s.
		if (activeBackground.activeSelf)
		{
			// do a little bounce in size when the powerup is active.
			
			this.transform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1.1f, 0.5f + 0.5f * Mathf.Sin(Time.time * 10));	
		}
		
		// The owner treats a false result as the icon being finished.
		return this.fiber.Step();
	}		
		
	private IEnumerator Wait(float duration)
	{
		// Frames spent paused do not count down the duration.
		while(duration > 0f)
		{
			if(this.game.Paused == false)
			{
				duration -= Time.deltaTime;			
			}
			yield return null;
		}
	}
	
	private IEnumerator Movement(Vector3 sourcePosition, Vector3 destPosition, float timer, PowerupFinishedHandler finishedHandler)
	{		
		this.activeBackground.SetActive(false);
		this.inactiveBackground.SetActive(true);

		yield return FiberAnimations.MoveTransform
		(
			this.transform,
			sourcePosition, 
			destPosition, 
			AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
			0.3f
		);

		if(finishedHandler == null)
		{		
			// activate
			this.activeBackground.SetActive(true);
			this.inactiveBackground.SetActive(false);
			
			// wait for main phase
			yield return Wait(Mathf.Max(0f, timer * 0.75f - 0.3f));
		
			// blink during the last 25 percent
			var t = timer * 0.25f;
			while (t > 0f)
			{
				if (this.game.Paused == false)
				{
					t -= Time.deltaTime;	
				}

				// The icon is visible while the remainder of t mod 0.25 is above 0.125, which
				// gives four blinks per second. For example, t = 2.4 leaves 0.15 and the icon
				// shows, while t = 2.3 leaves 0.05 and it hides.
				this.gameObject.SetActive(((t % 0.25) > (0.25 / 2)));
				yield return 0;
			}
		}
		else
		{
			// wait for start
			while(finishedHandler(this) == 0)
			{
				yield return null;
			}

			// activate
			this.activeBackground.SetActive(true);
			this.inactiveBackground.SetActive(false);

			// wait for main phase
			while(finishedHandler(this) == 1)
			{
				yield return null;
			}
		}
	}
}
