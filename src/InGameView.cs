/*
 * Drives the in-game HUD for the Game taken from the menu passed to Initialize, which must run
 * before Begin because Begin uses the score fiber and string builder it creates. Begin hooks the
 * current session's streak and grind events. Each frame Update refreshes the shield count,
 * distance, live grind bonus and developer module label, and steps the score fiber. Warnings spawn
 * pooled InGameViewWarningSign objects pinned to the right screen edge. The shield button spends a
 * stored shield or pauses the game to offer a purchase, then runs a cooldown that detaches the
 * button's receiver until it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fibers;

public class InGameView : View, IGameView
{
	public UILabel scoreLabel;
	public UILabel distanceLabel;
	public UILabel shieldCount;
	public InGameBonusWidget streakBonus;
	public InGameBonusWidget grindBonus;
	public InGameBonusWidget coinBonus;
	public InGameSuperSkateWord superSkateWord;
	public GameObject warningSign;

	public UILabel moduleInfo;
	
	public InGameTutorial tutorial;

	public GameObject distancePivot;

	public Transform pauseButton;
	public InGamePowerupIcons powerupIcons;
	public InGameMessages messages;

	public GamePrefabPool warningSignPool;

	private StringBuilder streakStringBuilder;
	
	/// <summary>
	/// Cooldown length in seconds; showShieldCD drains the fill from 1 to 0 over this span.
	/// </summary>
	public float useShieldCDTime = 30;

	public GameObject useShieldButton;

	public UIFilledSprite useShieldCD;

	private Game game;
	private int lastScore;
	private int lastDistance;
	private GameMenu gameMenu;
	private Fiber scoreFiber;
	private Module lastModule;
	private int lastShieldCount;
	/// <summary>
	/// Capacity and maximum capacity are both 64, so an append past 64 characters throws. Distance
	/// and score formatting share this buffer, clearing it before each use.
	/// </summary>
	private StringBuilder sbCache = new StringBuilder(64, 64);

	public void showUseShieldButton()
	{
		useShieldButton.gameObject.SetActive(true);
	}

	protected override void Start()
	{
		base.Start();
		// -1 differs from any non-negative display value, so the first comparison always counts as
		// a change.
		lastDistance = -1;
		lastScore = -1;
		useShieldButton.gameObject.SetActive(false);
		// game stays null until Initialize runs, and in that case the button stays hidden here.
		if (game != null && !game.Director.UserSettings.TutorialActive)
		{
			showUseShieldButton();
		}	
		// Default values for the static jet tuning fields that the debug buttons below adjust.
		jetSpeed = 2f;
		jetTime = 8f;
		isJetShock = false;
	}

	void Update()
	{
		if (game == null)
		{
			return;
		}

		// Polled every frame, but the label is rewritten only when the count changes, e.g. from 3
		// to 2 it becomes "x2".
		int currentShieldCount = game.Director.UserSettings.purchaseRecords.getShopItemCount(ShopItemType.ShieldOnce);
		if(lastShieldCount != currentShieldCount){
			shieldCount.text = "x"+currentShieldCount.ToString();
			lastShieldCount = currentShieldCount;
		}

		// The fiber was created in the Manual bucket, so UpdateScore advances only through this
		// call, once per frame.
		scoreFiber.Step();

		int distanceValue = game.Session.SkateDistanceDisplayValue;
		if (distanceValue != lastDistance) {
			lastDistance = distanceValue;
			// Clearing the length reuses the buffer, and the NoAlloc append writes the grouped
			// digits without building a string.
			sbCache.Length = 0;
			sbCache.AppendWithThousandsSeparatorNoAlloc(lastDistance);
			distanceLabel.dynamicText.SetFromStringBuilder(sbCache);
			distanceLabel.MarkAsChanged();
			distanceLabel.UpdateGeometry();
		}

		// Wobble follows whether the player is grinding. The bonus is rounded up, e.g. 12.2 shows
		// as "+13".
		if (game.Session.GrindBonusActive) {
			grindBonus.Wobble = game.Player.IsGrinding;
			streakStringBuilder.Length = 0;
			streakStringBuilder.Append("+");
			streakStringBuilder.AppendNoAlloc(Mathf.CeilToInt(game.Session.CurrentGrindBonus));
			grindBonus.SetTextFromStringBuilder(streakStringBuilder);
		}

		// The module label is only rewritten when the spawner's module changes, and a null module
		// leaves the old name in place.
		if ( DeveloperMenuView.ShowDeveloperHUD &&
			lastModule != game.LevelSpawner.GameElementSpawner.CurrentModule ) {
			lastModule = game.LevelSpawner.GameElementSpawner.CurrentModule;
			if ( lastModule != null ) {
				moduleInfo.text = lastModule.Name;
				moduleInfo.MarkAsChanged();
				moduleInfo.ForceUpdate();
			}
		}
	}

	/// <summary>
	/// A coin streak goes to coinBonus and any other streak to streakBonus, both as "+N". The
	/// amount is also added to the GameActivityManager.StreakBonus total.
	/// </summary>
	void HandleGameSessionStreakCompleted(GameSession session, int bonusCoins, bool isCoinStreak)
	{
		streakStringBuilder.Length = 0;
		streakStringBuilder.Append("+");
		streakStringBuilder.AppendNoAlloc(bonusCoins);
		if (!isCoinStreak) {
			streakBonus.Show(0.5f);
			streakBonus.SetTextFromStringBuilder(streakStringBuilder);
		} else {
			coinBonus.Show(0.5f);
			coinBonus.SetTextFromStringBuilder(streakStringBuilder);
		}		
		GameActivityManager.StreakBonus += bonusCoins;
	}

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		game.CurrentStateChanged += HandleGameCurrentStateChanged;
		this.gameMenu = gameMenu;

		game.WarningEmitted += HandleGameWarningEmitted;

		game.InBoostSelectionModeChanged += HandleGameInBoostSelectionModeChanged;
		superSkateWord.Initialize(game);
		tutorial.Initialize(game);
		tutorial.inGameView = this;
		messages.Initialize(game);
		powerupIcons.Initialize(game, messages);

		moduleInfo.gameObject.SetActive(DeveloperMenuView.ShowDeveloperHUD);

		scoreLabel.text = "10000000";
		scoreLabel.MarkAsChanged();
		scoreLabel.ForceUpdate();

		// Begin starts UpdateScore on this fiber, and the session handlers reuse this builder.
		scoreFiber = new Fiber(FiberBucket.Manual);
		streakStringBuilder = new StringBuilder();
	}

	/// <summary>
	/// Entering boost selection pushes a BoostView. Leaving it marks that view Finished and, if any
	/// DoubleGold item is owned, fires GoldDoublerForever.
	/// </summary>
	void HandleGameInBoostSelectionModeChanged(Game obj)
	{
		if ( game.InBoostSelectionMode ) {
			gameMenu.MainViews.PushView<BoostView>();
		} else {
			gameMenu.GetView<BoostView>().Finished = true;
			if(game.Director.UserSettings.purchaseRecords.getShopItemCount(ShopItemType.DoubleGold)>0){
				game.Director.GameEventManager.FireEvent(GameEventType.GoldDoublerForever);
			}
		}
	}

	/// <summary>
	/// Resets the bonus widgets, subscribes to the current session's events and restarts the score
	/// animation.
	/// </summary>
	public void Begin()
	{
		superSkateWord.Clear();
		grindBonus.Reset();
		streakBonus.Reset();
		coinBonus.Reset();
		game.Session.StreakCompleted += HandleGameSessionStreakCompleted;
		game.Session.GrindBonusActiveChanged += HandleGameSessionGrindBonusActiveChanged;
		game.Session.GrindBonusCompleted += HandleGameSessionGrindBonusCompleted;

		// Stops any score animation still running from an earlier Begin before a new one starts.
		if (scoreFiber != null) {
			scoreFiber.Terminate();
		}

		lastScore = game.Session.ScoreDisplayValue;
		lastDistance = game.Session.SkateDistanceDisplayValue;

		superSkateWord.GameStarted(game);

		RefreshTutorial();

		lastScore = -1;
		scoreFiber.Start(UpdateScore());
	}

	/// <summary>
	/// Shows the final grind total, wobbling, and hides the widget with a zero argument. The total
	/// is added to GameActivityManager.GrindBonus.
	/// </summary>
	void HandleGameSessionGrindBonusCompleted(GameSession session, int grindScore)
	{
		streakStringBuilder.Length = 0;
		streakStringBuilder.Append("+");
		streakStringBuilder.AppendNoAlloc(Mathf.CeilToInt(grindScore));
		grindBonus.SetTextFromStringBuilder(streakStringBuilder);
		grindBonus.Wobble = true;
		grindBonus.Hide(0.0f);	
		GameActivityManager.GrindBonus += grindScore;
	}

	void HandleGameCurrentStateChanged(Game game)
	{
		// Power-up icons are shown only while playing or falling; every other state hides them.
		bool isPlaying = (game.CurrentState == Game.State.Playing 
			|| game.CurrentState == Game.State.FallingDown);
		powerupIcons.SetActive(isPlaying);

		lastScore = -1;
	}

	void PauseButtonClicked(UIEvent e)
	{
		gameMenu.OverlayViews.ShowView<PauseMenuView>().Show();
	}

	void HandleGameWarningEmitted (Game game, Vector3 warningPosition)
	{
		ShowWarning(warningPosition);
	}

	/// <summary>
	/// Each sign comes from the pool and returns to it through WillDestroy. That runs when its
	/// animation ends or when a later sign lands within RemoveOverlapping's range.
	/// </summary>
	void ShowWarning(Vector3 worldPosition)
	{

		InGameViewWarningSign warning = warningSignPool.Get<InGameViewWarningSign>();
		warning.WillDestroy = () => {
			warningSignPool.Release(warning.gameObject);
		};
		warning.StartAnimate(worldPosition, gameMenu);
	}

	void HandleGameSessionGrindBonusActiveChanged (GameSession session)
	{
		// Clears the text and shows the widget when a grind bonus starts. Update then writes the
		// running value while it stays active.
		if (session.GrindBonusActive) {
			streakStringBuilder.Length = 0;
			grindBonus.SetTextFromStringBuilder(streakStringBuilder);
			grindBonus.Show(0.0f);
		}
	}

	/// <summary>
	/// Counts the label toward each new score over 0.5 s. A jump from 100 to 200 shows 150 at 0.25
	/// s. If the score changes mid-count, a new count starts from the previous target, not from the
	/// value on screen.
	/// </summary>
	IEnumerator UpdateScore()
	{
		// This local tracks the last target. Starting at 0 makes the first non-zero score count up
		// from zero.
		int lastScore = 0;
		float duration = 0.5f;
		int source = 0;
		int dest = 0;
		sbCache.Length = 0;
		sbCache.AppendWithThousandsSeparatorNoAlloc(0);
		scoreLabel.dynamicText.SetFromStringBuilder(sbCache);
		scoreLabel.MarkAsChanged();
		scoreLabel.ForceUpdate();

		while (true) {
			
			int scoreDisplayValue = game.Session.ScoreDisplayValue;
			if (scoreDisplayValue != lastScore) {
				source = lastScore;
				lastScore = scoreDisplayValue;
				dest = lastScore;
			} else {
				yield return null;
				continue;
			}
			
			float timer = 0;
			while (true) {
				float score;
				
				score = Mathf.Lerp(source, dest, Mathf.Clamp01(timer / duration));
				sbCache.Length = 0;
				sbCache.AppendWithThousandsSeparatorNoAlloc(Mathf.CeilToInt(score));
				scoreLabel.dynamicText.SetFromStringBuilder(sbCache);
				scoreLabel.MarkAsChanged();
				scoreLabel.ForceUpdate();

				// The frame with timer past duration has progress clamped to 1, so the exact
				// target is drawn before leaving.
				if (timer > duration) {
					break;
				}

				scoreDisplayValue = game.Session.ScoreDisplayValue;
				if (scoreDisplayValue != dest) {
					break;
				}
				
				timer += Time.deltaTime;
				
				yield return null;
			}
		}
	}

	public bool Finished 
	{ 
		// The in-game view never reports itself finished.
		get { return false; }
	}
	
	public void RefreshTutorial()
	{
		// The distance display and the tutorial are shown alternately, depending on whether the
		// tutorial is active.
		distancePivot.SetActive(!game.Director.UserSettings.TutorialActive);
		tutorial.gameObject.SetActive(game.Director.UserSettings.TutorialActive);
	}



	//////////////////////////////
	///	DebugButton Action begin 
	//////////////////////////////
	void addJetSpeed(UIEvent e)
	{
		jetSpeed++;
		jetSpeedText.text = jetSpeed+"";
	}

	void reduceJetSpeed(UIEvent e)
	{
		// Decrements only above 1, so 2 becomes 1 and further presses leave it at 1.
		if(jetSpeed>1){
			jetSpeed--;
		}
		jetSpeedText.text = jetSpeed+"";
	}

	void addJetTime(UIEvent e)
	{
		jetTime += 0.2f;
		jetTimeText.text = jetTime+"";
	}

	void reduceJetTime(UIEvent e)
	{
		// Decrements by 0.2 only while the value is above 0.2.
		if(jetTime>0.2f){
			jetTime-=0.2f;
		}
		jetTimeText.text = jetTime+"";
	}

	void openJetShock(UIEvent e)
	{
		isJetShock = true;
		isJetShockText.text = "yes";
	}

	void closeJetShock(UIEvent e)
	{
		isJetShock = false;
		isJetShockText.text = "no";
	}

	void startJet(UIEvent e)
	{
		// Fires the powerup stored at index 1 of the powerup database on the player.
		game.UsePowerup(PowerupDatabase.GetDatabase().powerups[1].GUID, game.Player);
	}
	////////////////////////////
	///	DebugButton Action end 
	////////////////////////////


	public static float jetSpeed = 0;
	public UILabel jetSpeedText;
	public UILabel jetTimeText;
	public UILabel isJetShockText;
	public static float jetTime;
	public static bool isJetShock;
	public static bool isShowDebugButton = false;

	void useShield(UIEvent e)
	{
		// With a stored shield, one is removed, the powerup at index 4 is fired and the cooldown
		// starts. Otherwise the ShieldOnce shop item found with argument 60 is offered through a
		// pooled fiber.
		if(game.Director.UserSettings.purchaseRecords.getShopItemCount(ShopItemType.ShieldOnce) > 0)
		{
			game.Director.UserSettings.purchaseRecords.addShopItem(ShopItemType.ShieldOnce,-1);
			game.UsePowerup(PowerupDatabase.GetDatabase().powerups[4].GUID, game.Player);
			showShieldCDButton();
		}else{
			ShopItem shopItem = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.ShieldOnce, 60);
			FiberCtrl.Pool.Run(noShieldBuy(shopItem), false);
		}
	}

	IEnumerator noShieldBuy(ShopItem shopItem)
	{
		// The OnExit handler restores the saved pause state whenever this fiber ends, including
		// when it is terminated early.
		bool wasGamePaused = game.Paused;
		yield return new Fiber.OnExit(delegate {
			game.Paused = wasGamePaused;
		});
		game.Paused = true;
		int result = -1;
		IEnumerator alert = PlatformAlertView.Show(game.Director, "缺少安全罩", "10元购买60个安全罩", 
			Language.Get("CANCEL_BTN"), Language.Get("BUTTON_BUY"), delegate(int modalResult) {
			result = modalResult;
		});
		// Pumps the alert enumerator by hand so its yields pass through this fiber. The purchase
		// runs only if the other button was chosen.
		while (alert.MoveNext()) {
			yield return alert.Current;
		}
		if (result == (int)PlatformAlertView.ButtonSelection.OtherButtonSelected) {
			yield return Buy(shopItem);
		}
	}

	IEnumerator Buy(ShopItem shopItem)
	{
		// A successful purchase follows the same path as a stored shield: one ShieldOnce is
		// removed, the powerup fires and the cooldown starts.
		yield return shopItem.Purchase(game, delegate(bool obj) {
			if (obj) {
				game.Director.UserSettings.purchaseRecords.addShopItem(ShopItemType.ShieldOnce,-1);
				game.UsePowerup(PowerupDatabase.GetDatabase().powerups[4].GUID, game.Player);
				showShieldCDButton();
			}
		});
	}

	void showShieldCDButton()
	{
		StartCoroutine(showShieldCD());
	}

	IEnumerator showShieldCD()
	{
		useShieldCD.gameObject.SetActive(true);
		float timer = 0;
		useShieldCD.fillAmount = 1;
		// Clearing the receiver keeps button clicks from reaching this view until closeShieldCD
		// restores it. With 30 s, the fill is 0.5 after 15 s.
		useShieldButton.GetComponent<UIButtonSimple>().receiver = null;
		while (timer <= useShieldCDTime) {			
			timer += Time.deltaTime;
			useShieldCD.fillAmount = 1 - timer/useShieldCDTime;
			yield return null;
		}
		closeShieldCD();
	}
	
	/// <summary>
	/// Hides the cooldown overlay, resets its fill and routes button clicks back to this view's
	/// GameObject.
	/// </summary>
	public void closeShieldCD()
	{
		useShieldCD.gameObject.SetActive(false);
		useShieldCD.fillAmount = 1;
		useShieldButton.GetComponent<UIButtonSimple>().receiver = gameObject;
	}
}

public class InGameViewWarningSign : MonoBehaviour
{
	public Transform pivot;
	public AnimationCurve FadeInCurve;
	public AnimationCurve FadeOutCurve;

	Vector3 worldPosition;
	GameMenu gameMenu;
	public System.Action WillDestroy;
	Fiber fiber;

	/// <summary>
	/// Registry of enabled signs, kept by OnEnable and OnDisable and used by RemoveOverlapping.
	/// </summary>
	private static List<InGameViewWarningSign> warningSigns = new List<InGameViewWarningSign>();
	void OnEnable()
	{
		warningSigns.Add(this);
	}

	void OnDisable()
	{
		warningSigns.Remove(this);
	}


	private static void RemoveOverlapping(InGameViewWarningSign sign)
	{
		const float maxDistance = 0.3f;
		float distSq = maxDistance * maxDistance;
		// Iterates over a copy, because WillDestroy callbacks that disable signs would otherwise
		// change warningSigns during the loop.
		List<InGameViewWarningSign> signs = new List<InGameViewWarningSign>(warningSigns);
		for(int i = 0; i < signs.Count; i++) {
			InGameViewWarningSign other = signs[i];
			if (other == sign)
				continue;
			
			// If we overlap, remove the overlapping sign.
			Vector3 diff = sign.transform.position - other.transform.position;
			// Depth is ignored, so signs overlap when their x/y offset is under 0.3 units, i.e.
			// squared distance below 0.09.
			diff.z = 0.0f;
			float mag = diff.sqrMagnitude;
			if (mag < distSq && other.WillDestroy != null) {
				other.WillDestroy();
			}
		}
	}

	public void StartAnimate(Vector3 worldPosition, GameMenu gameMenu)
	{
		this.worldPosition = worldPosition;
		this.gameMenu = gameMenu;
		// Positions the sign and takes the first animation step before the overlap check, so the
		// comparison uses its final position.
		fiber = new Fiber(Animate(worldPosition, gameMenu), FiberBucket.Manual);
		CalculatePosition();
		fiber.Step();

		RemoveOverlapping(this);
	}

	IEnumerator Animate(Vector3 worldPosition, GameMenu gameMenu)
	{
		// Scales the pivot in over 0.3 s, holds for 0.6 s, then runs a second 0.3 s scale shaped
		// by FadeOutCurve before calling WillDestroy.
		yield return pivot.ScaleTransform(Vector3.zero, Vector3.one, FadeInCurve, 0.3f);
		yield return new Fiber.Wait(0.6f);
		yield return pivot.ScaleTransform(Vector3.zero, Vector3.one, FadeOutCurve, 0.3f);
		
		if (WillDestroy != null) {
			WillDestroy();
		}
	}

	void CalculatePosition()
	{
		Vector3 target = worldPosition;
		// Keeps the warning's height and depth but forces viewport x to 1, pinning the sign to the
		// right edge. It is recomputed every frame as the camera moves.
		target.x = gameMenu.Game.gameCamera.transform.TransformPoint(new Vector3(0, 0, 0)).x;
		
		Vector3 viewPortPosition = gameMenu.Game.gameCamera.camera.WorldToViewportPoint(target);
		viewPortPosition.x = 1;
		
		transform.position = gameMenu.Game.gameCamera.camera.ViewportToWorldPoint(viewPortPosition);
	
	}
	
	void Update()
	{
		if (fiber == null)
			return;

		fiber.Step();
		CalculatePosition();
	}

}
