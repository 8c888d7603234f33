using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the mission rows, the rank bar, claiming and skipping, and unlocking a capped rank.
/// </summary>
public class MissionPanel : MonoBehaviour
{
    public event System.Action<MissionPanel> ClaimingNeededChanged;

    public event System.Action RankedUp;

	public RankBar					rankBar;

	public Instantiator2[]	missions;
	public GameObject				missionItemPrefab;

	public GameObject				characterMaxedOutPivot;
	public GameObject				characterNotMaxedOutPivot;

	public GameObject				rankNotMaxedOut;
    public GameObject               rankMaxedOut;
    public UILabel                  rankMaxedOutDescription;
	public UILabel					rankMaxedOutCoinPrice;
	public UILabel					rankMaxedOutBucksPrice;
	public UILabel					rankNextRankCount;

    public GameObject unlockButton;
    public GameObject unlockButtonBucks;
    public GameObject orWord;

    public Transform centerPivot;
    public Transform notOutfitsButtonPivot;

	Game							game;
	ShopItem						unlockRankShopItem;

	
	bool							claimingNeeded;
	
	int								missionsToClaim = 0;
	/// <summary>
	/// Setting the value always refreshes rows and restarts the hint hand; the change event fires
	/// only when the value really changes.
	/// </summary>
	public bool ClaimingNeeded { get { return claimingNeeded; } set { 
		bool hasStateChanged = claimingNeeded != value;
		
		claimingNeeded = value;
		
		for(int i = 0; i < missions.Length; i++)
		{
			var missionItem = missions[i].GetInstanceAs< MissionItem >();
			missionItem.SetClaimingNeeded(claimingNeeded);
		}
		
        if (handFiber != null)
            handFiber.Terminate();

		// The hint hand is only for touch input, not joystick.
		if(claimingNeeded && !ControllerInputManager.Instance.IsJoystickPresent)
			handFiber = new Fibers.Fiber(HandLogic(), Fibers.FiberBucket.Manual);
		
		if(!hasStateChanged)
			return;

        if (ClaimingNeededChanged != null)
            ClaimingNeededChanged(this);
	} }
	
	ShopItem						missionShopItem;
	bool							claimingEnabled;
    bool                            isFromPauseMenu;

	
	public void Initialize(Game game, bool claimingEnabled, bool isFromPauseMenu = false)
    {
		this.game = game;
		this.claimingEnabled = claimingEnabled;
        this.isFromPauseMenu = isFromPauseMenu;

        unlockButton.SetActive(!isFromPauseMenu);
        unlockButtonBucks.SetActive(!isFromPauseMenu);
        orWord.SetActive(!isFromPauseMenu);

        List<Mission> missionItems = game.Director.UserSettings.Characters.Current.Missions.ActiveMissions;
        // Level-up missions sort last; other missions sort by ID.
        missionItems.Sort((x, y) => {
                                        if(x.Definition.IsLevelUpMission)
                                            return 1;
                                        if (y.Definition.IsLevelUpMission)
                                            return -1;

                                        return x.Definition.ID.CompareTo(y.Definition.ID);
                                    });
        

        rankBar.UpdateBar(game);
		
		missionShopItem = game.Director.ConfigurationManager.Config.MissionItems.Count > 0 ? game.Director.ConfigurationManager.Config.MissionItems[0] : null;
		
		string price = missionShopItem != null ? missionShopItem.GetFormattedPrice(game.Director.InAppPurchaseManager) : string.Empty;
        missionsToClaim = 0;

        for (int i = 0; i < missions.Length; i++)
        {
            bool hasAMission = i < missionItems.Count;
            if (hasAMission)
            {
                // Rows are created on demand here, not automatically.
                missions[i].DisableAutomaticInstanceCreation = true;
                var missionItem = missions[i].GetInstanceAs<MissionItem>();
                // The third row (index 2) is the one flagged to favour level-up missions when
                // replaced.
                missionItem.Initialize(game, i, missionItems[i], rankBar, claimingEnabled, isFromPauseMenu, price, i == 2);
                if (game.Director.UserSettings.TutorialActive && isFromPauseMenu)
                    missionItem.DisableButtons();

                // Remove then add so calling Initialize again does not double the handlers.
                missionItem.ClaimClicked -= HandleMissionItemClaimClicked;
                missionItem.ClaimClicked += HandleMissionItemClaimClicked;
                missionItem.SkipClicked -= HandleMissionItemSkipClicked;
                missionItem.SkipClicked += HandleMissionItemSkipClicked;

                if (missionItems[i].IsComplete)
                {
                    missionsToClaim++;
                }
            }
            else
            {
                missions[i].gameObject.SetActive(false);
            }
        }

		animateFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		
		missionItemPrefab.SetActive(false);
		
		var rank = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);
		bool maxedOut = game.Director.UserSettings.Characters.Current.IsCharacterRankMaxedOut(rank);
		characterMaxedOutPivot.SetActive(maxedOut == true);
		characterNotMaxedOutPivot.SetActive(maxedOut == false);
		
