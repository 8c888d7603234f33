/*
 * Runs the end-of-run results screen as a coroutine on a manually stepped fiber: Begin starts
 * Flow, and Update steps it once per frame. Flow derives score and coin totals from ability, rank,
 * board and VIP bonuses and animates each bonus into the labels; SkipClicked lets that part finish
 * at a raised time scale. It then records high scores, submits to leaderboards, credits coins,
 * saves settings, logs analytics and may show friend or high-score overlays. After sliding in the
 * mission panel it waits forever until NextClicked terminates it and returns the game to the main
 * menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameOverView : View, IGameView
{
	// 10% per rank
	public const float ScoreMultiplierPerRank = 0.1f;

	public UILabel scoreLabel;
	public UILabel coinsLabel;
	public UILabel distanceLabel;
	public GameObject hiScorePivot;
	public GameObject nextButton;
	public Instantiator2 missionPanelInstantiator;
	public Instantiator2 currencyBar;
	public Transform currencyBarStart;
	public Transform currencyBarEnd;
	public Transform scoreBouncePivot;
	public Transform coinBouncePivot;
	public AnimationCurve bounceCurve;
	public Transform rankBar;
	public Transform rankPivot;
	public UILabel rankLabel;
	public UILabel rankBarLabel;
	public Transform barRightPosition;
	public Transform boardBar;
	public Transform boardPivot;
	public UILabel boardBarLabel;
	public UILabel boardBarBoardLabel;
	public Transform vipBar;
	public Transform vipPivot;
	public UILabel vipBarLabel;
	public UILabel vipBarTitleLabel;
	public Transform missionPivot;
	public Transform missionPivotStart;
	public Transform missionPivotEnd;
	public Transform boardLocation;
	public Transform boardPopInStart;
	public Transform boardPopInEnd;
	public GameObject buttonGroupObject;
	public GameObject tokenPivot;
	public UISprite tokenIcon;

	private Game game;
	/// <summary>
	/// Manual-bucket fiber advanced only by Enable's initial Step and by Update; NextClicked and
	/// Enable terminate it.
	/// </summary>
	private Fibers.Fiber flowFiber;
	private MissionPanel missionPanel;
	private int lastFinalScoreInt;
	private bool skipClicked;
	/// <summary>
	/// Latch against repeated Next taps; it is cleared again only when Enable restarts the flow.
	/// </summary>
	private bool nextWasClicked;

	/// <summary>
	/// Must run before Begin, because Enable calls Terminate on the fiber created here.
	/// </summary>
	public void Initialize (GameMenu gameMenu)
	{
		game = gameMenu.Game;
		flowFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		missionPanelInstantiator.DisableAutomaticInstanceCreation = true;
		missionPanel = missionPanelInstantiator.GetInstanceAs<MissionPanel>();

		currencyBar.DisableAutomaticInstanceCreation = true;
		currencyBar.GetInstanceAs<CurrencyBar>().Initialize(gameMenu.Game, gameMenu.Game.Director.UserSettings.Currency, gameMenu.OverlayViews, false);
		buttonGroupObject.SetActive(false);
	}

	public void NextClicked(UIEvent e)
	{
		if (nextWasClicked) {
			// prevent multi tapping the button, which causes crash.
			return;
		}

		nextWasClicked = true;

        if (flowFiber != null)
        {
            flowFiber.Terminate();
        }

		// The transition runs on a pooled fiber because flowFiber has just been terminated.
		FiberCtrl.Pool.Run(WaitForFadeOut(), false);
	}

	/// <summary>
	/// Clears the main views and polls each frame until this GameObject is inactive, then unloads
	/// unused assets and collects garbage before switching the state to MainMenu.
	/// </summary>
	private IEnumerator WaitForFadeOut()
	{
		game.GameMenu.MainViews.ClearViews();
		
		while(gameObject.activeSelf)
		{
			yield return null;
		}
		
		yield return Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		game.CurrentState = Game.State.MainMenu;
	}

	public void Begin()
	{
		// Reset so that a skip from an earlier showing does not fast-forward this one.
		skipClicked = false;
		Enable(true);
	}

	private void Enable(bool enable)
	{
        // Stopping the old flow first keeps two flows from running side by side when Begin is
        // called again.
        flowFiber.Terminate();

		if(enable)
		{
            flowFiber.Start(Flow());
            // Advances Flow once immediately instead of waiting for the next Update.
            flowFiber.Step();
			nextWasClicked = false;
			game.Helicopter.FadeRotorSound();
		}
	}

	private void ShowButtonsAfterFlow()
	{
	    nextButton.SetActive(true);
	}

	/// <summary>
	/// One-shot handler that unsubscribes itself, so the buttons are shown only on the first
	/// change.
	/// </summary>
	void HandleMissionPanelClaimingNeededChanged (MissionPanel obj)
	{
		missionPanel.ClaimingNeededChanged -= HandleMissionPanelClaimingNeededChanged;
		ShowButtonsAfterFlow();
	}

	void Update()
	{
        if (flowFiber != null)
        {
            flowFiber.Step();
        }
	}

	public bool Finished
    {
        get
        {
            return false;
        }
    }

	IEnumerator Flow()
    {
        GameSession session = game.Session;
		
		float scoreModifier = GetScoreModifier();
		// The ability modifier scales the raw session score; for example, 1000 points with two 5%
		// abilities gives 1100.
		float baseScore = session.Score + session.Score * scoreModifier;

        float coinModifier = GetCoinModifier();
		// Coins are rounded up after scaling; for example, 57 coins with a 5% modifier gives
		// 59.85, shown as 60.
		int baseCoins = Mathf.CeilToInt(session.Coins * (1 + coinModifier));

		RankDatabase.Result rankResult = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);

		var rank = rankResult.rank + 1;

        nextButton.SetActive(false);

		scoreLabel.text = Language.FormatNumber(Mathf.CeilToInt(baseScore));
		coinsLabel.text = Language.FormatNumber(baseCoins);
		distanceLabel.text = session.SkateDistanceDisplay;

		rankBar.gameObject.SetActive(false);
		rankPivot.gameObject.SetActive(false);
		rankLabel.text = rank.ToString();
		// For rank 3 this shows "+30% " followed by the localized SCORE text.
		rankBarLabel.text = string.Format("+{0}% " + Language.Get("SCORE"), Mathf.FloorToInt(rank * ScoreMultiplierPerRank * 100));

		boardBar.gameObject.SetActive(false);
		boardPivot.gameObject.SetActive(false);
        vipBar.gameObject.SetActive(false);
        vipPivot.gameObject.SetActive(false);
        vipBarTitleLabel.text = Language.Get("GAME_OVER_VIEW_VIP_TITLE");

        // move the mission panel into position
		missionPivot.position = missionPivotStart.position;

		// start position
		currencyBar.transform.position = currencyBarStart.position;
		
		if (currencyBar.GetInstanceAs<CurrencyBar>() != null)
		{
			currencyBar.GetInstanceAs<CurrencyBar>().ForceUpdate();
		}

        // 加载Score board展示UI
        GameObject boardPrefab = (GameObject)Instantiate(game.Director.UserSettings.Boards.Current.Definition.prefab);
        NGUITools.SetLayer(boardPrefab, gameObject.layer);
        boardPrefab.transform.parent = boardLocation;
        boardPrefab.transform.localPosition = Vector3.zero;
        boardPrefab.transform.localRotation = Quaternion.identity;
        boardPrefab.transform.localScale = Vector3.one;
        // Cleanup handed to the fiber destroys the instantiated board and refreshes controller
        // groups when the flow's fiber ends.
        yield return new Fibers.Fiber.OnExit(delegate()
        {
            Destroy(boardPrefab);
            ControllerInputManager.Instance.RefreshGroups();
        });

		UpdateToken();

		yield return FiberHelper.Wait(0.4f);

		game.Director.Sounds.bonusScoreAppear.Play();
		rankPivot.localPosition = Vector3.zero;
		rankPivot.localRotation = Quaternion.identity;

		rankBar.gameObject.SetActive(true);
		rankPivot.gameObject.SetActive(true);

		float duration = 0.5f;

		// The rank bar slides from the right-hand position to local x 0 while its pivot scales up
		// from zero.
		yield return SkippableCompound(
			FiberAnimations.ScaleTransform(rankPivot, Vector3.zero, Vector3.one, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
			AnimateBar(rankBar, barRightPosition, AnimationCurve.EaseInOut(0, 0, 1, 1), duration));

		duration = 0.5f;
        // Rank bonus is applied to baseScore; for example, 1100 at rank 3 gives 1430.
        float rankScore = baseScore + baseScore * rank * ScoreMultiplierPerRank;

		// The rank pivot shrinks and flies to the score label while spinning 560 degrees. After
		// 80% of the duration (0.4 s), the score bounce, the counter animation from baseScore to
		// rankScore and the impact sound all begin.
		yield return SkippableCompound(
			FiberHelper.Combine(FiberHelper.Wait(duration * 0.8f), FiberAnimations.ScaleTransform(scoreBouncePivot, Vector3.zero, Vector3.one, bounceCurve, 0.3f)),
			FiberAnimations.ScaleTransform(rankPivot, Vector3.one, Vector3.zero, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
			AnimatePivot(rankPivot, scoreBouncePivot, 560, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
			FiberHelper.Combine(FiberHelper.Wait(duration * 0.8f), AnimateNumber(scoreLabel, baseScore, rankScore,
            AnimationCurve.EaseInOut(0, 0, 1, 1), 0.6f)),
            FiberAnimations.TimedEvent(duration * 0.8f, delegate() {
                game.Director.Sounds.bonusScoreImpact.Play();
            }));

		rankPivot.gameObject.SetActive(false);

		BoardDefinition boardDef = game.Director.UserSettings.Boards.Current.Definition;
		int boardsOfType = game.Director.boardDatabase.CountBoardsOfType(boardDef);

		// The plural type name is shown when the board database holds more than one board of this
		// type; otherwise the board's own name is shown.
		boardBarBoardLabel.text = boardsOfType > 1 ? Language.Get(string.Format("{0}", boardDef.boardType.PluralisName.ToUpper())) : string.Format("{0}", boardDef.NameCN.ToUpper());
		var ModifierValue = game.Director.UserSettings.Boards.GetModifierValueOfType(game, boardDef);
		// ModifierValue is treated as a percent: 15 shows "+15%" and is multiplied by 0.01 in the
		// totals below.
		boardBarLabel.text = string.Format("+{0}% {1}", Mathf.CeilToInt(ModifierValue), Language.Get(boardDef.boardType.ModifierType.ToString().ToUpper())) ;

        // 锁住bar到中点
		boardPivot.localPosition = Vector3.zero;
		boardPivot.localRotation = Quaternion.identity;
		boardPivot.gameObject.SetActive(true);

		boardBar.gameObject.SetActive(true);
            
		game.Director.Sounds.bonusScoreAppear.Play();
        duration = 0.5f;

		yield return SkippableCompound(
			FiberAnimations.ScaleTransform(boardPivot, Vector3.zero, Vector3.one, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
			AnimateBar(boardBar, barRightPosition, AnimationCurve.EaseInOut(0, 0, 1, 1), duration));

		vipPivot.localPosition = Vector3.zero;
		vipPivot.localRotation = Quaternion.identity;
		// The VIP bar is always made visible; it only animates in when VIP is enabled, and
		// otherwise it reads +0%.
		vipPivot.gameObject.SetActive(true);
		vipBar.gameObject.SetActive(true);

        if (game.Director.UserSettings.vip.EnableVip)
		{
			vipBarLabel.text = "+" + (VipManager.addScore * 100f).ToString() + "% " + Language.Get("GAME_OVER_VIEW_VIP_DESCR");

            game.Director.Sounds.bonusScoreAppear.Play();
            duration = 0.5f;

            yield return SkippableCompound(
                FiberAnimations.ScaleTransform(boardPivot, Vector3.zero, Vector3.one, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
                AnimateBar(vipBar, barRightPosition, AnimationCurve.EaseInOut(0, 0, 1, 1), duration));
        }
        else
		{
			vipBarLabel.text = "+0%" + Language.Get("GAME_OVER_VIEW_VIP_DESCR");
		}

		duration = 0.5f;
        float finalScore = rankScore;
        int finalCoins = baseCoins;

		float vipAddScore = 0;
		int vipAddCoins = 0;
		
		//加入vip奖励提示
		if (game.Director.UserSettings.vip.EnableVip)
		{
			// The VIP bonus is taken from baseScore and baseCoins, not from the rank-boosted
			// score, and the coin part is rounded up.
			vipAddScore = baseScore * VipManager.addScore;
			vipAddCoins = Mathf.CeilToInt(baseCoins * VipManager.addScore);
		}

		Transform targetPivot;
		
		IEnumerator numberMethod;

		// The board's modifier type decides which total gets the board bonus and which label the
		// last animation targets.
		if (game.Director.UserSettings.Boards.Current.Definition.boardType.ModifierType == BoardDatabase.BoardModifierType.Score)
        {
            // Recomputes from baseScore so that rank and board bonuses add up rather than
            // compound; for example, 1100 at rank 3 with a 15% board gives 1100 + 330 + 165 =
            // 1595, before the VIP bonus.
            finalScore = baseScore + baseScore * rank * ScoreMultiplierPerRank
                + baseScore * ModifierValue * 0.01f;
			
			finalScore += vipAddScore;
			finalCoins += vipAddCoins;

			targetPivot = scoreBouncePivot;
			numberMethod = FiberHelper.Combine(
				FiberHelper.Wait(duration * 0.8f), AnimateNumber(scoreLabel, rankScore, finalScore, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.6f));

        }
		else if (game.Director.UserSettings.Boards.Current.Definition.boardType.ModifierType == BoardDatabase.BoardModifierType.Coin)
        {
			// For example, 57 base coins with a 10% board gives 62.7, which is rounded up to 63.
			finalCoins = Mathf.CeilToInt(baseCoins * (1 + ModifierValue * 0.01f));

			finalScore += vipAddScore;
			finalCoins += vipAddCoins;

			targetPivot = coinBouncePivot;
			numberMethod = FiberHelper.Combine(
				FiberHelper.Wait(duration * 0.8f), AnimateNumber(coinsLabel, baseCoins, finalCoins, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.6f));
        }
		else 
		{  //BoardDatabase.BoardModifierType.Gearbox  
       		//目前暂定使用 This Run 的 Coin Streak的Bonus ，而非新的Streak，主要是前者更加方便跟踪。
			finalCoins = baseCoins + session.StreakCoins;
			
			finalScore += vipAddScore;
			finalCoins += vipAddCoins;

			targetPivot = coinBouncePivot;
			numberMethod = FiberHelper.Combine(
				FiberHelper.Wait(duration * 0.8f), AnimateNumber(coinsLabel, baseCoins, finalCoins, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.6f));

        }

		// The board pivot flies to whichever label the branch chose and is counted into it,
		// following the same timing as the rank step.
		yield return SkippableCompound(
            FiberHelper.Combine(FiberHelper.Wait(duration * 0.8f), FiberAnimations.ScaleTransform(targetPivot, Vector3.zero, Vector3.one, bounceCurve, 0.3f)),
			FiberAnimations.ScaleTransform(boardPivot, Vector3.one, Vector3.zero, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
			AnimatePivot(boardPivot, targetPivot, 560, AnimationCurve.EaseInOut(0, 0, 1, 1), duration),
            numberMethod,
        	FiberAnimations.TimedEvent(duration * 0.8f, delegate() {
                game.Director.Sounds.bonusScoreImpact.Play();
            }));

		if (skipClicked)
		{
			// After a skip, the compound above finished at a raised time scale, so the target
			// bounce is replayed at normal speed.
			yield return FiberAnimations.ScaleTransform(targetPivot, Vector3.zero, Vector3.one, bounceCurve, 0.3f);
		}

        var finalScoreInt = Mathf.CeilToInt(finalScore);

        lastFinalScoreInt = finalScoreInt;

		game.Session.FinalScoreAfterGameOverView = finalScoreInt;

		// The local best is overwritten only when the new score is strictly greater.
		int prevScore = TactilePlayerPrefs.GetInt("HiScore", 0);
		bool isNewHiScore = finalScoreInt > prevScore;
		
		if (isNewHiScore)
        {
		    TactilePlayerPrefs.SetInt("HiScore", finalScoreInt);
		    PlayerPrefs.Save();
		}

		// record fiend board
		CloudScore oldCloudScore = game.Director.TournamentManager.GetActiveTournamentScore();
		int oldScore = oldCloudScore != null ? oldCloudScore.Score : 0;
		
		game.Director.Initialize ();

		// Skateboards submit to the tournament; every other board class submits to the league and
		// keeps its own local HiLeagueScore best.
		if (game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard)
		{
        game.Director.TournamentManager.SubmitScore(finalScoreInt);
		} else
		{
        game.Director.LeagueManager.SubmitScore(finalScoreInt);
			
			League.sendNewScore(finalScoreInt);
			League.getRank();

			// League的最高分数记录到HiLeagueScore中
			int prevHiLeagueScore = TactilePlayerPrefs.GetInt("HiLeagueScore", 0);
			bool isNewLeagueScore = finalScoreInt > prevHiLeagueScore;
			
			if (isNewLeagueScore)
			{
				TactilePlayerPrefs.SetInt("HiLeagueScore", finalScoreInt);
				PlayerPrefs.Save();
			}
		}
    
		// facebook leaderboard
		game.Director.FacebookClient.SubmitScore(finalScoreInt);
	
		// game center leaderboard
		game.Director.GameCenterClient.SubmitScore(finalScoreInt, GameCenterClient.LeaderboardPrefix + "best_score");
		// Distance goes to separate leaderboards, both here and for Google Play below.
		game.Director.GameCenterClient.SubmitScore(game.Session.SkateDistanceDisplayValue, GameCenterClient.LeaderboardPrefix + "best_distance");

		// google play
		game.Director.GooglePlayClient.SubmitScore(finalScoreInt, Constants.GPGS_LEADERBOARD_SCORE_ID);
		game.Director.GooglePlayClient.SubmitScore(game.Session.SkateDistanceDisplayValue, Constants.GPGS_LEADERBOARD_DISTANCE_ID);
		
		game.Director.gameActivityManager.addProgress(GameActivity.GrindTricky, GameActivityManager.GrindBonus, true);
		game.Director.gameActivityManager.addProgress(GameActivity.ScoreStack,finalScoreInt, true);
		game.Director.gameActivityManager.addProgress(GameActivity.StrikeStreak, GameActivityManager.StreakBonus, true);
		
		game.Director.gameActivityManager.addProgress(GameActivity.GrindTrickyBest, GameActivityManager.GrindBonus, false);
		game.Director.gameActivityManager.addProgress(GameActivity.StrikeStreakBest, GameActivityManager.StreakBonus, false);
		game.Director.gameActivityManager.addProgress(GameActivity.ScoreStackBest, finalScoreInt, false);
		game.Director.gameActivityManager.reset();
		
		game.Session.RunId = game.Director.UserSettings.Stats.TotalRuns;
		
		// Currency notifications are suppressed only while finalCoins, which already includes
		// every bonus, is credited.
		game.DisableCurrecyNotification = true;

		game.Director.UserSettings.Currency.Coins += finalCoins;

		game.DisableCurrecyNotification = false;

		game.Director.UserSettings.Stats.RunCompleted(finalScoreInt, game.Session.SkateDistanceDisplayValue, finalCoins);

        if (game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard)
        {
			// Tournament participation counts only with a valid Facebook session; league runs
			// always count.
			if (game.Director.FacebookClient.IsSessionValid)
			{
            game.Director.UserSettings.TournamentParticipationRewards.MarkRun();
        }
		} else
		{
			game.Director.UserSettings.LeagueParticipationRewards.MarkRun();
		}
		
		// save
		game.SaveUserSettings();

		// init ad providers
		game.Director.InitializeAdProviders();
		game.Director.Initialize();
		
		// The module ID falls back to an empty string when no module info or module is available.
		var moduleID = game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo != null 
			&& game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo.module != null
			? game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo.module.ID
			: string.Empty;

		// The death position is made relative to the current module's origin, or is (0, 0) without
		// module info.
		var deathPosition = game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo != null
			? game.Session.DeathPosition - new Vector2(game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo.position.x, game.LevelSpawner.ModuleGameElementSpawner.CurrentModuleInfo.position.y)
			: new Vector2(0, 0);

		game.Director.Analytics.LogEOR(moduleID, deathPosition, game.Session.SkateDistance, finalScoreInt, game.Session.TimePlayed, finalCoins, game.Session.DeathType);

		if (game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard)
        {
			// Only skateboard runs check friend rankings, and Flow waits until any overlay it
			// shows has finished.
			yield return BeatFriendLogic(oldScore, finalScoreInt, game.Session.SkateDistanceDisplayValue);
		}
		
		game.Director.GameEventManager.FireEvent(GameEventType.GetScore, finalScoreInt,true);

        missionPanel.Initialize(game, true, false);
		missionPanel.SetOutfitsButtonAvailable(false);

        boardPivot.localScale = Vector3.one;

        // 下面的顺序是不能打乱的，会影响后面board的自旋
        yield return FiberHelper.Compound(
        FiberAnimations.MoveTransform(missionPivot, missionPivotStart.position, missionPivotEnd.position, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.4f),
        FiberAnimations.MoveTransform(currencyBar.transform, currencyBarStart.position, currencyBarEnd.position, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.4f),
        FiberAnimations.MoveTransform(boardPivot.transform, boardPopInStart.position, boardPopInEnd.position, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.4f),
        FiberAnimations.RotateTransform(boardPivot.transform, boardPopInStart.localRotation, boardPopInEnd.localRotation, AnimationCurve.EaseInOut(0, 0, 1, 1), 0.4f) );

        // When missions still need claiming, the Next button stays hidden until
        // ClaimingNeededChanged fires.
        if (missionPanel.ClaimingNeeded)
        {
			missionPanel.ClaimingNeededChanged += HandleMissionPanelClaimingNeededChanged;
		}
		else
		{
			ShowButtonsAfterFlow();
		}

		buttonGroupObject.SetActive(true);
		ControllerInputManager.Instance.RefreshGroups();
		
        // Keeps the fiber alive so the board cleanup registered earlier waits until NextClicked or
        // Enable terminates it.
        while (true)
        {
            yield return null;
        }
	}

	/// <summary>
	/// Moves the pivot from its parent's origin, at the pivot's own z, to the target's x and y,
	/// while rotating it about z from 0 to rotationAngle at a linear rate.
	/// </summary>
	IEnumerator AnimatePivot(Transform pivot, Transform target, float rotationAngle, AnimationCurve curve, float duration)
	{
		yield return FiberHelper.Compound(
			FiberAnimations.MoveTransform(pivot, pivot.parent.TransformPoint(new Vector3(0, 0, pivot.localPosition.z)),
		new Vector3(target.position.x, target.position.y, pivot.position.z), curve, duration),			
			FiberAnimations.RotateTransform(pivot, Vector3.zero,
			new Vector3(0, 0, rotationAngle), AnimationCurve.Linear(0, 0, 1, 1), duration)
			);
	}

	/// <summary>
	/// Slides the bar from rightPosition's local x to local x 0, keeping its own y and z.
	/// </summary>
	IEnumerator AnimateBar(Transform bar, Transform rightPosition, AnimationCurve curve, float duration)
	{
		yield return FiberAnimations.MoveLocalTransform(bar, new Vector3(rightPosition.localPosition.x, bar.localPosition.y, bar.localPosition.z), 
			new Vector3(0, bar.localPosition.y, bar.localPosition.z), curve, duration);
	}
	
	/// <summary>
	/// Interpolates linearly by elapsed time and rounds up each frame; for example, from 1100 to
	/// 1430 over 0.6 s it shows 1265 at 0.3 s. The loop runs one frame past duration and then
	/// writes dest exactly.
	/// </summary>
	IEnumerator AnimateNumber(UILabel label, float source, float dest, AnimationCurve curve, float duration)
	{
		float timer = 0;
		while(true)
		{
			float target = source  + (dest - source) * Mathf.Clamp01(timer / duration);
			label.text = Language.FormatNumber(Mathf.CeilToInt(target));
			if (timer > duration)
			{
				break;
			}

			timer += Time.deltaTime;
			yield return null;
		}

		label.text = Language.FormatNumber(Mathf.CeilToInt(dest));
	}

    /// <summary>
    /// The character and the board each contribute at most one ability, so the result is 0, 0.05,
    /// 0.1, 0.15 or 0.2.
    /// </summary>
    float GetScoreModifier()
    {
        float modifier = 0;

        if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.ScoreModifier5)
        {
            modifier += 0.05f;
        }
        
        if (game.Director.UserSettings.Boards.Current.Definition.ability == SpecialAbility.ScoreModifier5)
        {
            modifier += 0.05f;
        }
        
        if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.ScoreModifier10)
        {
            modifier += ScoreMultiplierPerRank;
        }
        
        if (game.Director.UserSettings.Boards.Current.Definition.ability == SpecialAbility.ScoreModifier10)
        {
            modifier += ScoreMultiplierPerRank;
        }

        return modifier;
    }

    /// <summary>
    /// Works like GetScoreModifier, plus 1.0 when a DoubleGold item was bought; for example,
    /// DoubleGold with one 5% ability gives 1.05, so 40 coins become 82.
    /// </summary>
    float GetCoinModifier()
    {
        float modifier = 0;
        
        if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.CoinModifier5)
        {
            modifier += 0.05f;
        }
        
        if (game.Director.UserSettings.Boards.Current.Definition.ability == SpecialAbility.CoinModifier5)
        {
            modifier += 0.05f;
        }
        
        if (game.Director.UserSettings.Characters.Current.Definition.Ability == SpecialAbility.CoinModifier10)
        {
            modifier += ScoreMultiplierPerRank;
        }
        
        if (game.Director.UserSettings.Boards.Current.Definition.ability == SpecialAbility.CoinModifier10)
        {
            modifier += ScoreMultiplierPerRank;
        }

        if (game.Director.UserSettings.purchaseRecords.getShopItemCount(ShopItemType.DoubleGold) > 0)
        {
            modifier += 1.0f;
        }

        return modifier;
    }

	/// <summary>
	/// Builds a list of tournament scores limited to users the cloud client knows, with the
	/// player's own entry set to oldScore, and sorts it in descending order. It then compares
	/// newScore against that list to show either a beat-friends overlay or a new-high-score
	/// overlay.
	/// </summary>
	IEnumerator BeatFriendLogic(int oldScore, int newScore, int skateDistance)
	{
		if (!game.Director.CloudClient.HasValidUser)
		{
			yield break;
		}

		var scores = game.Director.TournamentManager.ActiveTournament.
			Scores;
		
		var validCloudScores = new List<CloudScore>();
		for(int i = 0; i < scores.Count; i++)
		{
			if (game.Director.CloudClient.GetUserForCloudId(scores[i].UserId) != null)
			{
			    // overwrite score for current user
			    if (scores[i].UserId == game.Director.CloudClient.CachedMe.CloudId)
			    {
					// The player's own entry is replaced with the pre-run score so that rankings
					// reflect standing before this run.
					var modifiedUserScore = new CloudScore()
					{
						UserId = scores[i].UserId,
						Score = oldScore
					};

					validCloudScores.Add(modifiedUserScore);
			    }
			    else
			    {
					validCloudScores.Add(scores[i]);
				}
			}
		}

		if (validCloudScores.Count <= 0)
		{
			yield break;
		}

        validCloudScores.Sort(delegate(CloudScore x, CloudScore y) {
            return y.Score.CompareTo(x.Score);
        });

		// If the player's own ID is not found, currentIndex stays 0.
		int currentIndex = 0;
		for(int i = 0; i < validCloudScores.Count; i++)
		{
			if (validCloudScores[i].UserId == game.Director.CloudClient.CachedMe.CloudId)
			{
				currentIndex = i;
				break;
			}
		}
		
		// Holds the first, and so highest-ranked, entry that newScore beats, or -1 if it beats
		// none.
		int friendIndex = -1;

		for(int i = 0; i < validCloudScores.Count; i++)
		{
			if (newScore > validCloudScores[i].Score)
			{
				friendIndex = i;
				break;
			}
		}

		// similar code exists in LeaderboardOverlayView
		if (friendIndex == -1 || friendIndex >= currentIndex)
		{   
			// Example: sorted scores 900 (friend), 700 (player) and 500. A new score of 800 beats
			// index 1, which is the player's own slot, so only the high-score view shows; 950
			// beats index 0 and reaches the friends view below.
			if (oldScore != 0 && newScore > validCloudScores[currentIndex].Score) 
            {
                game.Director.GameEventManager.FireEvent(GameEventType.BeatOwnHighScore);
                var beatHighScore = game.GameMenu.OverlayViews.PushView<NewHighScoreView>();
                beatHighScore.Show(newScore, skateDistance);
                while (beatHighScore.Finished == false)
                {
                    yield return null;
                }
			}
			yield break;
		}

        game.Director.GameEventManager.FireEvent(GameEventType.BeatOwnHighScore);
		var view = game.GameMenu.OverlayViews.PushView<BeatFriendsView>();
		view.Show(validCloudScores[currentIndex], validCloudScores[friendIndex], friendIndex, newScore);

		while (view.Finished == false)
		{
			yield return null;
		}

        game.Director.GameEventManager.FireEvent(GameEventType.BeatFriendHighscore);
	}

	// waits until completion; when skipped, runs the rest at a raised time scale
	IEnumerator SkippableCompound(params IEnumerator[] enums)
	{
		float timeScale = Time.timeScale;

		var fiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);

		yield return new Fibers.Fiber.OnExit(delegate()
		{
			fiber.Terminate();
			Time.timeScale = timeScale;
		});

        fiber.Start(FiberHelper.Compound(enums));

		while(fiber.IsTerminated == false)
		{
			if (skipClicked)
			{
				break;
			}
			else
			{
				fiber.Step();
			}

			yield return null;
		}

		// After a skip, the remaining steps run in a tight loop at time scale 10, and the saved
		// scale is restored afterwards.
		Time.timeScale = 10f;
		while (fiber.IsTerminated == false)
		{
			fiber.Step();
		}

		Time.timeScale = timeScale;
	}

	/// <summary>
	/// The flag stays set for the rest of the flow, so every later SkippableCompound also finishes
	/// immediately; only Begin clears it.
	/// </summary>
	void SkipClicked(UIEvent e)
	{
		skipClicked = true;
	}

    void UpdateToken()
    {
        TokenDefinition token = game.Director.UserSettings.Tokens.TokenPickedUp;
        // The token pivot is shown only when a token was picked up.
        tokenPivot.SetActive(token != null);

        if (token != null)
        {
            tokenIcon.spriteName = token.Icon;
            tokenIcon.MakePixelPerfect();
        }
    }
    
    /// <summary>
    /// Re-initializes the mission panel with the same arguments Flow uses; it does nothing before
    /// Initialize has set missionPanel.
    /// </summary>
    public void updateCurrentCharRankInfo()
    {
		if (missionPanel != null)
		{
			missionPanel.Initialize(game, true, false);
			missionPanel.SetOutfitsButtonAvailable(false);
		}
    }
}
