/*
 * Shows one scoreboard row. The scoreboard calls Initialize to bind a user and score and fill the
 * name, score and picture, then SetRank and UpdatePrizeUI, which both rely on the stored Score to
 * decide what appears.
 */
using UnityEngine;

public class MainMenuScoreBoardItem : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel scoreLabel;
    public UILabel rankLabel;
    public ProfilePictureLoader pictureLoader;
    public UIContainer container;
    public Transform videoButton;

    public GameObject backgroundFirstPlace;
    public GameObject backgroundNormal;

    public GameObject prizePivot;
    public UILabel prizeLabel;
    public GameObject prizeCoinsIcon;
    public GameObject prizeBucksIcon;

    public GameObject normalPivot;
    public GameObject invitePivot;

    private Game game;

    /// <summary>
    /// Kept after Initialize so that SetRank and UpdatePrizeUI can tell a user with no score from
    /// one with a score.
    /// </summary>
    public TactileCloudUser User { get; private set; }
    public CloudScore Score { get; private set; }

    public void Initialize( Game game, TactileCloudUser user, CloudScore score, FacebookClient facebookClient, bool allowVideoButton  )
    {
        this.game = game;
        User = user;
        Score = score;
        nameLabel.text = user.GetFirstName(20);
        // A null score shows "0" rather than hiding the label.
        scoreLabel.text = score == null ? "0" : Language.FormatNumber(score.Score);
        
        nameLabel.ForceUpdate();
        scoreLabel.ForceUpdate();
        
        // The profile picture is loaded only for users with a Facebook id; otherwise the loader
        // object is hidden.
        if ( !string.IsNullOrEmpty(user.FacebookId) )
        {
            pictureLoader.UpdateUI(facebookClient, user);
        }
        else
        {
            pictureLoader.gameObject.SetActive(false);
        }        
        
        // Initialize always restores the normal layout and hides the invite layout, which the
        // scoreboard turns on directly for its invite row.
        if ( videoButton != null )
            videoButton.gameObject.SetActive(false);

        if (normalPivot != null)
            normalPivot.SetActive(true);

        if (invitePivot != null)
            invitePivot.SetActive(false);
    }

    /// <summary>
    /// The rank is hidden for users without a score. The highlighted background is used for rank 1
    /// or for the local user, so a local user in rank 4 is also highlighted.
    /// </summary>
    public void SetRank(int rankIndex, bool isLocalUser)
    {
        if ( Score == null )
        {
            rankLabel.gameObject.SetActive(false);
        }
        else
        {
            rankLabel.gameObject.SetActive(true);
            rankLabel.text = rankIndex.ToString();
            rankLabel.ForceUpdate();
        }

        bool firstPlace = rankIndex == 1 || isLocalUser;
        backgroundFirstPlace.SetActive(firstPlace);
        backgroundNormal.SetActive(!firstPlace);
    }

	public void ShowVideo( UIEvent e )
	{

	}

    /// <summary>
    /// A prize shows only when both the prize and the row's score exist. Bucks take priority over
    /// coins, so a prize of 10 bucks and 500 coins shows the bucks icon and 10.
    /// </summary>
    public void UpdatePrizeUI(CompetitionPlacementPrize prize)
    {
        if (prizePivot == null)
            return;

        bool showPrize = (prize != null) && Score != null;
        prizePivot.SetActive(showPrize);

        if (showPrize)
        {
            if (prize.Bucks > 0)
            {
                prizeBucksIcon.SetActive(true);
                prizeCoinsIcon.SetActive(false);
                prizeLabel.text = Language.FormatNumber(prize.Bucks);
            }
            else if (prize.Coins > 0)
            {
                prizeBucksIcon.SetActive(false);
                prizeCoinsIcon.SetActive(true);
                prizeLabel.text = Language.FormatNumber(prize.Coins);
            }
            else
            {
                prizeBucksIcon.SetActive(false);
                prizeCoinsIcon.SetActive(false);
                prizeLabel.text = string.Empty;
            }
        }
    }
}
