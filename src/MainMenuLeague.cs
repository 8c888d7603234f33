/*
 * Drives the league tab of the main menu. Initialize wires the shared scoreboard to league
 * lookups, creates the participation reward menu, and points the static League callbacks back at
 * this object. It then fills rank, scores and awards from static League fields in setView. While
 * the object is enabled, ActiveLeagueChanged from LeagueManager switches between the not-assigned
 * and assigned layouts and refreshes the title and the qualification labels. The award button
 * calls League.getAward, and the result comes back through getAwardCallBack, which credits
 * currency and saves the settings.
 */
using System;
using UnityEngine;

public class MainMenuLeague : MonoBehaviour
{
    /// <summary>
    /// Raised by EquipScooterClicked, and only when at least one handler is attached.
    /// </summary>
    public event Action EquipButtonClicked;

    /// <summary>
    /// Filled through the delegates assigned in Initialize, so every row's score, rank highlight
    /// and prize comes from LeagueManager.
    /// </summary>
    public MainMenuScoreBoardYes scoreBoard;
    public GameObject scooterSelected;
    public GameObject scooterNotSelected;

    /// <summary>
    /// These three pivots are switched by ActiveLeagueChanged; leagueIsAssignedPivot always ends up
    /// the inverse of leagueNotAssignedYetPivot.
    /// </summary>
    public GameObject leagueNotAssignedYetPivot;
    public GameObject leagueAssignedPivot;
    public GameObject leagueIsAssignedPivot;

    public GameObject goldTitle;
    public GameObject silverTitle;
    public GameObject bronzeTitle;
    public GameObject juniorTitle;

    public GameObject leagueInfoPivot;
    /// <summary>
    /// The three qualify labels are written only while there is no valid league, from the
    /// configured qualification scores.
    /// </summary>
    public UILabel goldQualify;
    public UILabel silverQualify;
    public UILabel bronzeQualify;

    public Instantiator2 participationRewardMenuInstantiator;
    private ParticipationRewardMenu participationRewardMenu;
    /// <summary>
    /// One label per rank type; setView shows only the entry at index League.rankType - 1.
    /// </summary>
    public UILabel[] leagueNames;

    public UILabel rankPos;

    public GameObject medals;

    public UILabel totalScore;
    public UILabel topScore;

    public GameObject getButtonBackground;
    /// <summary>
    /// setView writes exactly five rows, so names, scores and awards each need at least five
    /// entries.
    /// </summary>
    public UILabel[] names;
    public UILabel[] scores;
    public GameObject[] awards;
    public UIButtonSimple getAward;
    public UILabel leagueTime;

    /// <summary>
    /// Null until Initialize runs; the lifecycle hooks and TabShown return early while it is null.
    /// </summary>
    private Game game;
    /// <summary>
    /// If the object is already enabled when this runs, OnEnable has already returned on a null
    /// game, so ActiveLeagueChanged is not subscribed until the next enable.
    /// </summary>
    public void Initialize(Game game)
    {
        this.game = game;
        scoreBoard.Initialize(game);

        // Each delegate replaces whatever the scoreboard held, so this tab owns the scoreboard's
        // lookups from this point on.
        scoreBoard.EndTimerFunction = TimerFunction;
        scoreBoard.GetScoreFunction = GetScoreFunction;
        scoreBoard.GetPlacementFunction = GetPlacementFunction;
        scoreBoard.IsLocalUser = IsLocalUser;

        participationRewardMenuInstantiator.DisableAutomaticInstanceCreation = true;
        participationRewardMenu = participationRewardMenuInstantiator.GetInstanceAs<ParticipationRewardMenu>();
        participationRewardMenu.Initialize(game, game.Director.UserSettings.LeagueParticipationRewards);
        
        // The League class reports getAward results through getAwardCallBack and asks for a redraw
        // through resetLeagueInfo, so both land on this instance.
        League.getAwardCallBack = getAwardCallBack;
        League.resetLeagueInfo = resetLeaugeInfo;
        setView();
    }

    /// <summary>
    /// Reads only the static League fields and the "HiLeagueScore" player pref; LeagueManager is
    /// not consulted here.
    /// </summary>
    private void setView()
    {
        totalScore.text = string.Format("{0}",TactilePlayerPrefs.GetInt("HiLeagueScore"));
        // Every name label is hidden first, then one is shown. For example, rankType 2 shows
        // leagueNames[1], and a rankType above the array length leaves all of them hidden.
        for(int i=0;i<leagueNames.Length;i++)
             leagueNames[i].active = false;
        if(League.rankType <= leagueNames.Length)
            leagueNames[League.rankType-1].active = true;
        rankPos.text = League.userRank;
        topScore.text = League.topScore;
        medals.GetComponent<UISlicedSprite>().spriteName = League.medalsName;

        for( int i = 0; i < 5; i++)
        {
            names[i].text = League.name[i];
            scores[i].text = League.score[i];
            awards[i].GetComponent<UISlicedSprite>().spriteName = League.awardNames[i];
        }

        changeGetButton(League.canReceive);
        leagueTime.text = League.leagueTime;
    }