		// Claiming is not demanded while the rank is capped or fully maxed out, since medals could
		// not raise the rank.
		ClaimingNeeded = missionsToClaim > 0 && maxedOut == false && !rank.wasMaxedOut;
		
		if(!maxedOut)
		{
			rankNotMaxedOut.SetActive(rank.wasMaxedOut == false);
			rankMaxedOut.SetActive(rank.wasMaxedOut);
			if(rank.wasMaxedOut)
			{
                rankMaxedOutDescription.text        = string.Format(Language.Get("CHARACTER_RANK_LOCKED"), rank.nextRank);
				rankNextRankCount.text			= string.Format("+{0}", rank.nextRank);
				
				unlockRankShopItem 				= CreateUnlockRankShopItem(false, true);
				rankMaxedOutCoinPrice.text 		= unlockRankShopItem.CoinPrice.FormatNumber(true);
				rankMaxedOutBucksPrice.text 	= Language.FormatNumber(unlockRankShopItem.DiamondPrice);
			}
		}
	}

    public void SetOutfitsButtonAvailable(bool isAvailable)
    {
        centerPivot.localPosition = isAvailable ? Vector3.zero : notOutfitsButtonPivot.localPosition;
    }

    public void StopHand()
    {
        if (handFiber != null)
            handFiber.Terminate();
    }

	#region MissionItem Event Handler

    void HandleMissionItemClaimClicked(MissionItem missionItem)
	{
        if (IsAnimating)
            return;

        game.Director.Sounds.claimClicked.Play();

        // Every claim runs on animateFiber, so IsAnimating turns away a second claim until this
        // one finishes.
        animateFiber.Start(ResolveMission(missionItem));


	}
    void HandleMissionItemSkipClicked(MissionItem missionItem)
    {
        if (IsAnimating)
            return;
        
        if (isSkipping)
            return;
        // Skipping waits until every finished mission has been claimed.
        if (ClaimingNeeded)
            return;

        isSkipping = true;

        FiberCtrl.Pool.Run(Claiming(missionItem));
	}
	
	#endregion

    Fibers.Fiber animateFiber;
    Fibers.Fiber handFiber;
    bool isSkipping;

    /// <summary>
    /// Reads animateFiber, so Initialize must run before any click reaches the handlers.
    /// </summary>
    bool IsAnimating { get { return !animateFiber.IsTerminated; } }

    /// <summary>
    /// Both fibers use the manual bucket and only advance here.
    /// </summary>
    void Update()
    {
        if (animateFiber != null)
            animateFiber.Step();

        if (handFiber != null)
            handFiber.Step();
    }

    void OnDestroy()
    {
        if (handFiber != null)
            handFiber.Terminate();
        handFiber = null;
    }

    void NextRankButtonClicked(UIEvent e)
    {
        game.GameMenu.OverlayViews.PushView<LevelUpDescripView>().Show();
    }
	
	/// <summary>
	/// Flies each medal to the rank bar, adds medals one by one, handles rank-ups, then replaces
	/// the mission.
	/// </summary>
	IEnumerator ResolveMission(MissionItem missionItem)
	{
		missionItem.StartClaim();

        if (handFiber != null)
            handFiber.Terminate();
		
		bool maxLevelReached = false;
		int i;
		for(i = 0; i < missionItem.MedalsCount; i++)
		{
			var rank = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);
			int previousRank = rank.rank;
			// The target slot is taken before adding the medal, so each medal lands on the next
			// empty slot.
			SlotProgressBarSlot destSlot = rankBar.medals.GetSlot(rankBar.medals.Progress);
			
			// Input is blocked during the flight so no other button can change state mid-claim.
			UICamera.DisableInput();
				yield return missionItem.MoveMedal(i, destSlot.transform.position);
			UICamera.EnableInput();
			
            game.Director.Sounds.medalHit.Play();

			
			game.Director.UserSettings.Characters.Current.Medals++;
			
			rank = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);
			
			int nextRank = rank.rank;

			if(nextRank > previousRank || game.Director.rankDatabase.IsRankResultMaxedOut(rank))
            {
                if (game.Director.UserSettings.Characters.IsAnyCharacterMaxedOut(game.Director.rankDatabase))
                    game.Director.GameEventManager.FireEvent(GameEventType.MaxOutAnyCharacter);

                missionItem.ShowMedal(i);

                game.Director.Analytics.LogCharacterRankUp(game.Director.UserSettings.Characters.Current.Definition.Name, nextRank);

                yield return AdProviderKiip.ShowCharacterRankUpView(game, game.Director.UserSettings.Characters.Current);

                if(RankedUp != null)
                    RankedUp();

                missionItem.HideMedal(i);
                
                // A capped rank stops claiming; the remaining medals are not added.
                if(rank.wasMaxedOut)
                {
                    maxLevelReached = true;
                    break;
                }
            }
			
			rankBar.UpdateBar( game );
		}
		
		UICamera.DisableInput();

		if(!maxLevelReached)
			yield return missionItem.MoveOut();
	
		// The evaluator is set only for this call, so new missions are picked against the player's
		// current boards and powerups.
		game.Director.UserSettings.Characters.Current.Missions.MissionEvaluator = MissionEvaluator;
        Mission newMission = game.Director.UserSettings.Characters.Current.Missions.ResolveMissionAndCreateNew(missionItem.CurrentMission, missionItem.FavoriteLevelUpMissions);
		game.Director.UserSettings.Characters.Current.Missions.MissionEvaluator = null;
        
		game.SaveUserSettings();
		
		string price = missionShopItem != null ? missionShopItem.GetFormattedPrice(game.Director.InAppPurchaseManager) : string.Empty;
		
		
		missionItem.UpdateUI(newMission, price);
		
		missionsToClaim--;
		ClaimingNeeded = missionsToClaim > 0 && !maxLevelReached;
		
		
		if(!maxLevelReached)
			yield return missionItem.MoveIn();

		UICamera.EnableInput();

        ControllerInputManager.Instance.RefreshGroups();
		
		game.Director.UserSettings.Characters.Current.CheckForMaxedOut(game.Director.rankDatabase);

        // At the cap the whole panel is rebuilt to show the locked-rank view.
        if (maxLevelReached)
            Initialize(game, claimingEnabled, isFromPauseMenu);
	}

	/// <summary>
	/// Leaves out missions that cannot be done now: nothing left to upgrade, an unowned powerup, or
	/// no valid Facebook session.
	/// </summary>
	bool MissionEvaluator(MissionDefinition mission)
	{
        switch(mission.Objective)
        {
            case GameEventType.LevelUpBoard:
                return !game.Director.UserSettings.Boards.IsEveryThingUpgraded(game.Director.boardDatabase);
            case GameEventType.LevelUpPowerup:
                {
                    PowerupType t;
                    int l;
                    return game.Director.UserSettings.Powerups.TryFindUpgradablePowerup(out t, out l);
                }
            case GameEventType.PickupRocket:
                if(game.Director.UserSettings.Powerups.GetPowerupLevel(PowerupType.Rocket) == 0)
                    return false;
                break;
            case GameEventType.PickupCloud:
                if(game.Director.UserSettings.Powerups.GetPowerupLevel( PowerupType.Cloud ) == 0)
                    return false;
                break;
            case GameEventType.PickupMagnet:
                if(game.Director.UserSettings.Powerups.GetPowerupLevel( PowerupType.Magnet ) == 0)
                    return false;
                break;
            case GameEventType.PickupShield:
                if(game.Director.UserSettings.Powerups.GetPowerupLevel( PowerupType.Shield ) == 0)
                    return false;
                break;
            case GameEventType.PickupScoreDoubler:
                if(game.Director.UserSettings.Powerups.GetPowerupLevel( PowerupType.Score2x ) == 0)
                    return false;
                break;
            case GameEventType.BeatOwnHighScore:
                if (!game.Director.FacebookClient.IsSessionValid)
                    return false;
                break;
        }
        
        return true;
	}

	/// <summary>
	/// Skipping buys the mission shop item and, when paid, runs the same resolve as claiming.
	/// isSkipping is cleared on every path.
	/// </summary>
	IEnumerator Claiming(MissionItem missionItem)
	{
		if(missionShopItem == null)
		{
			isSkipping = false;
			yield break;
		}
		
		bool succes 	= false;
		
		yield return missionShopItem.Purchase(game, (succeded) => { succes = succeded; });
		
		if(succes)
		{
			yield return ResolveMission(missionItem);
		}

		isSkipping = false;
	}
	
	Transform FindClaimButton()
	{
		for(int i = 0; i < missions.Length; i++)
		{
			var missionItem = missions[i].GetInstanceAs<MissionItem>();
            if (missionItem.CurrentMission != null && missionItem.CurrentMission.IsComplete && missionItem.ClaimButton.gameObject.activeSelf)
                return missionItem.ClaimButton;
		}
		return null;
	}
	
	/// <summary>
	/// After 5 s, points at the first visible claim button. The hand is destroyed on OnExit when
	/// the fiber ends or is terminated.
	/// </summary>
	IEnumerator HandLogic()
	{
		yield return FiberHelper.Wait(5.0f);
		
		Transform claimbutton = FindClaimButton();
		if(claimbutton == null)
			yield break;
		
		var hand = game.GameMenu.CreateHand(gameObject, claimbutton.position + new Vector3(1.3f, 0.3f, -1), claimbutton.position + new Vector3(0.1f, 0, -1));
		yield return new Fibers.Fiber.OnExit(()=>{ Destroy(hand.gameObject); hand = null; });
		
		while(game.CurrentState != Game.State.Playing)
			yield return null;
	}

	void CoinUnlockClicked(UIEvent e)
	{
		UnlockRank(true);
	}
	
	void BucksUnlockClicked(UIEvent e)
	{
		UnlockRank(false);
	}

    bool maxedOutButtonClicked = false;

	/// <summary>
	/// The flag blocks a second purchase until the callback returns, whether it succeeded or
	/// failed.
	/// </summary>
	void UnlockRank(bool isCoinPrice)
	{
        if (maxedOutButtonClicked)
            return;

        maxedOutButtonClicked = true;

		unlockRankShopItem = CreateUnlockRankShopItem(isCoinPrice, false);

        FiberCtrl.Pool.Run(unlockRankShopItem.Purchase(game, (succes) => {
            maxedOutButtonClicked = false;
            if (succes)
            {
                game.Director.UserSettings.Characters.Current.UpgradeMaxRank(game.Director.rankDatabase);
                game.SaveUserSettings();
                Initialize(game, true);
            }
        }));
	}

	/// <summary>
	/// setBoth fills both prices for display; a purchase sets only the chosen currency.
	/// </summary>
	ShopItem CreateUnlockRankShopItem(bool isCoinPrice, bool setBoth)
	{
		ShopItem item 	= new ShopItem();
		item.Type 		= ShopItemType.LabelSplitter;

        int realCoinPriceBase = 0;
        int realBucksPriceBase = 0;

        CharacterRankGatePrice gatePice = FindUnlockGatePrice(game.Director.UserSettings.Characters.Current);


        if (gatePice != null)
        {
            realCoinPriceBase = gatePice.CoinPrice;
            realBucksPriceBase = gatePice.BucksPrice;
        }
        else
        {
            // Used when no gate price matches: 100000 coins, and bucks from the config or 5
            // without one.
            realCoinPriceBase = 100000;
            realBucksPriceBase = game.Director.ConfigurationManager.Config != null ? game.Director.ConfigurationManager.Config.CharacterRankDefaultBucksPrice : 5;
        }

        if (setBoth)
        {
            item.DiamondPrice = realBucksPriceBase;
            item.CoinPrice = realCoinPriceBase;
        }
        else
        {
            if (isCoinPrice)
                item.CoinPrice = realCoinPriceBase;
            else
                item.DiamondPrice = realBucksPriceBase;
        }

		return item;
	}

    /// <summary>
    /// A character-specific price wins over an "all" entry; both must match the character's current
    /// MaxRank, names compared case-insensitively.
    /// </summary>
    CharacterRankGatePrice FindUnlockGatePrice(Character character)
    {
        Configuration config = game.Director.ConfigurationManager.Config;

        if (config == null)
            return null;

        if (config.CharacterRankGatePrices == null)
            return null;
        if (config.CharacterRankGatePrices.Count == 0)
            return null;

        string characterNameLower = character.Definition.Name.ToLowerInvariant();

        for (int i = 0; i < config.CharacterRankGatePrices.Count; i++)
        {
            CharacterRankGatePrice price = config.CharacterRankGatePrices[i];
            if (price.Rank == character.MaxRank && price.Character.ToLowerInvariant() == characterNameLower)
                return price;
        }

        for (int i = 0; i < config.CharacterRankGatePrices.Count; i++)
        {
            CharacterRankGatePrice price = config.CharacterRankGatePrices[i];
            if (price.Rank == character.MaxRank && price.Character.ToLowerInvariant() == "all")
                return price;
        }

        return null;
    }
}
