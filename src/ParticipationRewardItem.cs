/*
 * Shows one participation reward milestone with its run count, prize amounts and a claim button.
 * The state comes from the reward definition evaluated against the manager, and pressing claim
 * hides the button and raises Claimed for the owning menu.
 */
using System;
using UnityEngine;

public class ParticipationRewardItem : MonoBehaviour
{
    public GameObject notReachedYetPivot;
    public GameObject coinPivot;
    public UILabel coinLabel;
    public GameObject bucksPivot;
    public UILabel bucksLabel;
    public UILabel runLabel;
    public GameObject claimPivot;

    /// <summary>
    /// Passed to Reward.GetState whenever the state is needed; set only by Initialize.
    /// </summary>
    private ParticipationRewardManager manager;

    public event Action<ParticipationRewardItem> Claimed;

    public ParticipationRewardDefinition Reward { get; private set; }

    /// <summary>
    /// The claim button is hidden before Claimed is raised, so it cannot be pressed again while the
    /// owner handles the claim.
    /// </summary>
    private void ClaimClicked( UIEvent e )
    {
        claimPivot.SetActive(false);
        if (Claimed != null)
            Claimed(this);
    }

    /// <summary>
    /// Evaluates the state on each access, so it follows the manager's current data.
    /// </summary>
    public bool IsClaimable
    {
        get
        {
            return Reward.GetState(manager) == ParticipationRewardDefinition.State.NeedsClaiming;
        }
    }

    /// <summary>
    /// Must run before UpdateUI or IsClaimable, since both read Reward and manager.
    /// </summary>
    public void Initialize( ParticipationRewardDefinition reward, ParticipationRewardManager manager )
    {
        Reward = reward;
        this.manager = manager;
    }

    public void UpdateUI(bool claimButtonAllowed)
    {
        runLabel.text = Reward.RunCount.ToString();
        UpdateUIFromState(Reward, Reward.GetState(manager), claimButtonAllowed);
    }

    private void UpdateUIFromState(ParticipationRewardDefinition reward, ParticipationRewardDefinition.State state, bool claimButtonAllowed)
    {
        bool reachedYet = true;
        notReachedYetPivot.SetActive(reachedYet);

        // The claim button shows only when the reward needs claiming and the caller allows
        // claiming.
        claimPivot.SetActive(state == ParticipationRewardDefinition.State.NeedsClaiming && claimButtonAllowed);

        if (reachedYet)
        {
            // Each pivot follows its own amount, but only one label is written. The coin label is
            // filled when there is a coin prize, and the bucks label only when there is none.
            coinPivot.SetActive(reward.CoinPrize > 0);
            bucksPivot.SetActive(reward.BucksPrize > 0);

            if (reward.CoinPrize > 0)
            {
                coinLabel.text = reward.CoinPrize.FormatNumber(true);
            }
            else if (reward.BucksPrize > 0)
            {
                bucksLabel.text = Language.FormatNumber(reward.BucksPrize);
            }
        }
    }
}
