/*
 * Offers a timed continue that the player can buy with a shop item. Show resets the state, fills
 * in the price and skip text, and starts a fiber that Update steps each frame. The fiber draws the
 * pie timer and runs a purchase once ContinueClicked has set the flag. On a bought item or an
 * expired timer it calls the callback with the result and marks the view finished. If time runs
 * out with a price factor of zero or less, a push view is shown instead, and its handler reports
 * None.
 */
using System;
using System.Collections;
using Fibers;
using UnityEngine;

public class ContinueView : View, IGameView
{
	private static float Duration = 3f;

	public UILabel priceLabel;

	public UIPieSprite timer;

	public UILabel timerLabel;

	public UILabel skipInstructions;

	public Instantiator2 currencyBar;

	private bool exit;

	private Game game;

	private Fiber fiber;

	private bool continueClicked;

	private float countDown;

	public enum ContinueType
	{
		None,
		HardCurrency,
		Free
	}

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		fiber = new Fiber(FiberBucket.Manual);
		currencyBar.DisableAutomaticInstanceCreation = true;
		currencyBar.GetInstanceAs<CurrencyBar>().Initialize(gameMenu.Game, gameMenu.Game.Director.UserSettings.Currency, gameMenu.OverlayViews, false);
		countDown = Duration;
	}

	public void Show(Action<ContinueType> callback, ShopItem priceItem)
	{
		exit = false;
		continueClicked = false;
		countDown = Duration;
		priceLabel.text = priceItem.GetFormattedPrice(null, null);
		if (currencyBar.GetInstanceAs<CurrencyBar>() != null)
		{
			currencyBar.GetInstanceAs<CurrencyBar>().ForceUpdate();
		}
		if (ControllerInputManager.Instance.IsJoystickPresent)
		{
			skipInstructions.text = NGUILocalization.Get("TAP_B_TO_SKIP");
			ControllerInputManager.Instance.RefreshGroups();
		}
		else
		{
			skipInstructions.text = NGUILocalization.Get("TAP_TO_SKIP");
		}
		fiber.Start(Logic(callback, priceItem));
	}

	private void Update()
	{
		if (fiber != null)
		{
			fiber.Step();
		}
	}

	private IEnumerator Logic(Action<ContinueType> callback, ShopItem priceItem)
	{
		ContinueType result = ContinueType.None;
		while (true)
		{
			timer.DeltaAngle = Mathf.Lerp(0f, 360f, 1f - Mathf.Clamp01(countDown / Duration));
			if (continueClicked)
			{
				bool purchaseDone = false;
				// The purchase reports back through this delegate, which reuses continueClicked to
				// hold the outcome, so a failed purchase clears it and the countdown goes on.
				FiberCtrl.Pool.Run(priceItem.Purchase(game, delegate(bool obj)
				{
					continueClicked = obj;
					purchaseDone = true;
				}), false);
				while (!purchaseDone)
				{
					yield return null;
				}
				if (continueClicked)
				{
					result = ContinueType.HardCurrency;
					break;
				}
			}
			if (countDown <= 0f)
			{
				countDown = 0f;
				// A positive price factor ends the loop with the result still None.
				int continuefacter = game.GetGameState<GameStatePlaying>(Game.State.Playing).ContinuePriceFactor;
				if (continuefacter > 0)
				{
					break;
				}
				int iExitCode = -1;
				FiberCtrl.Pool.Run(game.Director.ShowGamePushView(GamePushView.PushWindow.openContinueView, delegate(int exitCode)
				{
					iExitCode = exitCode;
					result = ContinueType.None;
					callback.Invoke(result);
					exit = true;
				}), false);
				// If the push view's handler already ran during Run, it has already reported the
				// result, so the fiber stops at once.
				if (iExitCode >= 0)
				{
					yield break;
				}
				// After the push view closes the offer ends, since the handler has then already
				// run.
				while (iExitCode == -1)
				{
					yield return null;
				}
				yield break;
			}
			countDown -= Time.deltaTime;
			timerLabel.text = Mathf.CeilToInt(countDown).ToString();
			yield return null;
		}
		callback.Invoke(result);
		exit = true;
		yield break;
	}

	private void ContinueClicked(UIEvent e)
	{
		continueClicked = true;
	}

	private void CancelClicked(UIEvent e)
	{
	}

	public bool Finished
	{
		get
		{
			if (exit)
			{
				// Reading Finished after exit resets the countdown for the next Show.
				countDown = Duration;
			}
			return exit;
		}
	}

	public float NormalizedTime
	{
		get
		{
			return 1f - Mathf.Clamp01(countDown / Duration);
		}
	}
}
