/*
 * Sets up the buy or upgrade button under the board carousel. For a locked board (no Board
 * instance) it picks one price display: in-app, bucks, coins or token. It pulses a buy, token or
 * login control through a fiber and shows the level-0 upgrade price on the greyed-out button. For
 * an owned board it shows the next upgrade's price and bonus, or the maxed-out state. Clicks are
 * forwarded as events, and the token button opens an info overlay.
 */
using UnityEngine;
using System.Collections;
using System;

public class MainMenuBoardsUpgradeButton : MonoBehaviour {
	public GameObject BuyPivot;
	public GameObject UpgradePivot;
	public GameObject InAppPivot;
	public GameObject GreyedOutButton;
	public UILabel upgradePriceLabel;
	public UILabel buyCoinsPriceLabel;
	public UILabel buyBucksPriceLabel;
	public UILabel inAppPriceLabel;
	public UILabel bonusToGetLabel;
	public GameObject bonusToGetPivot;
	public UILabel bonusToGetSubtitle;
	public GameObject bucksPivot;
	public GameObject coinsPivot;
	public UILabel greyedOutPriceLabel;
	public GameObject loginButton;
	public GameObject salePivot;
	public UILabel salePriceLabel;
	public UILabel salePercentageOffLabel;
	public GameObject maxedOutPivot;
	public GameObject tokenPivot;
	public UISprite tokenIcon;
	public UILabel tokenAmount;
	public Transform whatYouGetPos1;
	public Transform whatYouGetPos2;

	public GameObject salePivotNonIAP;
	public UILabel salePriceLabelNonIAP;
	public UILabel saleOldPriceNonIAP;
	public GameObject saleCoinIconNonIAP;
	public GameObject saleBucksIconNonIAP;

	public GameObject limitFlag;

	BoardDatabase database;
	Fibers.Fiber animateBuyButtonFiber;

	Game game;

	/// <summary>
	/// Blocks opening a second token info view until the first one's close callback clears it.
	/// </summary>
	bool tokenInfoShown;

	public event Action<MainMenuBoardsUpgradeButton> UpgradeClicked;
	public event Action<MainMenuBoardsUpgradeButton> BuyClicked;
	
	public void Initialize(GameMenu gameMenu) {
		game = gameMenu.Game;
		BuyPivot.SetActive (false);
		UpgradePivot.SetActive (false);
		this.database = gameMenu.Game.Director.boardDatabase;
	}

