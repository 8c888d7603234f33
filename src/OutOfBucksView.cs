/*
 * Offers choices when the player lacks currency and reports the one chosen as an ExitCodeType.
 * Show resets the code to None; the login, buy and close handlers each set their own value.
 * Finished is true once the code is anything other than None, and only the first choice is kept.
 */
using Fibers;
using UnityEngine;

public class OutOfBucksView : View, IGameView
{
    public enum ExitCodeType
    {
        /// <summary>
        /// None is the only value meaning the view is still open; Finished depends on that.
        /// </summary>
        None = 0,
        Close,
        Login,
        Buy
    }

    private OutOfBucksView.ExitCodeType exitCode;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void Show()
    {
        exitCode = OutOfBucksView.ExitCodeType.None;
        ControllerInputManager.Instance.RefreshGroups();
    }

    private void LoginClicked(UIEvent e)
    {
        if (Finished)
        {
            return;
        }
        exitCode = OutOfBucksView.ExitCodeType.Login;
    }

    private void BuyClicked(UIEvent e)
    {
        if (Finished)
        {
            return;
        }
        exitCode = OutOfBucksView.ExitCodeType.Buy;
    }

    private void CloseClicked(UIEvent e)
    {
        if (Finished)
        {
            return;
        }
        exitCode = OutOfBucksView.ExitCodeType.Close;
    }

    public bool Finished
    {
        get
        {
            return exitCode != OutOfBucksView.ExitCodeType.None;
        }
    }

    public OutOfBucksView.ExitCodeType ExitCode
    {
        get
        {
            return exitCode;
        }
    }
}
