/*
 * Pulls coins towards a point: FindCoins captures spawned coins within range in the x-y plane, and
 * Magnetize or InterpolateCoins then move every captured coin each frame and report whether all
 * have been picked up. Captured coins are keyed by element and dropped when the element's
 * SpawnFrameID changes after capture. PickedUpCoin is raised once per captured coin when it
 * becomes picked up.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagnetLogic
{
	private class MagnetizedCoin
	{
		public Coin Coin;
		public float Speed;
		/// <summary>
		/// The element's SpawnFrameID at capture; a mismatch later means the entry is stale and
		/// ValidateCoins removes it.
		/// </summary>
		public int sessionID;
		public bool pickedup;
		public Vector3 position;
		public float interpolation;
	}

	Game game;

	Dictionary<GameElementTraits, MagnetizedCoin> magnetizedCoins;

	float range;
	/// <summary>
	/// Cached square of range so distance checks avoid a square root; the Range setter keeps both
	/// in step.
	/// </summary>
	float rangeSquared;

	float acceleration;

	public System.Action PickedUpCoin;

	List<GameElementTraits> invalidElements;

	public MagnetLogic(Game game, float range, float acceleration)
	{
		this.game = game;

		magnetizedCoins = new Dictionary<GameElementTraits, MagnetizedCoin>();

		Range = range;
		this.acceleration = acceleration;
		invalidElements = new List<GameElementTraits>();
	}

	public float Range 
	{
		get 
		{ 
			return range;
		} 
		set 
		{
			range = value;
			rangeSquared = range * range;
		}
	}

	public float Acceleration 
	{
		get 
		{ 
			return acceleration;
		} 
		set 
		{
			acceleration = value;
		}
	}

	public void FindCoins(Vector3 attractPoint)
	{
		var elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;

		for (int i=0; i<elements.size; ++i)
		{
			var elem = elements[i];
			
			if (magnetizedCoins.ContainsKey(elem))
				continue;
			
			Coin coin = elem as Coin;
			if (coin == null)
				continue;
			
			// z is zeroed so only x-y distance counts; with range 3, a coin 2 units right and 2 up
			// has sqMag 8 < 9 and is captured.
			Vector3 dir = elem.transform.position - attractPoint;
			dir.z = 0;
			float sqMag = dir.sqrMagnitude;
			
			if (sqMag < rangeSquared)
			{				
				magnetizedCoins.Add(elem, new MagnetizedCoin { 
					Coin = coin, 
					sessionID = elem.SpawnFrameID, 
					position = coin.transform.position 
				});				
			}
		}
	}

	/// <summary>
	/// Stale keys are gathered first and removed afterwards, because removing from a Dictionary
	/// during its foreach would throw.
	/// </summary>
	void ValidateCoins()
	{
		foreach(var kv in magnetizedCoins)
		{
			if (kv.Key.SpawnFrameID != kv.Value.sessionID)
			{
				invalidElements.Add(kv.Key);
			}
		}

		for (int i=0; i<invalidElements.Count; ++i)
		{
			var elem = invalidElements[i];
			magnetizedCoins.Remove(elem);
		}

		invalidElements.Clear();
	}
		                                                                             
	public bool Magnetize(Vector3 attractPoint, float maxCoinSpeed = 80)
	{
		ValidateCoins();

		bool allPickedup = true;
		
		foreach(var kv in magnetizedCoins)
		{
			var elem = kv.Key;
			var coin = kv.Value;
			
			Vector3 dir = attractPoint - elem.transform.position;
			dir.Normalize();

			// Speed grows by acceleration per second and is clamped to maxCoinSpeed before moving;
			// with acceleration 15 a coin reaches the default cap of 80 after about 5.3 s.
			kv.Value.Speed += Time.deltaTime * acceleration;

			// The pickedup flag makes PickedUpCoin fire once per captured coin, though picked-up
			// coins stay in the dictionary.
			if (!coin.pickedup && coin.Coin.IsPickedUp)
			{
				coin.pickedup = true;

				if (PickedUpCoin != null)
				{
					PickedUpCoin();
				}
			}

			if (!coin.Coin.IsPickedUp) 
			{
				allPickedup = false;
			}

			if ( coin.Speed > maxCoinSpeed )
			{
				coin.Speed = maxCoinSpeed;
			}

			elem.transform.position += dir * coin.Speed * Time.deltaTime;
		}

		return allPickedup;
	}
	
	public void CollectAllInRange()
	{
		ValidateCoins();

		foreach(var coin in magnetizedCoins)
		{
			// Picks up every captured coin and empties the dictionary, so no PickedUpCoin events
			// are raised for them.
			coin.Value.Coin.Pickup(true);
		}

		magnetizedCoins.Clear();
	}

	public bool InterpolateCoins(Vector3 attractPoint, float speed)
	{
		ValidateCoins();
		
		bool allPickedup = true;

		foreach(var kv in magnetizedCoins)
		{
			var elem = kv.Key;
			var coin = kv.Value;

			if (!coin.pickedup && coin.Coin.IsPickedUp)
			{
				coin.pickedup = true;

				if (PickedUpCoin != null)
				{
					PickedUpCoin();
				}
			}
			
			if (!coin.Coin.IsPickedUp) 
			{
				allPickedup = false;
			}

			// Moves each coin from its capture position; with speed 2 the coin arrives after 0.5 s
			// and stays there.
			coin.interpolation += Time.deltaTime * speed;
			if (coin.interpolation > 1.0f)
			{
				coin.interpolation = 1.0f;
			}
			
			elem.transform.position = Vector3.Lerp(coin.position, attractPoint, coin.interpolation);
		}

		return allPickedup;
	}
}
