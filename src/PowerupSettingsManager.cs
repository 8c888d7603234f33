/*
 * Tracks each powerup's upgrade level, keyed by its PowerupType name, plus a first-in-first-out
 * queue of guaranteed pickups stored as ints. Both are serialized. Levels run from 0, which means
 * locked, up to MAX_POWERUP_LEVEL 12, in gates of 6 levels. Upgrading adds one level and queues a
 * guaranteed pickup of that type. Callers read the head of the queue with TryGetGuaranteedPickup
 * and drop it with RemoveGuaranteedPickup. The scanning methods cast the integers from 0 up to the
 * enum's name count to PowerupType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerupSettingsManager
{
	public const int MAX_POWERUP_LEVEL = 12;
	public const int POWERUP_LEVEL_PER_GATE = 6;
	
	public PowerupSettingsManager()
	{
		powerupLevels = new Dictionary<string, int>();
		queueOfGuaranteedPickups = new List<int>();
		// GetPowerupLevel indexes this array by the powerup's int value to get its dictionary key.
		powerupTypeToString = Enum.GetNames(typeof(PowerupType));
	}
	
	private string[] powerupTypeToString;

	[JsonSerializable("powerups", JsonOption.Container, typeof(int))]
	private Dictionary<string, int> powerupLevels { get; set; }
	
	[JsonSerializable("guaranteed", JsonOption.Container, typeof(int))]
	private List<int> queueOfGuaranteedPickups { get; set; }

	public bool TryGetGuaranteedPickup(out PowerupType result) {
		// Cloud is only a placeholder; the bool result says whether the queue had anything.
		result = PowerupType.Cloud;
		if (queueOfGuaranteedPickups.Count > 0) {
			result = (PowerupType)queueOfGuaranteedPickups[0];
			return true;
		}
		return false;
	}

	public void AddGuaranteedPickup(PowerupType type) {
		queueOfGuaranteedPickups.Add((int)type);
	}

	public void RemoveGuaranteedPickup(PowerupType type) {
		// Removes the head only when it matches type; any other call leaves the queue unchanged.
		if (queueOfGuaranteedPickups.Count > 0 && queueOfGuaranteedPickups[0] == (int)type) {
			queueOfGuaranteedPickups.RemoveAt(0);
		}
	}

	/// <summary>
	/// A read of a missing key inserts 0, so reading a level can also add an entry to the saved
	/// dictionary.
	/// </summary>
	public int GetPowerupLevel(PowerupType type) {
		var key = powerupTypeToString[(int)type];
		if (!powerupLevels.ContainsKey(key)) {
			powerupLevels[key] = 0;
		}
		return powerupLevels[key];
	}
	
	public void UpgradePowerup(PowerupType type) {
		var key = powerupTypeToString[(int)type];
		// Reads through GetPowerupLevel, so a key that does not exist
		// yet starts at 0.
		powerupLevels[key] = GetPowerupLevel(type) + 1;
		AddGuaranteedPickup(type);
	}
	
	public bool CanUpgradePowerup(PowerupType type) {
		var level = GetPowerupLevel(type);
		return level< MAX_POWERUP_LEVEL;
	}

	public int GetUpgradeGate(PowerupType type) {
		var level = GetPowerupLevel(type);
		// Level 1 to 6 gives gate 0, level 7 to 12 gives gate 1, and level 0 gives floor(-1/6) =
		// -1.
		return Mathf.FloorToInt((level - 1) / (float)POWERUP_LEVEL_PER_GATE);
	}
	
	public bool IsPowerupUpgradeLockedByGate(PowerupType powerupType) {
		var level = GetPowerupLevel(powerupType);
		if (level <= 0) { // Locked, but can't be unlokced by a gate.
			return false;
		}
		if (level >= MAX_POWERUP_LEVEL) {// Maxed out, no gate to pass.
			return false;
		}
		// With a maximum of 12, only level 6 is held by a gate here; level 12 was already handled
		// above.
		return (level % POWERUP_LEVEL_PER_GATE) == 0;
	}

	public bool IsAnyPowerupsLocked() {
		var length = Enum.GetNames(typeof(PowerupType)).Length;
		for (int i = 0; i < length; i++) {
			var type = (PowerupType)i;
			if (GetPowerupLevel(type) <= 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first type, in enum order, that is below the maximum. If none is found,
	/// currentLevel stays -1 and type is left at the last type checked.
	/// </summary>
	public bool TryFindUpgradablePowerup(out PowerupType type, out int currentLevel) {
		currentLevel = -1; 
		type = PowerupType.Cloud;
		var length = Enum.GetNames(typeof(PowerupType)).Length;
		for (int i = 0; i < length; i++) {
			type = (PowerupType)i;
			if (CanUpgradePowerup(type)) {
				currentLevel = GetPowerupLevel(type);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True as soon as any one type has reached MAX_POWERUP_LEVEL.
	/// </summary>
	public bool IsAnyPowerupsMaxedOut() {
		var length = Enum.GetNames(typeof(PowerupType)).Length;
		for (int i = 0; i < length; i++) {
			var type = (PowerupType)i;
			if (!CanUpgradePowerup(type)) {
				return true;
			}
		}
		return false;
	}
}
