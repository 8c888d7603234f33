/*
 * Shows token info with equip and close buttons. The first click stores exit code 0 for equip or 1
 * for close, then calls the callback passed to Show; both buttons use the same callback. Callers
 * poll Finished and ExitCode.
 */
using System;
using Fibers;
using UnityEngine;

public class TokenInfoView : View, IGameView
{
    private System.Action callback;
    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void Show(System.Action callback)
    {
        this.callback = callback;
        exit = -1;
        ControllerInputManager.Instance.RefreshGroups();
    }

    private void EquipClicked(UIEvent e)
    {
        if (exit != -1)
        {
            return;
        }
        exit = 0;
        // The callback is optional, and it runs after exit is set, so it can read ExitCode.
        if (callback != null)
        {
            callback();
        }
    }

    private void CloseClicked(UIEvent e)
    {
        if (exit != -1)
        {
            return;
        }
        exit = 1;
        if (callback != null)
        {
            callback();
        }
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
