/*
 * Drives one mission row in a menu list. It shows the mission's title, description, progress text
 * and one medal per reward point, and shows or hides the claim, skip, level-up and go-to-shop
 * controls from the mission's state and the screen it is on. Initialize must run first: it stores
 * the game and context flags and creates the medal list that UpdateUI fills. The row subscribes to
 * its mission's ProgressChanged and rebuilds itself when the mission completes. Claim and skip
 * clicks go out as events. Level-up clicks upgrade or buy a board, or open a shop tab, and
 * coroutines animate medals and slide the row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionItem : MonoBehaviour
{
    public UILabel					title;
	public UILabel					description;
	public TextureQuad				icon;
	public UILabel					amountLeft;
	public UILabel					priceLabel;
    public UILabel                  levelUpPriceLabel;
    public GameObject               buyIconCoins;
    public GameObject               buyIconBucks;
    public UILabel                  levelUpPriceBuyLabel;

	public AnimationCurve			rewardMovement;
	public AnimationCurve			moveOut, moveIn;

	public Transform				ClaimButton;
	public Transform				SkipButton;

	public GameObject				LevelUpPivot;
	public Transform				LevelUpButton;
	public Transform				BuyLevelUpButton;

	public Transform				MedalsPivot;
	public GameObject				Medal;

	public UISlicedSprite			skipButtonBackground;
    public GameObject               gotoShopButton;

	private Mission					currentMission;

    public GameObject               checkmark;

    public event System.Action<MissionItem> ClaimClicked;
	public event System.Action<MissionItem> SkipClicked;

	public Mission CurrentMission {
		get {
			return currentMission;
		}
	}

	/// <summary>
	/// Medal clones in left-to-right order once UpdateUI finishes, so index 0 is the leftmost one;
	/// MoveMedal, ShowMedal and HideMedal index into it.
	/// </summary>
	private List<GameObject> medals;

	/// <summary>
	/// When false, the claim button stays hidden and IsMissionGotoShop always returns false.
	/// </summary>
	private bool claimingEnabled;
    private bool isFromPauseMenu;
    private bool favoriteLevelUpMissions;
    public bool FavoriteLevelUpMissions { get { return favoriteLevelUpMissions; } }

	public int MedalsCount {
		get {
			return medals.Count;
		}
	}

    Game game;

    public void Initialize(Game game, int index, Mission mission, RankBar rankBar, bool claimingEnabled, bool isFromPauseMenu, string price, bool favoriteLevelUpMissions)
	{
        this.game = game;
		this.claimingEnabled = claimingEnabled;
        this.isFromPauseMenu = isFromPauseMenu;
        this.favoriteLevelUpMissions = favoriteLevelUpMissions;


		// Hides the template so only the clones made in UpdateUI are visible.
		Medal.SetActive(false);
		
		medals = new List<GameObject>();
		
		UpdateUI(mission, price);
	}

    public void DisableButtons()
    {
        SkipButton.gameObject.SetActive(false);
        ClaimButton.gameObject.SetActive(false);
        LevelUpPivot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Set while a level-up request is running so repeated clicks are ignored until the board
    /// callback clears it.
    /// </summary>
    bool isLevelingUp = false;
	
	public void UpdateUI(Mission mission, string price)
    {
        // Detaches from the previous mission so an old mission can no longer rebuild this row.
        if (currentMission != null)
        {
            currentMission.ProgressChanged -= HandleProgressChanged;
        }
        currentMission = mission;
        if(currentMission!=null)
        {
            // Removing before adding keeps a single subscription when the same mission is passed
            // in again.
            currentMission.ProgressChanged -= HandleProgressChanged;
            currentMission.ProgressChanged += HandleProgressChanged;
        }

		// A null mission hides the whole row, and currentMission is left null.
		if(mission == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		title.text = mission.Definition.FormattedTitle;
        gotoShopButton.SetActive(false);

		// Only ordinary missions set priceLabel. Level-up missions fill their own labels, and
		// LevelUpPowerup and BuySuperBox show just the description.
		if(!mission.Definition.IsLevelUpMission)
		{
			description.text = mission.Definition.FormattedDescription;
			priceLabel.text = price;
		}
		else
		{
			if(mission.Definition.Objective == GameEventType.LevelUpBoard)
			{
				UpdateBoardData(mission);
			}
            else if (mission.Definition.Objective == GameEventType.LevelUpPowerup)
            {
                UpdateSuperBoxData(mission);
            }
            else if (mission.Definition.Objective == GameEventType.BuySuperBox)
            {
                UpdateSuperBoxData(mission);
            }
		}

		bool isMissionComplete = mission.IsComplete;

        // Claim shows only for complete missions with claiming enabled. Skip and the level-up
        // pivot show only for incomplete missions outside the pause menu, split by mission kind.
        // The checkmark marks complete missions inside the pause menu.
        ClaimButton.gameObject.SetActive(isMissionComplete && claimingEnabled);
		amountLeft.gameObject.SetActive(!isMissionComplete);
        SkipButton.gameObject.SetActive(!isMissionComplete && !mission.Definition.IsLevelUpMission && !isFromPauseMenu);
        LevelUpPivot.gameObject.SetActive(!isMissionComplete && (mission.Definition.IsLevelUpMission) && !isFromPauseMenu);

        checkmark.SetActive(isMissionComplete && isFromPauseMenu);

        bool gotoShop = IsMissionGotoShop(mission);

        if (gotoShop)
        {
            LevelUpButton.gameObject.SetActive(false);
            BuyLevelUpButton.gameObject.SetActive(false);
        }

        gotoShopButton.SetActive(IsMissionGotoShop(mission));

        // Missions that do not carry over across sessions show no progress on the main menu.
        // High-score missions show the last score against the tournament best.
        if (!mission.Definition.acrossSessions && game.CurrentState==Game.State.MainMenu)
            amountLeft.text = string.Empty;
        else
            if (mission.Definition.Objective == GameEventType.BeatOwnHighScore)
                amountLeft.text = GetProgressStringForHighscoreMission(mission);
            else
                amountLeft.text = mission.FormattedProgress;
		
		// Removes every medal under the pivot, so repeated refreshes do not stack medals.
		List<Transform> childMedals = new List<Transform>();
		foreach(Transform childMedal in MedalsPivot)
		{
			childMedals.Add(childMedal);
		}
		
		foreach(Transform childMedal in childMedals)
		{
			Destroy(childMedal.gameObject);
		}
		
		medals.Clear();
		for(int i = 0; i < mission.Definition.Reward; i++)
		{
			GameObject newMedal = (GameObject)Instantiate(Medal);
			var oldScale = newMedal.transform.localScale;
			
			// Setting parent keeps the world transform and changes localScale, so the template's
			// local scale is put back.
			newMedal.transform.parent = MedalsPivot;
            newMedal.transform.localScale = oldScale;
			// Each clone sits one template width further left, with z -1. With a scale x of 0.5
			// and a reward of 3, the x values are 0, -0.5 and -1.0.
			newMedal.transform.localPosition = new Vector3(-Medal.transform.localScale.x*i,0,-1);
			
			newMedal.SetActive(true);
			
			medals.Add(newMedal);
		}

		// After reversing, index 0 is the leftmost medal, the one made last.
		medals.Reverse();
	}

    /// <summary>
    /// Refreshes only an active row and only once the mission is complete, with an empty price
    /// string.
    /// </summary>
    void HandleProgressChanged(Mission obj)
    {
        if (!gameObject.activeSelf)
            return;
        if(obj.IsComplete)
             UpdateUI(currentMission, "");
    }

    /// <summary>
    /// Reads the objective of currentMission, not the argument. It is true for BuySuperBox and
    /// LevelUpPowerup missions when claiming is enabled.
    /// </summary>
    public bool IsMissionGotoShop(Mission mission)
    {
        if (!claimingEnabled)
            return false;

        return currentMission.Definition.Objective == GameEventType.BuySuperBox || currentMission.Definition.Objective == GameEventType.LevelUpPowerup;
    }

	/// <summary>
	/// Has no effect when there is no mission or the mission is already complete. Otherwise the
	/// skip button turns gray while a claim is pending and orange otherwise.
	/// </summary>
	public void SetClaimingNeeded(bool claimingNeeded)
	{
		if(currentMission == null)
			return;
		
		if(currentMission.IsComplete)
			return;

		skipButtonBackground.spriteName		= claimingNeeded ? "btn_gray" : "btn_orange";

        // The shop shortcut needs three things: a menu state other than Playing, no pending claim,
        // and a shop-type mission.
        bool gotoShop = game.CurrentState != Game.State.Playing && !claimingNeeded && IsMissionGotoShop(currentMission);
        gotoShopButton.SetActive(gotoShop);
	}

    /// <summary>
    /// Passes this row to the subscribers so the listener knows which mission was clicked. Nothing
    /// happens when there are none.
    /// </summary>
    void ClaimButtonClicked(UIEvent e)
    {
        if (ClaimClicked != null)
            ClaimClicked(this);
    }

    void SkipButtonClicked(UIEvent e)
    {
        if (SkipClicked != null)
            SkipClicked(this);
    }

    /// <summary>
    /// Moves the medal in world space over 0.3 s with ease-in-out, then hides it. The index must be
    /// valid, because medals[index] here has no bounds check.
    /// </summary>
    public IEnumerator MoveMedal(int index, Vector3 destPosition)
    {
        yield return FiberAnimations.MoveTransform(medals[index].transform, medals[index].transform.position, destPosition, AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f), 0.3f);
        HideMedal(index);
    }

    /// <summary>
    /// Indexes at or beyond Count and destroyed medals are ignored. A negative index would still
    /// throw.
    /// </summary>
    public void ShowMedal(int index)
    {
        if ((index < medals.Count) && (medals[index] != null))
        {
            medals[index].SetActive(true);
        }
    }

    public void HideMedal(int index)
    {
        if ((index < medals.Count) && (medals[index] != null))
        {
            medals[index].SetActive(false);
        }
    }
	
	public void StartClaim()
	{
		ClaimButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Slides the row 4 local units to the left over 0.4 s.
	/// </summary>
	public IEnumerator MoveOut()
	{
		yield return FiberAnimations.MoveLocalTransform(transform, transform.localPosition, transform.localPosition + new Vector3(-4.0f, 0.0f, 0.0f), moveOut, 0.4f);
	}
	
	public IEnumerator MoveIn()
	{
		// Slides the row 4 local units to the right, back to where MoveOut started.
		yield return FiberAnimations.MoveLocalTransform(transform, transform.localPosition, transform.localPosition + new Vector3(4.0f, 0.0f, 0.0f), moveOut, 0.4f);
	}

    void LevelUpClicked(UIEvent e)
    {
        if (isLevelingUp)
            return;
        isLevelingUp = true;

        if (currentMission.Definition.Objective == GameEventType.LevelUpBoard)
        {
            Board board;
            BoardDefinition nextBoardDef;
            int upgradePrice;
            // The call returns false when the current board can still be upgraded. That upgrades
            // the board; otherwise the next board is bought. Both callbacks clear the flag and
            // refresh the row only on success.
            if (!game.Director.UserSettings.Boards.TryFindNextBuyableBoard(game.Director.UserSettings.Boards.Current, game.Director.boardDatabase, out board, out upgradePrice, out nextBoardDef))
            {
                game.Director.boardDatabase.UpgradeBoard(game, board, (succed) => { isLevelingUp = false; if (succed) { this.UpdateUI(currentMission, ""); } });
            }
            else
            {
                game.Director.boardDatabase.BuyBoard(game, nextBoardDef, (succed) => { isLevelingUp = false; if (succed) { this.UpdateUI(currentMission, ""); } });
            }

        }
        else if (currentMission.Definition.Objective == GameEventType.BuySuperBox ||
                 currentMission.Definition.Objective == GameEventType.LevelUpPowerup)
        {
            if (game.CurrentState == Game.State.Playing)
                return;

            // From the main menu the AllShop tab opens at once. From other states the tab is
            // queued through TabToFocus, and the game-over view moves on to the menu.
            if (game.CurrentState == Game.State.MainMenu)
                game.GameMenu.GetView<MainMenuView>().tabs.ShowTab("AllShop");
            else
            {
                game.GameMenu.GetView<MainMenuView>().TabToFocus = "AllShop";
                game.GameMenu.GetView<GameOverView>().NextClicked(new UIEvent());
            }

            // LevelUpPowerup opens the upgrade panel; BuySuperBox and anything else open the other
            // panel.
            MainMenuAllShop.AllShopTab tab = MainMenuAllShop.AllShopTab.otherPanel;
            if (currentMission.Definition.Objective == GameEventType.BuySuperBox)
                tab = MainMenuAllShop.AllShopTab.otherPanel;
            if (currentMission.Definition.Objective == GameEventType.LevelUpPowerup)
                tab = MainMenuAllShop.AllShopTab.upPanel;

            game.GameMenu.GetView<MainMenuView>().allShop.toTab(tab);   
                        
            isLevelingUp = false;
        }
    }

    /// <summary>
    /// Without an active tournament score the text is the login label. A best score of 0 gives an
    /// empty string. Otherwise it reads last/best, for example 1200/3500, where last is 0 when
    /// there is no session.
    /// </summary>
    string GetProgressStringForHighscoreMission(Mission mission) 
    {
        CloudScore activeScore = game.Director.TournamentManager.GetActiveTournamentScore();
        if (activeScore != null)
        {
            int lastScore = game.Session != null ? game.Session.FinalScoreAfterGameOverView : 0;
            if (activeScore.Score > 0)
                return string.Format("{0}/{1}", lastScore, activeScore.Score);

            return string.Empty;
        }
        else
            return Language.Get("BUTTON_LOGIN");
    }

    /// <summary>
    /// Puts the localized title of an upgradable powerup into {name} and shows its coin price with
    /// the level-up button. If no upgradable powerup is found, the description is left as defined.
    /// </summary>
    void UpdatePowerupData(Mission mission)
    {
        PowerupType powerupType;
        int level = 0;
        string descr = mission.Definition.FormattedDescription;
        if (game.Director.UserSettings.Powerups.TryFindUpgradablePowerup(out powerupType, out level))
        {
            ShopItem item = game.Director.ConfigurationManager.Config.FindShopItemWithPowerup(powerupType);
            descr = descr.Replace("{name}", Language.Get(item.Title));
            
            levelUpPriceLabel.text = item.GetActualCoinPrice(game).ToString();
            if (!mission.IsComplete)
            {
                LevelUpButton.gameObject.SetActive(true);
                BuyLevelUpButton.gameObject.SetActive(false);
            }
        }
		description.text = descr;
    }

	void UpdateBoardData( Mission mission )
	{
		string descr = mission.Definition.FormattedDescription;
		
		Board board ;
        BoardDefinition nextBoardDef;
        int upgradePrice;
        // A false result means the current board is upgradable. Its name fills {name}, the upgrade
        // price is shown, and the level-up button shows for incomplete missions.
        if (!game.Director.UserSettings.Boards.TryFindNextBuyableBoard(game.Director.UserSettings.Boards.Current, game.Director.boardDatabase, out board, out upgradePrice, out nextBoardDef))
        {
			descr = descr.Replace("{name}", board.Definition.Name);
			
            levelUpPriceLabel.text = upgradePrice.ToString();
            description.text = descr;
	        if(!mission.IsComplete)
	        {
				LevelUpButton.gameObject.SetActive(true);
				BuyLevelUpButton.gameObject.SetActive(false);
	        }
        }
        else
        {
            // If nothing can be bought either, the progress is set to the goal to finish the
            // mission, and the description and buttons are left untouched.
            if (nextBoardDef == null)
            {
                // no board can be bought or made better, so set mission to Done;
                mission.Progress = mission.Definition.Goal;
                return;
            }

            descr = string.Format(Language.Get("BUY_BOARD_DESCR"), nextBoardDef.NameCN);

            // A bucks price above 0 takes precedence. A board costing 0 bucks and 500 coins shows
            // the coin icon and 500.
            if (nextBoardDef.Price.BucksPrice > 0)
            {
                buyIconCoins.SetActive(false);
                buyIconBucks.SetActive(true);
                levelUpPriceBuyLabel.text = nextBoardDef.Price.BucksPrice.ToString();
            }
            else
            {
                buyIconCoins.SetActive(true);
                buyIconBucks.SetActive(false);
                levelUpPriceBuyLabel.text = nextBoardDef.Price.CoinPrice.ToString();
            }

            description.text = descr;

            if(!mission.IsComplete)
            {
                LevelUpButton.gameObject.SetActive(false);
                BuyLevelUpButton.gameObject.SetActive(true);
            }

        }
	}

	/// <summary>
	/// Covers both shop-type objectives; their buttons are handled by IsMissionGotoShop in
	/// UpdateUI.
	/// </summary>
	void UpdateSuperBoxData( Mission mission )
	{
		description.text = mission.Definition.FormattedDescription;
	}
}