    /// <summary>
    /// Both branches set the same receiver and scale transform; only the enabled flag and the
    /// background sprite differ between the orange and gray states.
    /// </summary>
    private void changeGetButton(bool enable)
    {
        if (enable)
        {
            getAward.enabled = true;
            getAward.GetComponent<UIButtonSimple>().receiver = gameObject;
            getAward.GetComponent<GenericButton>().scaleTransform = getAward.transform;
            getButtonBackground.GetComponent<UISprite>().spriteName = "btn_orange_play";
        }
        else
        {
            getAward.enabled = false;
            getAward.GetComponent<UIButtonSimple>().receiver = gameObject;
            getAward.GetComponent<GenericButton>().scaleTransform = getAward.transform;
            getButtonBackground.GetComponent<UISprite>().spriteName = "btn_gray";
        }
    }

    private System.DateTime TimerFunction()
    {
        return game.Director.LeagueManager.ActiveLeague.UtcEndTime;
    }

    private CloudScore GetScoreFunction(TactileCloudUser user)
    {
        return game.Director.LeagueManager.GetActiveLeagueScore(user.CloudId);
    }

    /// <summary>
    /// Returns false when there is no valid league. Otherwise it returns true only when the user
    /// has an active-league score that LeagueManager recognises as the player's own.
    /// </summary>
    private bool IsLocalUser(TactileCloudUser user)
    {
        if (!game.Director.LeagueManager.ActiveLeague.IsValid)
            return false;
        CloudScore score = game.Director.LeagueManager.GetActiveLeagueScore(user.CloudId);
        return (score != null && game.Director.LeagueManager.IsOwnScore(score));
    }

	/// <summary>
	/// The league type, cast to int, indexes the configured LeaguePrizes list. For example, with
	/// three entries, a type that casts to 3 gives null, and so does a missing league.
	/// </summary>
	private CompetitionPlacementPrize GetPlacementFunction( int placement )
	{
        if (game.Director.LeagueManager.ActiveLeague == null)
            return null;

        LeagueManager.LeagueState activeLeague = game.Director.LeagueManager.ActiveLeague;
        int leagueTypeIndex = (int)activeLeague.LeagueType;
        CompetitionPrizes leaguePrizes = (leagueTypeIndex >= 0 && leagueTypeIndex < game.Director.ConfigurationManager.Config.LeaguePrizes.Count) ? game.Director.ConfigurationManager.Config.LeaguePrizes[leagueTypeIndex] : null;
		if ( leaguePrizes == null )
			return null;
		
		// The tier depends on how many scores the league holds, and the placement is then looked
		// up within that tier.
		CompetitionPrizeTier tier = leaguePrizes.GetPrizeTier( activeLeague.Scores.Count );

		return tier.GetPlacementPrize( placement );
	}    

    private void OnEnable()
    {
        if (game == null)
            return;

        // Removing the handler before adding it keeps repeated enables from attaching it twice.
        game.Director.LeagueManager.ActiveLeagueChanged -= ActiveLeagueChanged;
        game.Director.LeagueManager.ActiveLeagueChanged += ActiveLeagueChanged;
    }

    private void OnDisable()
    {
        if (game == null)
            return;

        game.Director.LeagueManager.ActiveLeagueChanged -= ActiveLeagueChanged;
    }

    private void TabShown()
    {
        if (game == null)
            return;

        // Asks League to refresh the rank, then runs the league push-view coroutine on the fiber
        // pool.
        League.getRank();
        int iExitCode = -1;
        FiberCtrl.Pool.Run(game.Director.ShowGamePushView(GamePushView.PushWindow.openLeague,(exitCode) => { iExitCode = exitCode; }), false);
    }

    private void ActiveLeagueChanged()
    {
        // The scoreboard is refreshed only for a valid league; otherwise it keeps its previous
        // rows.
        if (game.Director.LeagueManager.ActiveLeague.IsValid)
            scoreBoard.UpdateList(game.Director.LeagueManager.ActiveLeague.Users);
        leagueNotAssignedYetPivot.SetActive(!game.Director.LeagueManager.ActiveLeague.IsValid);

        leagueAssignedPivot.SetActive(game.Director.LeagueManager.ActiveLeague.IsValid);

        // Reads the activeSelf value just set on the line above, so this pivot is on exactly when
        // the league is valid.
        leagueIsAssignedPivot.SetActive(!leagueNotAssignedYetPivot.activeSelf);

        // Update league info
        bool isInfoActive = !game.Director.LeagueManager.ActiveLeague.IsValid;
        leagueInfoPivot.SetActive(isInfoActive);
        if (isInfoActive)
        {
            Configuration configuration = game.Director.ConfigurationManager.Config;
            // Bronze, silver and gold read qualification indexes 0, 1 and 2, falling back to 0,
            // 2500 and 5000 when the list is shorter. For example, a one-entry list [1000] shows
            // 1000, 2500 and 5000.
            bronzeQualify.text = String.Format(Language.Get("LEAGUE_POINTS_TO_QUAILIFY"), Language.FormatNumber(configuration.LeagueQualificationScores.Count >= 1 ? configuration.LeagueQualificationScores[0] : 0));
            silverQualify.text = String.Format(Language.Get("LEAGUE_POINTS_TO_QUAILIFY"), Language.FormatNumber(configuration.LeagueQualificationScores.Count >= 2 ? configuration.LeagueQualificationScores[1] : 2500));
            goldQualify.text = String.Format(Language.Get("LEAGUE_POINTS_TO_QUAILIFY"), Language.FormatNumber(configuration.LeagueQualificationScores.Count >= 3 ? configuration.LeagueQualificationScores[2] : 5000));
        }

        UpdateLeagueTitle();

        participationRewardMenu.UpdateUI(true);
    }

