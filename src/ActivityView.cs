/*
 * Stores the game and passes it to the tab and the button clone during Initialize; Show does
 * nothing.
 */
using UnityEngine;

public class ActivityView : MonoBehaviour
{
	private Game game;

	public ActivityTab tab;

	public ActivityButtonClone buttonClone;

	public UIScrollableHorizontalPanelBase scrollPanel;

	public void Initialize(Game game)
	{
		this.game = game;
		tab.Initialize(game);
		buttonClone.Initialize(game);
	}

	public void Show(Game game)
	{
	}
}
