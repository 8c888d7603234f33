/*
 * Shows a prompt nudging the player to log in, playing a sound and saving user settings when it
 * opens. A manually stepped fiber, advanced from Update, runs a short flow that waits 0.3 seconds
 * and then refreshes the controller input groups. Closing or pressing login ends the view once
 * through EndView, which sets Finished and terminates the fiber; login also forwards the click to
 * the main menu view's Facebook login handler. A static property reads and writes a flag persisted
 * in player prefs.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class LoginNagView : View, IGameView
{
    private static string PREFS_LOGIN_PRIZE_RECEIVED = "LoginPrizeReceived";

    private Game game;
    private Fiber flowFiber;
    private bool finished;

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;

        // The manual bucket means the fiber only advances when Update calls Step.
        flowFiber = new Fiber(FiberBucket.Manual);
    }

    private void Update()
    {
        if (flowFiber != null)
        {
            flowFiber.Step();
        }
    }

    public void Show()
    {
        finished = false;

        game.Director.Sounds.openGearLoop.Play();

        game.SaveUserSettings();

        flowFiber.Start(FlowLogic());

        ControllerInputManager.Instance.RefreshGroups();
    }

    public bool Finished
    {
        get
        {
            return finished;
        }
    }

    private void CloseClicked(UIEvent e)
    {
        EndView();
    }

    /// <summary>
    /// The guard lets close and login both call this without ending the view twice.
    /// </summary>
    private void EndView()
    {
        if (finished)
        {
            return;
        }

        finished = true;

        flowFiber.Terminate();
    }

    private IEnumerator FlowLogic()
    {
        // The groups are refreshed a second time after the delay, on top of the refresh in Show.
        yield return FiberHelper.Wait(0.3f);
        ControllerInputManager.Instance.RefreshGroups();
    }

    public static bool PersistedLoginPriceReceived
    {
        get
        {
            return TactilePlayerPrefs.GetBool(PREFS_LOGIN_PRIZE_RECEIVED, false);
        }
        set
        {
            TactilePlayerPrefs.SetBool(PREFS_LOGIN_PRIZE_RECEIVED, value);
        }
    }

    private void LoginClicked(UIEvent e)
    {
        // A click after the view has ended does nothing, so the Facebook login is not started
        // twice.
        if (finished)
        {
            return;
        }

        EndView();

        game.GameMenu.GetView<MainMenuView>().FacebookLoginClicked(e);
    }
}
