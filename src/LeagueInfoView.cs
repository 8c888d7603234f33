/*
 * Fills a league info panel from the static League tables and reports when the player closes it.
 * Initialize gathers the four per-league inspector arrays into jagged arrays, so Show can copy
 * League.leagues[i][j] into label i,j and League.awardNodeNames[i][j] into sprite i,j with plain
 * nested loops. Callers poll Finished and ExitCode, and CloseClicked sets the exit code to 1.
 */
using Fibers;
using UnityEngine;

public class LeagueInfoView : View, IGameView
{
    public UILabel[] league1;
    public UILabel[] league2;
    public UILabel[] league3;
    public UILabel[] league4;
    public UISprite[] awardNode1;
    public UISprite[] awardNode2;
    public UISprite[] awardNode3;
    public UISprite[] awardNode4;

    private Game game;

    /// <summary>
    /// The outer index is the league; Initialize fills both arrays and must run before Show.
    /// </summary>
    private UILabel[][] leagues = new UILabel[4][];
    private UISprite[][] awardNodes = new UISprite[4][];

    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;

        leagues[0] = league1;
        leagues[1] = league2;
        leagues[2] = league3;
        leagues[3] = league4;

        awardNodes[0] = awardNode1;
        awardNodes[1] = awardNode2;
        awardNodes[2] = awardNode3;
        awardNodes[3] = awardNode4;
    }

    public void Show()
    {
        // The loops are bounded by the view's own arrays, so each League table row needs at least
        // as many entries as the matching inspector array.
        for (int i = 0; i < leagues.Length; ++i)
        {
            for (int j = 0; j < leagues[i].Length; ++j)
            {
                leagues[i][j].text = League.leagues[i][j];
            }
        }

        for (int i = 0; i < awardNodes.Length; ++i)
        {
            for (int j = 0; j < awardNodes[i].Length; ++j)
            {
                awardNodes[i][j].spriteName = League.awardNodeNames[i][j];
            }
        }
        // Resetting to -1 lets the same instance be shown again.
        exit = -1;
    }

    private void CloseClicked(UIEvent e)
    {
        // Only the first close counts.
        if (exit != -1)
        {
            return;
        }
        exit = 1;
    }

    public bool Finished
    {
        get
        {
            return exit != -1;
        }
    }

    public int ExitCode
    {
        get
        {
            return exit;
        }
    }
}
