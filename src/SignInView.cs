/*
 * Drives the weekly sign-in screen: on entry it fetches the server time, asks WeekSignData for the
 * state of each of the eight slots and hands the states to every SignItem. Day buttons route to
 * signClicked, or to reSignClicked for a missed day, which first charges 2 hard currency after a
 * confirmation alert. After any sign-in the screen is refreshed from the stored server time
 * without another request. Initialize must run before the view is entered because the refresh uses
 * gameMenu and signItem.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Fibers;

public class SignInView : View, IGameView
{
    /// <summary>
    /// Reported through Finished; set by the close button or by a failed server request.
    /// </summary>
    private bool exit;

    /// <summary>
    /// Static, so it survives view instances; when set, the next OnEnter finishes the view at once
    /// and clears it.
    /// </summary>
    private static bool isExit = false;
    public bool Finished
    {
        get { return exit; }
    }

    public SignInView()
    {
    }

    protected override void OnEnter()
    {

        if (isExit)
        {
            exit = true;
            isExit = false;
        }
        else
        {
            exit = false;
            if (!isWaiting)
            {
                FiberCtrl.Pool.Run(upStates(), false);
            }
        }
    }

    public SignItem[] signItem;

    GameMenu gameMenu;

    /// <summary>
    /// Static guard set while upStates runs, so re-entering the view does not start a second
    /// refresh.
    /// </summary>
    private static bool isWaiting;

    public void Initialize( GameMenu gameMenu)
    {
        this.gameMenu = gameMenu;
        foreach (SignItem item in signItem)
        {
            item.initItem(gameMenu);
        }
    }

    void signClicked(UIEvent e)
    {
        // The day index comes from the button payload that SignItem.initItem sets.
        int dayIndex = (int)e.payload;
        signOk(dayIndex);
    }

    void reSignClicked(UIEvent e)
    {
        int dayIndex = (int)e.payload;

        FiberCtrl.Pool.Run(reSignCost(dayIndex));

    }
    IEnumerator reSignCost(int dayIndex)
    {
        int result = -1;
        IEnumerator e = PlatformAlertView.Show( gameMenu.Game.Director, "提示", "补签需花费2钥匙", "取消", "确定",
                                            delegate (int modalResult)
                                            {
                                                result = modalResult;
                                            });
        // Steps the alert coroutine by hand, forwarding each yielded value, so this method resumes
        // only once the alert has closed.
        while (e.MoveNext())
        {
            yield return e.Current;
        }


        // Only a modal result of 1 goes on to charge 2 hard currency; any other choice does
        // nothing.
        if (result == 1)
        {
            bool success = false;
            yield return IAPHelper.DoHardCurrencyPurchase(gameMenu.Game.Director, 2, delegate (object obj)
            {
                success = obj == null;
            });
            if (success)
            {
                signOk(dayIndex);
            }
        }
    }
    void signOk(int dayIndex)
    {
        gameMenu.Game.Director.UserSettings.signData.signIn(dayIndex, gameMenu.Game);
        gameMenu.Game.Director.UserSettings.Save();

        // Passes false so the refresh skips the server request and reuses the last server time.
        FiberCtrl.Pool.Run(upStates(false));
    }

	IEnumerator upStates(bool isGetTime = true)
    {
        isWaiting = true;

        if (isGetTime)
        {
            WWW req = null;

            ProgressView progress = gameMenu.Game.Director.Game.GameMenu.OverlayViews.PushView<ProgressView>();
            progress.ShowMessage("连接服务器中");
            yield return TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate (WWW request)
            {
                req = request;
            });


            progress.Close();

            // On success the "time" field is read as milliseconds since the epoch, as
            // UnixTimestampToDateTime expects.
            if (req.error == null)
            {
                Hashtable json = (Hashtable)MiniJSON.jsonDecode(req.text);
                DateTime now = UnixTime.UnixTimestampToDateTime((double)json["time"]);

                SignState[] signStates = gameMenu.Game.Director.UserSettings.signData.getWeekSignStates(now);
                foreach (SignItem item in signItem)
                {
                    item.init(signStates);
                }
            }
            else
            {
                IEnumerator e = PlatformAlertView.Show( gameMenu.Game.Director, "提示", "联网服务器失败", "确定");
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
                // A failed request closes the view after the alert is dismissed.
                exit = true;
            }
        }
        else
        {
            yield return null;

            // DateTime.Now is ignored here because isUseLastTime makes getWeekSignStates reuse the
            // stored time.
            SignState[] signStates = gameMenu.Game.Director.UserSettings.signData.getWeekSignStates(DateTime.Now, true);
            foreach (SignItem item in signItem)
            {
                item.init(signStates);
            }
        }
        // Two extra frames pass before the guard clears.
        yield return null;
        yield return null;
        
        
        isWaiting = false;
    }


    void CloseButtonClicked(UIEvent e)
    {
        exit = true;
    }
}
