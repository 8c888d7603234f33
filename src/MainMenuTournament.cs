/*
 * Drives the tournament tab, which reuses the shared scoreboard with lookups from
 * TournamentManager and CloudClient. Initialize wires those lookups, creates the participation
 * reward menu and follows Facebook login to switch between the logged-in and logged-out layouts.
 * When the tab is shown or the active tournament changes, the board is rebuilt from the cached
 * friends plus the player. Availability depends on the equipped board class, and an invite button
 * sends a Facebook app request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuTournament : MonoBehaviour
{
    public event Action EquipButtonClicked;

    public MainMenuScoreBoardYes scoreBoard;

    public GameObject loggedInPivot;
    public GameObject loggedOutPivot;

    public GameObject tournamentAvailable;
    public GameObject tournamentUnavailable;

    public Instantiator2 participationRewardMenuInstantiator;
    private ParticipationRewardMenu participationRewardMenu;

    private Game game;
    /// <summary>
    /// The reward menu must exist before the call to LoggedIntoFacebook below, which updates it.
    /// That call sets the initial layout, and the FacebookLogin subscription keeps it current.
    /// </summary>
    public void Initialize(Game game)
    {
        this.game = game;
        scoreBoard.Initialize(game);

        scoreBoard.EndTimerFunction = TimerFunction;
        scoreBoard.GetScoreFunction = GetScoreFunction;
        scoreBoard.GetPlacementFunction = GetPrizeFunction;
        scoreBoard.IsLocalUser = IsLocalUser;

        participationRewardMenuInstantiator.DisableAutomaticInstanceCreation = true;
        participationRewardMenu = participationRewardMenuInstantiator.GetInstanceAs<ParticipationRewardMenu>();
        participationRewardMenu.Initialize(game, game.Director.UserSettings.TournamentParticipationRewards);

        game.Director.FacebookClient.FacebookLogin += LoggedIntoFacebook;
        LoggedIntoFacebook();
    }

    private System.DateTime TimerFunction()
    {
        return game.Director.TournamentManager.ActiveTournament.UtcEndTime;
    }

    private CloudScore GetScoreFunction(TactileCloudUser user)
    {
        return game.Director.TournamentManager.GetActiveTournamentScore(user.CloudId);
    }

	/// <summary>
	/// The tier is chosen by the active tournament's score count, then the scoreboard's zero-based
	/// index picks the prize within it.
	/// </summary>
	private CompetitionPlacementPrize GetPrizeFunction( int index )
    {
        CompetitionPrizeTier tier = game.Director.ConfigurationManager.Config.TournamentPrizes.GetPrizeTier(game.Director.TournamentManager.ActiveTournament.Scores.Count);
        return tier.GetPlacementPrize(index);
    }

    private bool IsLocalUser(TactileCloudUser user)
    {
        // Compares the user against the cached current user with ==, so only that same cached user
        // matches.
        return game.Director.CloudClient.CachedMe == user;
	}   
    
    private void LoggedIntoFacebook()
    {
        loggedInPivot.SetActive(game.Director.FacebookClient.IsSessionValid);
        loggedOutPivot.SetActive(!game.Director.FacebookClient.IsSessionValid);

        participationRewardMenu.UpdateUI(true);
    }

    private void OnEnable()
    {
        if (game == null)
            return;

        // Removing the handler before adding it keeps repeated enables from subscribing twice.
        game.Director.TournamentManager.ActiveTournamentChanged -= ActiveTournamentChanged;
        game.Director.TournamentManager.ActiveTournamentChanged += ActiveTournamentChanged;
    }

    private void OnDisable()
    {
        if (game == null)
            return;

        game.Director.TournamentManager.ActiveTournamentChanged -= ActiveTournamentChanged;
    }

    /// <summary>
    /// Refreshes the login state and the board unconditionally. The tournament counts as available
    /// only when the current board's class is Skateboard.
    /// </summary>
    private void TabShown()
    {
        if (game == null)
            return;

        LoggedIntoFacebook();
        ActiveTournamentChanged();

        bool available = game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard;
        tournamentAvailable.SetActive(available);
        tournamentUnavailable.SetActive(!available);
    }

    /// <summary>
    /// Does nothing without a valid cloud user. Otherwise the board gets the cached friends, when
    /// present, plus the player, and the scoreboard does the sorting.
    /// </summary>
    private void ActiveTournamentChanged()
    {
        if (!game.Director.CloudClient.HasValidUser)
            return;

        List<TactileCloudUser> usersInList = new List<TactileCloudUser>();
        if (game.Director.CloudClient.CachedFriends != null)
            usersInList.AddRange(game.Director.CloudClient.CachedFriends);
        usersInList.Add(game.Director.CloudClient.CachedMe);

        scoreBoard.UpdateList(usersInList);

        participationRewardMenu.UpdateUI(true);
    }

    private void InviteFriendsClicked(UIEvent e)
    {
        FiberCtrl.Pool.Run( InviteFriends(), true);
    }

    /// <summary>
    /// Stops without a valid cloud user or Facebook session. The invite carries the player's cloud
    /// and Facebook ids as JSON data, and errors from the dialog are ignored.
    /// </summary>
    private IEnumerator InviteFriends()
    {
        if (!game.Director.CloudClient.HasValidUser || !game.Director.FacebookClient.IsSessionValid)
            yield break;

        FacebookInviteRequestData invite = new FacebookInviteRequestData(game.Director.CloudClient.CachedMe.CloudId, game.Director.CloudClient.CachedMe.FacebookId);

        yield return game.Director.FacebookClient.ShowDialogRequestCr(null, FacebookClient.AppRequestFilter.AppNonUsers, FacebookClient.AppRequestActionType.Send, Constants.FACEBOOK_INVITE_OBJECT_ID, Language.Get("INVITE_FRIENDS"), Language.Get("INVITE_BODY"), MiniJsonExtensions.toJson(JsonSerializer.ObjectToHashtable(invite)), (object err) => { });
    }

    private void EquipSkateboardClicked( UIEvent e )
    {
		if (EquipButtonClicked != null)
			EquipButtonClicked();
    }
}
