/*
 * Shows a participation reward track: a stepped progress bar for runs played, a label at the
 * current position, and one reward item placed along the bar for each reward. currentRun holds the
 * run count the layout was built for. UpdateUI rebuilds only when that count changes, and
 * resetting it to -1 forces a rebuild after a configuration update or a manager change. Claiming a
 * reward records it with the manager and opens a gear box view showing the prize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ParticipationRewardMenu : MonoBehaviour
{
    public StepProgressBar progressBar;
    public UILabel currentRunLabel;
    public GameObject itemPrefab;
    public UIContainer size;
    public ParticleSystem glowEffect;
    public AnimationCurve animateCurve;

    List<ParticipationRewardItem> items;

    ParticipationRewardManager manager;
    int maxRuns;
    int currentRun;
    Game game;
    bool claimingAllowed;

    float glowTimer;

    public void Initialize(Game game, ParticipationRewardManager manager)
    {
        items = new List<ParticipationRewardItem>();
        SetManager(manager);
        currentRun = -1;
        game.Director.ConfigurationManager.ConfigurationUpdated += HandleConfigurationUpdated;
        itemPrefab.SetActive(false);
        this.game = game;
    }

    public void SetManager(ParticipationRewardManager manager)
    {
        this.manager = manager;
        currentRun = -1;
    }

    void HandleConfigurationUpdated (Configuration obj)
    {
        currentRun = -1;
    }

    /// <summary>
    /// If the run count is unchanged, only claim states are refreshed. Otherwise the count is
    /// clamped to the maximum for the bar and label position, while the label text keeps the
    /// unclamped count. A maximum of zero hides the menu.
    /// </summary>
    public void UpdateUI(bool claimingAllowed = true)
    {
        this.claimingAllowed = claimingAllowed;

        if (currentRun == manager.Runs) {
            UpdateItems();
            return;
        }

        currentRun = manager.Runs;

        maxRuns = manager.GetMaxRuns();
        if (currentRun > maxRuns)
            currentRun = maxRuns;

        if (maxRuns == 0) {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        
        progressBar.Steps = maxRuns;
        progressBar.Progress = currentRun;
        
        currentRunLabel.text = manager.Runs.ToString();
        currentRunLabel.transform.localPosition = GetPositionFromRun(currentRun, currentRunLabel.transform.localPosition.z);
        CreateItems(manager.Rewards);
        // Starts a random 3 to 4 second countdown to the next glow burst.
        glowTimer = UnityEngine.Random.Range(3f, 4f);
    }

    /// <summary>
    /// Plays the glow each time the countdown expires and picks a new random interval.
    /// </summary>
    void Update()
    {
        glowTimer -= Time.deltaTime;
        if (glowTimer < 0) {
            glowEffect.Play();
            glowTimer = UnityEngine.Random.Range(3f, 4f);
        }
    }

    /// <summary>
    /// Handlers are removed before each item is destroyed, so destroyed items no longer reach
    /// HandleClaimed.
    /// </summary>
    void ClearItems()
    {
        for (int i = 0; i < items.Count; i++) {
            items[i].Claimed -= HandleClaimed;
            Destroy(items[i].gameObject);
        }
        items.Clear();
    }

    ParticipationRewardItem CreateItem (ParticipationRewardDefinition reward)
    {
        GameObject go = (GameObject)Instantiate (itemPrefab);
        go.SetActive(true);
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        ParticipationRewardItem item = go.GetComponent<ParticipationRewardItem>();
        item.Initialize (reward, manager);
        return item;
    }

    void CreateItems (List<ParticipationRewardDefinition> rewards)
    {
        ClearItems();
        for (int i = 0; i < rewards.Count; i++) {
            ParticipationRewardItem item = CreateItem (rewards[i]);
            items.Add(item);
            item.Claimed += HandleClaimed;
        }
        UpdateItems();
        AlignItems();
    }

    /// <summary>
    /// Decides which prize to show: bucks take precedence over coins, and with neither a single
    /// diamond is shown.
    /// </summary>
    void HandleClaimed (ParticipationRewardItem rewardItem)
    {
      
        manager.SetClaimedRun(rewardItem.Reward.RunCount);
        UpdateItems();

        GearBoxView gear = game.GameMenu.OverlayViews.PushView<GearBoxView>();
        ShopItem item = new ShopItem();
        if(rewardItem.Reward.BucksPrize > 0) {
            item.Type = ShopItemType.BuyDiamonds;
            item.Amount = rewardItem.Reward.BucksPrize;
        } else if(rewardItem.Reward.CoinPrize > 0) {
            item.Type = ShopItemType.BuyCoins;
            item.Amount = rewardItem.Reward.CoinPrize;
        } else {
            item.Type = ShopItemType.BuyDiamonds;
            item.Amount = 1;
        }
        
        gear.CustomBoxList = new List<ShopItem>();
        gear.CustomBoxList.Add(item);
        gear.Show(GearBoxView.BoxType.Custom, null);
    }

    ParticipationRewardItem GetFirstClaimableItem ()
    {
        for (int i = 0; i < items.Count; i++) {
            if (items [i].IsClaimable)
                return items [i];
        }
        return null;
    }

    /// <summary>
    /// Only the first claimable item may be claimed, and only while claiming is allowed; every
    /// other item is shown as not claimable.
    /// </summary>
    public void UpdateItems ()
    {
        if (items == null)
            return;

        ParticipationRewardItem nextItem = GetFirstClaimableItem ();
        for (int i = 0; i < items.Count; i++) {
            items [i].UpdateUI ((nextItem == items [i]) && claimingAllowed);
        }
    }

    void AlignItems ()
    {
        float pz = itemPrefab.transform.localPosition.z;
        for (int i = 0; i < items.Count; i++) {
            items [i].transform.localPosition = GetPositionFromRun (items [i].Reward.RunCount, pz);
        }
    }

    /// <summary>
    /// Maps a run to an x offset along the bar, scaled by the bar's x scale. For example, width
    /// 400, maxRuns 10 and run 5 give -200 + 200 = 0, which is the bar's centre.
    /// </summary>
    Vector3 GetPositionFromRun (int run, float zPos)
    {
        float progress = (float)run / (float)maxRuns;
        Vector3 position = progressBar.transform.localPosition + new Vector3 (-size.size.x * 0.5f + (size.size.x * progress), 0, 0) * progressBar.transform.localScale.x;
        position.z = zPos;
        return position;
    }

    /// <summary>
    /// Waits 0.3 seconds, plays the glow and scales the menu in from zero over 0.3 seconds. It then
    /// fills the bar from one run below the current count up to the current count.
    /// </summary>
    public IEnumerator Animate ()
    {
        yield return FiberHelper.Wait(0.30f);
        glowEffect.Play ();
        yield return FiberAnimations.ScaleTransform (transform, Vector3.zero, Vector3.one, animateCurve, 0.3f);
       
        int start = manager.Runs - 1;
        int end = manager.Runs;

        yield return progressBar.AnimateBar (start, end, 0.3f, AnimationCurve.EaseInOut(0f,0f,1f,1f));

    }
}