	public void UpdateBoard(Board board, BoardDefinition boardDefinition) {
		bool isLocked = board == null;
		UpgradePivot.SetActive (!isLocked);
		GreyedOutButton.SetActive (isLocked);
		maxedOutPivot.SetActive (!isLocked);
		tokenPivot.SetActive (false);
		limitFlag.SetActive (false);

		// Reset on every call because the token branch moves the bonus pivot to the second
		// position.
		bonusToGetPivot.transform.localPosition = whatYouGetPos1.localPosition;
		if (isLocked) {
			bonusToGetPivot.SetActive (true);
			bonusToGetLabel.text = string.Format ("+{0}%", Language.FormatNumber((int)boardDefinition.startingValue));
			loginButton.SetActive (false);
			BuyPivot.SetActive (false);
			// The old pulse is terminated before a new one starts, so its exit action restores the
			// button's original scale.
			if (animateBuyButtonFiber != null) {
				animateBuyButtonFiber.Terminate ();
			}
			GameObject toAnimate = null;
			// Prioritize in-app purchses
			InAppProductTactileInfo tacInfo = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(boardDefinition.PartialIAPIdentifier);

			// In-app info or any positive price pulses the buy pivot. Otherwise a token ID pulses
			// the token pivot, and failing both the login button is pulsed.
			if (boardDefinition.Price.BucksPrice > 0 || boardDefinition.Price.CoinPrice > 0 || tacInfo != null) {
				toAnimate = BuyPivot;
			} else if (!string.IsNullOrEmpty(boardDefinition.TokenID)) {
				toAnimate = tokenPivot;
			} else {
				toAnimate = loginButton;
			}
			animateBuyButtonFiber = new Fibers.Fiber (AnimateBuyButton(toAnimate));

			salePivot.SetActive (false);
			salePivotNonIAP.SetActive (false);

			if (tacInfo != null) {
				bucksPivot.SetActive (false);
				coinsPivot.SetActive (false);
				InAppPivot.SetActive (true);
				limitFlag.SetActive (true);

				// Prefers the store's localized price and falls back to the configured one when
				// the store has no product for the identifier.
				InAppProduct inAppProduct = game.Director.InAppPurchaseManager.GetProductForIdentifier (tacInfo.FullIdentifier);
				if (inAppProduct != null) {
					inAppPriceLabel.text = inAppProduct.FormattedPrice;
				} else {
					inAppPriceLabel.text = tacInfo.FormattedPrice;
				}

				salePivot.SetActive (tacInfo.OnSale != null);
				if (tacInfo.OnSale != null) {
					salePriceLabel.text = inAppPriceLabel.text;
					salePercentageOffLabel.text = string.Format ("-{0}%", tacInfo.OnSale.PercentageOff);
				}

			} else if (boardDefinition.Price.BucksPrice > 0) {
				bucksPivot.SetActive (true);
				coinsPivot.SetActive (false);
				InAppPivot.SetActive (false);

				buyBucksPriceLabel.text = Language.FormatNumber (boardDefinition.Price.BucksPrice);
				if (boardDefinition.Price.IsOnSale) {
					salePivotNonIAP.SetActive (true);
					salePriceLabelNonIAP.text = buyBucksPriceLabel.text;
					saleOldPriceNonIAP.text = Language.FormatNumber(boardDefinition.Price.NormalBucksPrice);

					saleCoinIconNonIAP.SetActive (false);
					saleBucksIconNonIAP.SetActive (true);
				}
			} else if (boardDefinition.Price.CoinPrice > 0) {
				coinsPivot.SetActive (true);
				bucksPivot.SetActive (false);
				InAppPivot.SetActive (false);

				buyCoinsPriceLabel.text = boardDefinition.Price.CoinPrice.FormatNumber(true);
				if (boardDefinition.Price.IsOnSale) {
					salePivotNonIAP.SetActive (true);
					salePriceLabelNonIAP.text = buyCoinsPriceLabel.text;
					saleOldPriceNonIAP.text = boardDefinition.Price.NormalCoinPrice.FormatNumber (true);

					saleCoinIconNonIAP.SetActive (true);
					saleBucksIconNonIAP.SetActive (false);
				}
			} else if (!string.IsNullOrEmpty(boardDefinition.TokenID)) {
				coinsPivot.SetActive (false);
				bucksPivot.SetActive (false);
				InAppPivot.SetActive (false);
				TokenDefinition tokenDef = game.Director.UserSettings.Tokens.GetTokenDefinition(boardDefinition.TokenID);
				// An unknown token ID leaves the token pivot hidden and the bonus pivot in its
				// first position.
				tokenPivot.SetActive(tokenDef != null);
				if (tokenDef != null) {
					tokenIcon.spriteName = tokenDef.Icon;
					tokenIcon.MakePixelPerfect();
					tokenAmount.text = string.Format("{0}/{1}", game.Director.UserSettings.Tokens.GetTokenLevel(boardDefinition.TokenID), tokenDef.Amount);
					bonusToGetPivot.transform.localPosition = whatYouGetPos2.localPosition;
				}
			}

			// is also unlocked, so this should be set to the default button so the greyed out button can be swapped for it
			int upgradePrice = database.GetUpgradePrice (boardDefinition.rarity, 0);
			greyedOutPriceLabel.text = upgradePrice.FormatNumber(true);
		} else {
			BuyPivot.SetActive (false);
			loginButton.SetActive (false);
			// The bonus is the gain from the next level, truncated to an int; for example 15.5 -
			// 12.0 = 3.5 shows "+3%".
			float upgradeModifier = boardDefinition.GetModifierValue (game, board.Level+1);
			float normalModifier = boardDefinition.GetModifierValue(game, board.Level);
			bonusToGetLabel.text = string.Format("+{0}%", Language.FormatNumber((int)(upgradeModifier - normalModifier)));
			// The format is filled with an empty argument and trimmed, leaving only the template's
			// fixed words.
			bonusToGetSubtitle.text = string.Format(Language.Get("BOARDS_BONUS"), string.Empty).Trim();

			if (animateBuyButtonFiber != null) {
				animateBuyButtonFiber.Terminate ();
			}

			int upgradePrice = database.GetUpgradePrice (boardDefinition.rarity, board.Level);
			// A price of zero or less is taken as no further level: the upgrade pivot and bonus
			// are hidden, and maxed-out is shown.
			if (upgradePrice > 0) {
				upgradePriceLabel.text = upgradePrice.FormatNumber (upgradePrice % 1000 == 0);
			} else {
				UpgradePivot.SetActive (false);
			}

			bonusToGetPivot.SetActive (upgradePrice > 0);
			maxedOutPivot.SetActive (!UpgradePivot.activeSelf);
		}
	}

	IEnumerator AnimateBuyButton(GameObject button) {
		button.SetActive (true);
		// The starting scale is captured so the exit action can restore it even if the pulse is
		// cut short.
		Vector3 buyButtonSize = button.transform.localScale;
		yield return new Fibers.Fiber.OnExit(() => {
			button.transform.localScale = buyButtonSize;
		});
		// Grows the button by 0.1 on each axis over 0.1 s, then shrinks it back over another 0.1
		// s.
		yield return FiberAnimations.ScaleTransform (button.transform, buyButtonSize, buyButtonSize + Vector3.one * 0.1f, AnimationCurve.Linear (0, 0, 1, 1), 0.1f);
		yield return FiberAnimations.ScaleTransform (button.transform, buyButtonSize + Vector3.one * 0.1f, buyButtonSize, AnimationCurve.Linear (0, 0, 1, 1), 0.1f);
	}

	void Upgrade(UIEvent e) {
		if (UpgradeClicked != null)
			UpgradeClicked (this);
	}
	
	void Buy(UIEvent e) {
		if (BuyClicked != null)
			BuyClicked (this);
	}

	void TokenButtonClicked(UIEvent e) {
		if (tokenInfoShown) {
			return;
		}
		tokenInfoShown = true;
		game.GameMenu.OverlayViews.PushView<TokenInfoView> ().Show (() => tokenInfoShown = false);
	}
}
