/*
 * Shows one powerup's value for a board as a slotted progress bar and a label; Initialize must run
 * before UpdateLevel, which uses the database and the range it caches.
 */
using UnityEngine;

public class MainMenuBoardsPowerupLevel : MonoBehaviour
{
	public PowerupType powerupType;
	public SlotProgressBar progressBar;
	public UILabel valueLabel;

	private BoardDatabase database;
	
	private Vector2 minMax;

    /// <summary>
    /// Extra slot added to every count, so a value at the database minimum still fills one slot.
    /// </summary>
    static int greenAmount =1;
	
	public void Initialize(GameMenu gameMenu)
	{
		database = gameMenu.Game.Director.boardDatabase;
		
		minMax = database.GetMinMaxPowerupValue(powerupType);

		float delta = database.GetDeltaValue(powerupType);
		
		
		// Slots span the database's whole range: min 2, max 5 and delta 0.5 give 6 steps plus 1,
		// so 7 slots.
		progressBar.SlotsAcross = Mathf.RoundToInt((minMax.y - minMax.x) / delta) + greenAmount;
	}
	
	public void UpdateLevel(Board board, BoardDefinition boardDefinition)
	{
		float delta = database.GetDeltaValue(powerupType);

		float max = boardDefinition.GetPowerupValue(powerupType, database, 24);

		int maxLevel = Mathf.RoundToInt((max - minMax.x) / delta);
		
		
		float value = boardDefinition.GetPowerupValue(powerupType, database, board == null ? 0 : board.Level);
		
		progressBar.SlotCount = maxLevel + greenAmount;
		progressBar.Progress = Mathf.RoundToInt((value - minMax.x) / delta) + greenAmount;
		
		valueLabel.text = string.Format("{0}S", value.ToString("0.0"));
	}
}
