/*
 * Shows a VIP info panel that can only be closed: Show reopens it with exit -1, the first close
 * sets exit to 1, and Finished and ExitCode report this to the caller.
 */
using Fibers;
using UnityEngine;

public class VipView : View, IGameView
{
    private Game game;

    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;
    }

    public void Show()
    {
        exit = -1;
        ControllerInputManager.Instance.RefreshGroups();
    }

    private void CloseClicked(UIEvent e)
    {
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