    private void EquipScooterClicked( UIEvent e )
    {
		if (EquipButtonClicked != null)
			EquipButtonClicked();
    }

    /// <summary>
    /// Exactly one title is active afterwards; any type not listed falls back to the junior title.
    /// </summary>
    private void UpdateLeagueTitle()
    {
        switch (game.Director.LeagueManager.ActiveLeague.LeagueType)
        {
            case LeagueManager.LeagueType.Gold:
                goldTitle.SetActive(true);
                silverTitle.SetActive(false);
                bronzeTitle.SetActive(false);
                juniorTitle.SetActive(false);
                break;
            case LeagueManager.LeagueType.Silver:
                goldTitle.SetActive(false);
                silverTitle.SetActive(true);
                bronzeTitle.SetActive(false);
                juniorTitle.SetActive(false);
                break;
            case LeagueManager.LeagueType.Bronze:
                goldTitle.SetActive(false);
                silverTitle.SetActive(false);
                bronzeTitle.SetActive(true);
                juniorTitle.SetActive(false);
                break;
            case LeagueManager.LeagueType.Junior:
                goldTitle.SetActive(false);
                silverTitle.SetActive(false);
                bronzeTitle.SetActive(false);
                juniorTitle.SetActive(true);
                break;
            default:
                goldTitle.SetActive(false);
                silverTitle.SetActive(false);
                bronzeTitle.SetActive(false);
                juniorTitle.SetActive(true);
                break;
        }
    }

    private void InfoButtonClicked( UIEvent e )
    {
		game.GameMenu.OverlayViews.PushView<LeagueInfoView>().Show();
    }

    /// <summary>
    /// Without a connection it shows a message box asking the player to connect. Otherwise
    /// League.getAward runs, and its outcome arrives in getAwardCallBack.
    /// </summary>
    private void getButtonClicked(UIEvent e)
    {
        if( !League.isConnect )
        {
            MessageBoxView msg = null;
            msg = game.GameMenu.OverlayViews.PushView<MessageBoxView>();
            string message = "请联网后再领取奖励";
            msg.ShowMessage(message, "确定", null, false);
        }
        else
        {
            League.getAward();
        }
    }

    private void CloseButtonClicked( UIEvent e )
    {
        gameObject.SetActive(false);
    }

    public void resetLeaugeInfo()
    {
        setView();
    }

    /// <summary>
    /// Status "1" means the award was granted, and type selects the currency: "4" adds num to Coins
    /// and "5" adds it to Diamonds. Statuses "2" to "4" only pick a message. For any other status
    /// the message stays empty and the box is still pushed.
    /// </summary>
    public void getAwardCallBack( string status,string type,string num )
    {
        string message = string.Empty;
        if( status == "1" )
        {
            if( type == "4")
            {
                message = string.Format("恭喜你获得第{1}名,获得奖励:金币{0}!", num, League.userRank);
                game.Director.UserSettings.Currency.Coins += System.Convert.ToInt32(num);
            }
            else if (type == "5")
            {
                message = string.Format("恭喜你获得第{1}名,获得奖励:钥匙{0}!", num, League.userRank);
                game.Director.UserSettings.Currency.Diamonds += System.Convert.ToInt32(num);
            }
            else
            {
                message = "无效物品!";
            }
            // After a grant, the button is grayed out and the settings are saved so the credited
            // currency persists.
            changeGetButton(false);
            game.Director.UserSettings.Save();
        }
        else if( status == "2")
        {
            message = string.Format("请{0}联赛结束后再领取!", League.endTime);
        }
        else if( status == "3")
        {
            message = "你的奖励已经领取!";
        }
        else if (status == "4")
        {
            message = "本轮联赛您未上榜!";
        }

        MessageBoxView msg = game.GameMenu.OverlayViews.PushView<MessageBoxView>();
        msg.ShowMessage(message, "确定", null, false);
    }
}
