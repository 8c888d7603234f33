/*
 * Runs the daily event tab of the main menu. It shows the current event's missions, prize and
 * countdown, and handles the prize claim. Initialize caches the mission item instances and sizes
 * the layout. TabShown and the DailyEventChanged handler both refresh every widget through
 * UpdateUI, which reads all its values from game.Director.UserSettings.DailyEvent. A claim marks
 * the prize in the settings and saves, then plays a GearBoxView sequence in a coroutine; its
 * callback clears claimClicked and refreshes the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
public class DailyEventTab : MainMenuTab {
	// Daily Events

	public Instantiator2[] missionItemPivots;
	/// <summary>
	/// One entry per pivot, fetched once in Initialize; UpdateMissionItems shows, hides or
	/// reinitializes them by index.
	/// </summary>
	private MissionItem[] missionItems;

	public DailyEventPrizeMenu prizeMenu;
	
	public GameObject claimedPivot;
	public GameObject notClaimedPivot;

	public UILabel endTimer;

	private Game game;
	
	public GameObject claimButton;
	public UIContainer mainContainer;

	public GameObject missionsPivot;

	public Transform priceMenuLocationNoClaim;
	public Transform priceMenuLocationClaim;

	public override void Initialize(Game game)
	{
		missionItems = new MissionItem[missionItemPivots.Length];
		
		for (int i = 0; i < missionItemPivots.Length; i++)
		{
			missionItemPivots[i].DisableAutomaticInstanceCreation = true;
			missionItems[i] = missionItemPivots[i].GetInstanceAs<MissionItem>();
		}
		
		this.game = game;
		
		transform.localPosition = new Vector3(0, 0, 0);
		
		Vector2 size = GameMenu.AdjustSizeForScreenAspect(GameMenu.REFERENCE_SIZE);
		
		mainContainer.size = size;
		mainContainer.DoLayout();
		
		mainContainer.transform.localPosition = new Vector2(size.x * 0.5f, 0);
	}

	/// <summary>
	/// Blocks repeated claims while the reward sequence is playing; the coroutine callback clears
	/// it, and so does showing the tab.
	/// </summary>
	bool claimClicked;

	void TabShown()
	{
		// The event state is refreshed first so that UpdateUI reads current values, not the ones
		// from when the tab was last shown.
		game.Director.UserSettings.DailyEvent.CheckForChanges();
		UpdateUI();
		
		claimClicked = false;
		
		int iExitCode = -1;
		FiberCtrl.Pool.Run(game.Director.ShowGamePushView(GamePushView.PushWindow.openDailyEvents, delegate(int exitCode) { iExitCode = exitCode; } ));
	}

	void UpdateUI()
	{
		UpdatePrizeMenu();
		UpdateMissionItems();

		bool prizeClaimed = game.Director.UserSettings.DailyEvent.PrizeClaimed;
		bool completed = game.Director.UserSettings.DailyEvent.IsCompleted;
		claimButton.SetActive(completed);
		claimedPivot.SetActive(prizeClaimed);
		notClaimedPivot.SetActive(!prizeClaimed);
		// Missions are visible only while the prize is unclaimed, mirroring notClaimedPivot.
		missionsPivot.SetActive(notClaimedPivot.activeSelf);
		tabButton.badge.SetActive(game.Director.UserSettings.DailyEvent.NeedBadge);

		endTimer.gameObject.SetActive(game.Director.UserSettings.DailyEvent.HasEndTime);
		UpdateTimer();

		// Once the event is completed, the prize menu moves to the claim layout, next to the claim
		// button enabled above.
		prizeMenu.transform.localPosition = completed ? priceMenuLocationClaim.localPosition : priceMenuLocationNoClaim.localPosition;
	}

	void UpdatePrizeMenu()
	{
		DailyEventDefinition currentEvent = game.Director.UserSettings.DailyEvent.CurrentEvent;
		if (currentEvent == null) return;
		
		string prizeIcon = null;
		string prizeName = null;
		if (currentEvent.Prize == DailyEventPrize.Token)
		{
			var token = GetTokenFromID(currentEvent.PrizeData);
			// An unknown token ID leaves the icon and name null, and the prize menu is updated
			// with those nulls.
			if (token != null)
			{
				prizeIcon = token.Icon;
				prizeName = game.Director.UserSettings.Tokens.GetTokenEntityName(token);
			}
		}
		prizeMenu.UpdateUI(currentEvent.Prize, currentEvent.PrizeAmount, prizeIcon, prizeName);
	}

	void UpdateMissionItems()
	{
		for(int i = 0; i < missionItems.Length; i++)
		{
			MissionItem item = missionItems[i];
			
			// Items past the active mission count are hidden. For example, with three pivots and
			// two missions, indices 0 and 1 are initialized and index 2 is deactivated.
			bool active = i < game.Director.UserSettings.DailyEvent.Missions.ActiveMissions.Count;
			item.gameObject.SetActive(active);
			if(active)
			{
				item.Initialize(game, i, game.Director.UserSettings.DailyEvent.Missions.ActiveMissions[i], null, false, true, string.Empty, false);
			}
		}
	}

	void ClaimClicked(UIEvent e)
	{
		if (claimClicked)
			return;
		if (game.Director.UserSettings.DailyEvent.CurrentEvent == null)
			return;
		
		claimClicked = true;
		
		// The prize is marked claimed and saved before the reward view plays, so the claim is
		// stored before any animation runs.
		game.Director.UserSettings.DailyEvent.ClaimPrize();
		
		game.SaveUserSettings();
		
		FiberCtrl.Pool.Run(ClaimPrize(game.Director.UserSettings.DailyEvent.CurrentEvent, () =>
		{ 
			claimClicked = false;
			UpdateUI();
		})); // Use event directly to prevent PrizeClaimed state changes.
	}

	/// <summary>
	/// Linear search over the configured tokens; it returns null when no ID matches, and callers
	/// then skip the token display or reward.
	/// </summary>
	TokenDefinition GetTokenFromID(string id)
	{
		for (int i = 0; i < game.Director.ConfigurationManager.Config.Tokens.Count; i++)
		{
			var token = game.Director.ConfigurationManager.Config.Tokens[i];
			if(token.ID == id)
			{
				return token;
			}
		}

		return null;
	}

	/// <summary>
	/// Maps currency and boost prizes to a single ShopItem carrying the prize amount; any other
	/// prize type yields an empty list, and ClaimPrize then shows no view.
	/// </summary>
	List<ShopItem> GetShopItemListFromDailyEvent(DailyEventDefinition dailyEvent)
	{
		List<ShopItem> list = new List<ShopItem>();

		switch (dailyEvent.Prize)
		{
			case DailyEventPrize.Bucks:
				ShopItem bucks = new ShopItem();
				bucks.Type = ShopItemType.BuyDiamonds;
				bucks.Amount = dailyEvent.PrizeAmount;
				list.Add(bucks);
				break;
			case DailyEventPrize.Coins:
				ShopItem coins = new ShopItem();
				coins.Type = ShopItemType.BuyCoins;
				coins.Amount = dailyEvent.PrizeAmount;
				list.Add(coins);
				break;
			case DailyEventPrize.FinalBlast:
				ShopItem finalBlast = new ShopItem();
				finalBlast.Type = ShopItemType.FinalBlast;
				finalBlast.Amount = dailyEvent.PrizeAmount;
				list.Add(finalBlast);
				break;
			case DailyEventPrize.Headstart:
				ShopItem headstart = new ShopItem();
				headstart.Type = ShopItemType.Headstart;
				headstart.Amount = dailyEvent.PrizeAmount;
				list.Add(headstart);
				break;
			case DailyEventPrize.Shield:
				ShopItem shield = new ShopItem();
				shield.Type = ShopItemType.Shield;
				shield.Amount = dailyEvent.PrizeAmount;
				list.Add(shield);
				break;
		}

		return list;
	}

	/// <summary>
	/// Plays the reward view for the event's prize, polling each frame until the view reports
	/// Finished, then calls finished whichever branch ran.
	/// </summary>
	IEnumerator ClaimPrize(DailyEventDefinition dailyEvent, System.Action finished)
	{
		if(dailyEvent.Prize == DailyEventPrize.GearBox || dailyEvent.Prize == DailyEventPrize.SuperGearBox)
		{
			GearBoxView.BoxType boxType = dailyEvent.Prize == DailyEventPrize.GearBox
				? GearBoxView.BoxType.Gear
				: GearBoxView.BoxType.SuperGear;
			
			// Boxes open one after another: a PrizeAmount of 3 pushes three views in sequence,
			// each awaited; 0 shows none.
			for(int i=0;i<dailyEvent.PrizeAmount;i++)
			{
				var view = game.GameMenu.OverlayViews.PushView<GearBoxView>();
				view.Show(boxType, null);
				while(!view.Finished) yield return null;
			}
		}
		else if(dailyEvent.Prize == DailyEventPrize.Token)
		{
			var tokenToGive = GetTokenFromID(dailyEvent.PrizeData);
			if (tokenToGive != null)
			{
				var view = game.GameMenu.OverlayViews.PushView<GearBoxView>();
				view.CustomTokenToGive = tokenToGive;
				view.CustomTokenAmount = dailyEvent.PrizeAmount;
				view.Show(GearBoxView.BoxType.Custom, null);
				while(!view.Finished) yield return null;
			}
		}
		else
		{
			List<ShopItem> customList = GetShopItemListFromDailyEvent(dailyEvent);
			if (customList != null && customList.Count > 0)
			{
				GearBoxView gearBoxView = game.GameMenu.OverlayViews.PushView<GearBoxView>();
				gearBoxView.CustomBoxList = customList;
				gearBoxView.Show(GearBoxView.BoxType.Custom, null);
				while(!gearBoxView.Finished) yield return null;
			}
		}
		
		finished();
	}
	
	void Update()
	{
		if(game == null) return;
		if(game.Director.UserSettings.DailyEvent.HasEndTime == false) return;
		
		// Limits the check to about once a second, because lastTime only advances when this block
		// runs.
		if(Time.time - lastTime > 1)
		{
			lastTime = Time.time;
			game.Director.UserSettings.DailyEvent.CheckForChanges();
			
			UpdateTimer();
		}
	}
	
	float lastTime;
	int lastDays;
	
	void UpdateTimer()
	{
		// Compares local time with EndTime; days is the whole-day part, so 1 day 5 hours left
		// gives 1.
		TimeSpan timePeriod = game.Director.UserSettings.DailyEvent.EndTime - DateTime.Now;
		int days = timePeriod.Days;
		
		// Past the end time the label is blanked rather than showing negative values.
		if(timePeriod.TotalSeconds < 0)
		{
			endTimer.text = string.Empty;
			return;
		}
		
		bool prizeClaimed = game.Director.UserSettings.DailyEvent.PrizeClaimed;
		
		// Today
		if (days < 1)
		{
			endTimer.text = string.Format(Language.Get(prizeClaimed 
			                                           ? "DAILY_EVENT_NEXT_TIMER" : "END_TIMER"), timePeriod.Hours, timePeriod.Minutes, timePeriod.Seconds);
		}
		// Multiple days
		else if (days != lastDays)
		{
			// The day text is rewritten only when the day count changes, not on every one-second
			// tick.
			lastDays = days;
			// Shows days+1 so a partial day counts as a full one: 1 day 5 hours left displays 2.
			endTimer.text = string.Format(Language.Get(prizeClaimed 
			                                            ? "DAILY_EVENT_NEXT_TIMER_DAYS" : "END_TIMER_DAYS"), days+1);
		}
	}

	void OnEnable()
	{
		// game stays null until Initialize, so any enable before that skips the subscription.
		if(game == null) return;
		game.Director.UserSettings.DailyEvent.DailyEventChanged += HandleDailyEventChanged;
	}
	
	void OnDisable()
	{
		if(game == null) return;
		game.Director.UserSettings.DailyEvent.DailyEventChanged -= HandleDailyEventChanged;
	}
	
	void HandleDailyEventChanged ()
	{
		UpdateUI();
	}


	bool signing;
	void signInClicked(UIEvent e)
	{
		// Prevents a second SignInView from being pushed while one is open; signIn clears the flag
		// once the view finishes.
		if(signing) return;
		FiberCtrl.Pool.Run(signIn());
	}

	IEnumerator signIn() {
		signing = true;
		var view = game.GameMenu.OverlayViews.PushView<SignInView>();
		while(!view.Finished) yield return null;
		signing = false;
	}
}
