/*
 * Drives a vertical score list for either league or tournament. The owning menu calls Initialize,
 * assigns the lookup delegates, then calls UpdateList with users. UpdateList sorts the users by
 * ascending score, can insert a null slot for an invite row, and resets a VirtualScrollList. That
 * list calls ItemCreated per visible index, and ranks are counted from the end of the list. Update
 * refreshes the end-of-competition countdown about once per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This component manages the scoreboard.
public class MainMenuScoreBoardYes : MonoBehaviour
{
    public GameObject itemPrefab;
    public UIScrollableHorizontalPanelBase scrollPanel;
    public UILabel endTimer;
		
    private Game game;

    private Vector2? rememberedScrollOffset;
    private VirtualScrollList virtualScrollList;

    public delegate DateTime TimerDelegate();
    public TimerDelegate EndTimerFunction;

    /// <summary>
    /// UpdateList's sort calls GetScoreFunction without a null check, so it must be assigned before
    /// the first UpdateList. The other delegates are null-checked at their call sites.
    /// </summary>
    public delegate CloudScore GetScoreFromUserDelegate(TactileCloudUser user);
    public GetScoreFromUserDelegate GetScoreFunction;

    public delegate CompetitionPlacementPrize GetPlacementPrize( int placement );
	public GetPlacementPrize GetPlacementFunction;

    public delegate bool IsLocalUserDelegate(TactileCloudUser user);
    public IsLocalUserDelegate IsLocalUser;

    private List<TactileCloudUser> usersInList;

    /// <summary>
    /// -1 disables the invite row; a value of 0 or more counts rows from the top of the ranking.
    /// </summary>
    public int InviteButtonPositionFromTop = -1;
    /// <summary>
    /// Index of the null invite slot in usersInList, or -1 when there is none.
    /// </summary>
    private int InviteButtonIndex;

    /// <summary>
    /// Must run before UpdateList, which uses the list objects created here. lastDays = -1 makes
    /// the first multi-day timer tick write its label.
    /// </summary>
    public void Initialize( Game game )
    {
        this.game = game;
        itemPrefab.SetActive(false);
        rememberedScrollOffset = null;
        lastDays = -1;
        lastTime = 0;
        endTimer.text = string.Empty;

        usersInList = new List<TactileCloudUser>();

        virtualScrollList = new VirtualScrollList();
        virtualScrollList.Initialize(scrollPanel, itemPrefab, 1);
        virtualScrollList.ElementCreated = ItemCreated;
        virtualScrollList.ElementDeleted = ItemDeleted;
    }

    /// <summary>
    /// Indexes outside the list, and null users other than the invite slot, leave the row
    /// untouched.
    /// </summary>
    private void ItemCreated(GameObject gameObject, int index)
    {
        if (index < 0)
            return;

        if ( index >= usersInList.Count )
            return;

        TactileCloudUser user = usersInList[index];
        if (user == null && index != InviteButtonIndex)
            return;
        
        // Passing true also includes colliders on inactive children, so every collider in the row
        // is switched back on.
        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }

        // The list is sorted ascending, so the highest score is at the end. With 5 users, index 4
        // gets position 0 and shows rank 1.
        int position = usersInList.Count - index - 1;
        MainMenuScoreBoardItem scoreBoardItem = gameObject.GetComponent<MainMenuScoreBoardItem>();
        scoreBoardItem.transform.localScale = Vector3.one;

        bool isInviteButton = index == InviteButtonIndex;
        if (!isInviteButton)
        {
            // Rows before the invite slot have that slot counted in Count, so one is subtracted.
            // For example, with 5 users and the invite at index 3 (Count 6), index 0 gives 6-0-1-1
            // = 4, shown as rank 5, while index 4 gives position 1, shown as rank 2.
            if (index < InviteButtonIndex && InviteButtonIndex >= 0)
                position--;

            scoreBoardItem.Initialize(game, user, GetScoreFunction(user), game.Director.FacebookClient, true);

            scoreBoardItem.SetRank(position + 1, IsLocalUser != null ? IsLocalUser(user) : false);
            // The prize lookup receives the zero-based position, while SetRank receives position +
            // 1.
            if (GetPlacementFunction != null)
                scoreBoardItem.UpdatePrizeUI(GetPlacementFunction(position));
        }
        else
        {
            scoreBoardItem.normalPivot.SetActive(false);
            scoreBoardItem.invitePivot.SetActive(true);
        }
    }
	
    private void ItemDeleted(GameObject gameObject, int index)
    {

    }

    /// <summary>
    /// Does nothing while the scroll panel is inactive, so the rows keep their previous contents
    /// until a later call.
    /// </summary>
    public void UpdateList(List<TactileCloudUser> allUsers)
    {
        if ( !scrollPanel.gameObject.activeSelf )
            return;

        if ( usersInList.Count > 0 )
            rememberedScrollOffset = (Vector2)scrollPanel.ScrollRoot.localPosition;

        usersInList.Clear();
        usersInList.AddRange(allUsers);

        // Orders by ascending score, and ties by DisplayName in descending order. Because ranks
        // count from the end, the highest score gets rank 1, and tied names rank alphabetically.
        usersInList.Sort( (TactileCloudUser a, TactileCloudUser b) =>
        {
            CloudScore scoreA = GetScoreFunction(a);
            CloudScore scoreB = GetScoreFunction(b);
            
            int scoreValueA = (scoreA != null) ? scoreA.Score : 0;
            int scoreValueB = (scoreB != null) ? scoreB.Score : 0;

            if ( scoreValueA != scoreValueB )
            {
                return scoreValueA.CompareTo(scoreValueB);
            }
            else
            {
                return b.DisplayName.CompareTo(a.DisplayName);
            }
        });

        // For example, with Count 10 and InviteButtonPositionFromTop 2, the index is 8, so the
        // null slot sits just below the top two users. A position at or beyond Count puts it at
        // index 0.
        InviteButtonIndex = -1;
        if (InviteButtonPositionFromTop >= 0)
        {
            if (InviteButtonPositionFromTop < usersInList.Count)
                InviteButtonIndex = usersInList.Count - InviteButtonPositionFromTop;
            else
                InviteButtonIndex = 0;

            usersInList.Insert(InviteButtonIndex, null);
        }
        
        // The virtual list is cleared, resized and scrolled to the top only when a scroll root
        // exists.
        if ( scrollPanel.ScrollRoot != null )
        {
            scrollPanel.ScrollRoot.localScale = Vector3.one;
            virtualScrollList.Clear();
            virtualScrollList.SetItemsCount(usersInList.Count);
            virtualScrollList.ScrollToTop();
        }

        // Runs after ScrollToTop, so when a local user is found the view jumps to the first one
        // instead.
        if ( IsLocalUser != null )
        {
            for( int i=0; i < usersInList.Count; i++ )
                if ( IsLocalUser(usersInList[i]))
                {
                    virtualScrollList.ScrollToIndex(i);
                    break;
                }
        }
    }

    private float lastTime;
    private int lastDays;
    /// <summary>
    /// lastTime starts at 0, so the first Update after Initialize refreshes the timer at once, then
    /// at most once per second.
    /// </summary>
    private void Update()
    {
        if ( Time.time - lastTime > 1 )
        {
            lastTime = Time.time;
            UpdateTimer();
        }
    }

    /// <summary>
    /// Past the end time the label is cleared, and under one day it shows hours, minutes and
    /// seconds. Otherwise the day label is rewritten only when the day count changes, and it shows
    /// days + 1, so 1 day 5 hours reads as 2.
    /// </summary>
    private void UpdateTimer()
    {
        if ( EndTimerFunction == null )
            return;

        TimeSpan span = EndTimerFunction() - DateTime.UtcNow;
        int days = span.Days;
        
        // Ended
        if ( span.TotalSeconds < 0 )
        {
            endTimer.text = string.Empty;
        }
        else if ( days < 1 )
        {
            endTimer.text = string.Format(Language.Get("END_TIMER"), span.Hours, span.Minutes, span.Seconds);
        }
        else if ( days != lastDays )
        {
            lastDays = days;
            endTimer.text = string.Format(Language.Get("END_TIMER_DAYS"), days + 1);
        }
    }

}
