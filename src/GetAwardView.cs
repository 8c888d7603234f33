using UnityEngine;

/// <summary>
/// The tutorial's reward: shields for finishing it. Claiming grants them once (remembered in the
/// prefs) and shows the use-shield button of the in-game view.
/// </summary>
public class GetAwardView : View, IGameView
{
	public const string PREFS_AWARD_RECEIVED = "GetTutorialShieldAward";

	public int shieldAmount = 1;

	private Game game;
	private bool finished;

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
	}

	public bool Finished
	{
		get { return finished; }
	}

	public void Show()
	{
		finished = false;
		ControllerInputManager.Instance.RefreshGroups();
	}

	void GetClicked(UIEvent e)
	{
		if (finished)
		{
			return;
		}
		finished = true;

		if (PlayerPrefs.GetInt(PREFS_AWARD_RECEIVED, 0) == 0)
		{
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Shield, shieldAmount);
			game.SaveUserSettings();
			PlayerPrefs.SetInt(PREFS_AWARD_RECEIVED, 1);
			PlayerPrefs.Save();
		}

		InGameView inGameView = game.GameMenu.GetView<InGameView>();
		if (inGameView != null)
		{
			inGameView.showUseShieldButton();
		}
	}

	void CloseClicked(UIEvent e)
	{
		GetClicked(e);
	}
}
