using System.Collections;
using UnityEngine;

/// <summary>
/// The boost choice before a run: one button per boost. A click on a boost in stock turns it on or
/// off for the run; a click on one out of stock buys it from the shop.
/// </summary>
public class BoostMenu : MonoBehaviour
{
	[System.Serializable]
	public class BoostButton
	{
		public ShopItemType type;
		public UIButtonSimple button;
		public UILabel amountLabel;
		public GameObject activatedMark;
	}

	public BoostButton[] buttons;
	public Instantiator2 currencyBar;

	private GameMenu gameMenu;
	private bool buying;

	public void Initialize(GameMenu gameMenu)
	{
		this.gameMenu = gameMenu;
		currencyBar.DisableAutomaticInstanceCreation = true;
		currencyBar.GetInstanceAs<CurrencyBar>().Initialize(gameMenu.Game, gameMenu.Game.Director.UserSettings.Currency, gameMenu.OverlayViews, false);

		if (buttons == null)
		{
			return;
		}
		foreach (BoostButton b in buttons)
		{
			if (b != null && b.button != null)
			{
				b.button.receiver = gameObject;
				b.button.methodName = "BoostClicked";
				b.button.payload = b.type;
			}
		}
	}

	public void UpdateButtons()
	{
		if (buttons == null || gameMenu == null)
		{
			return;
		}
		foreach (BoostButton b in buttons)
		{
			if (b == null)
			{
				continue;
			}
			Boost boost = FindBoost(b.type);
			int amount = boost != null ? boost.Amount : 0;
			if (b.amountLabel != null)
			{
				b.amountLabel.text = Language.FormatNumber(amount);
			}
			if (b.activatedMark != null)
			{
				b.activatedMark.SetActive(boost != null && boost.IsActivated && amount > 0);
			}
		}
	}

	/// <summary>
	/// Creates the currency bar before the view shows, so it does not pop in.
	/// </summary>
	public void PreWarm()
	{
		if (currencyBar != null)
		{
			currencyBar.GetInstance();
		}
	}

	void BoostClicked(UIEvent e)
	{
		if (buying || !(e.payload is ShopItemType))
		{
			return;
		}
		ShopItemType type = (ShopItemType)e.payload;
		Boost boost = FindBoost(type);
		if (boost != null && boost.Amount > 0)
		{
			boost.IsActivated = !boost.IsActivated;
			gameMenu.Game.SaveUserSettings();
			UpdateButtons();
		}
		else
		{
			FiberCtrl.Pool.Run(Buy(type), false);
		}
	}

	IEnumerator Buy(ShopItemType type)
	{
		ShopItem item = gameMenu.Game.Director.ConfigurationManager.Config.FindShopItem(type);
		if (item == null)
		{
			yield break;
		}

		buying = true;
		yield return item.Purchase(gameMenu.Game);
		buying = false;

		Boost boost = FindBoost(type);
		if (boost != null && boost.Amount > 0)
		{
			boost.IsActivated = true;
		}
		UpdateButtons();
	}

	Boost FindBoost(ShopItemType type)
	{
		foreach (Boost boost in gameMenu.Game.Director.UserSettings.Boosts.Entities)
		{
			if (boost.Definition != null && boost.Definition.shopItemType == type)
			{
				return boost;
			}
		}
		return null;
	}
}
