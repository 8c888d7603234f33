/*
 * Holds a powerup type, progress bar and value label for a character's powerup level, but
 * Initialize and UpdateLevel do nothing and GetPoints returns 0.
 */
using UnityEngine;

public class MainMenuCharacterPowerupLevel : MonoBehaviour {
	
	public PowerupType powerupType;

	CharacterDatabase database;

	public SlotProgressBar progressBar;
	public UILabel valueLabel;

	int min;
	int max;

	public void Initialize(GameMenu gameMenu) {
	}

	public void UpdateLevel(CharacterDefinition characterDefinition, int level) {
	}

	public int GetPoints (CharacterDefinition characterDefinition, int level) {
		return 0;
	}
}
