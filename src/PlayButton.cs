/*
 * Play control with two modes, tournament and league, chosen by the equipped board class: a
 * skateboard enables the tournament animator, and any other board enables the league one. A
 * tournament press plays right away when a skateboard is equipped. A league press first asks
 * League to check its state, and the callback either plays or shows a message box before playing.
 * A mismatched board opens an EquipView, and confirming it raises an event asking the owner to
 * equip the right board class.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayButton : MonoBehaviour
{
	Game game;
	public TransformAnimator tournamentMode;
	public TransformAnimator leagueMode;

    public event Action PlayClicked = delegate { };
    public event Action ScooterMustBeEquipped = delegate { };
    public event Action SkateboardMustBeEquipped = delegate { };


    public void Initialize(Game game)
    {
		this.game = game;

        game.Director.UserSettings.Boards.OnCurrentChanged += BoardChanged;

        // Registers a callback on League, which later reports its state through it after
        // League.checkLeagueOpen.
        League.checkLeagueStateCallback = checkLeagueStateCallback;
    }

    public void Refresh()
    {
        BoardChanged();
    }

    void Play(UIEvent e)
    {
        PlayClicked();
    }

    void BoardChanged()
    {
        if (game)
        {
            ChangeMode(game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard);
        }
    }

	void ChangeMode(bool tournamentModeActive)
	{
		tournamentMode.enabled = tournamentModeActive;
		leagueMode.enabled = !tournamentModeActive;
	}
	
	IEnumerator MessageBoxRunner(string title, string text, string button0Text, string button1Text, Action<object> callback)
	{
		MessageBoxView view = game.GameMenu.OverlayViews.PushView<MessageBoxView>();
		view.ShowMessage(text, button0Text, button1Text, false);
		// Stops waiting when the box finishes or is deactivated. One extra frame passes before the
		// callback receives the exit code.
		while(!view.Finished && view.gameObject.activeSelf)
		{
			yield return null;
		}
		yield return null;
		callback(view.ExitCode);
	}
	
	public void checkLeagueStateCallback(string state)
	{
		// Unknown states do nothing. For connectfail and close, only exit code 0, the first
		// button, goes on to play.
		switch(state)
		{
			case "connectfail":
				string textNoWorking = "网络不给力，成绩不计入排行榜!";
				FiberCtrl.Pool.Run (MessageBoxRunner(string.Empty, textNoWorking, "确定", "取消", (obj)=>
				{
					if((int)obj == 0)
						TryPlay(false);
				}), false);
				break;
			case "open":
				TryPlay(false);
				break;
			case "close":
				string textNoOpen = string.Format("联赛未开启，成绩不计入排行榜!");
				FiberCtrl.Pool.Run (MessageBoxRunner(string.Empty, textNoOpen, "确定", "取消", (obj)=>
				{
					if((int)obj == 0)
						TryPlay(false);
				}), false);
				break;
			default:
				break;
		}
	}
	
	void LeagueButtonClicked(UIEvent e)
	{
		League.checkLeagueOpen();
	}
	
	void TournamentButtonClicked(UIEvent e)
	{
		TryPlay(true);
	}

    void TryPlay(bool playTournament)
    {
		bool skateboardEquipped = game.Director.UserSettings.Boards.Current.Definition.boardClass == BoardDefinition.BoardClass.Skateboard;
		
		// Plays when the mode matches the board: tournament with a skateboard, or league with any
		// other board.
		if (playTournament == skateboardEquipped)
			PlayClicked();
		else
		{
			EquipView view = game.GameMenu.OverlayViews.PushView<EquipView>();
            view.Show(playTournament ? EquipView.GameMode.Tournament : EquipView.GameMode.League, delegate()
            {
                // Exit code 0 raises SkateboardMustBeEquipped for a tournament, or
                // ScooterMustBeEquipped for a league.
                if (view.ExitCode == 0)
                {
                    if (playTournament)
                        SkateboardMustBeEquipped();
                    else
                        ScooterMustBeEquipped();
                }
			});
		}
	}
}
