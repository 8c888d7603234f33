/*
 * Rewards the player on showing: it plays a level-up sound, restarts the confetti particles, adds
 * 10 diamonds and saves settings. The first close stops the confetti, pops this overlay and pushes
 * a GearBoxView showing a super box. The persisted flag uses the same prefs key as the login nag
 * view.
 */
using Fibers;
using UnityEngine;

public class LoginPrizeView : View, IGameView
{
    private static string PREFS_LOGIN_PRIZE_RECEIVED = "LoginPrizeReceived";

    public ParticleSystem confetti;

    private Game game;
    private BoardDefinition facebookBoard;
    private bool finished;

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;
    }

    public void Show()
    {
        finished = false;

        game.Director.Sounds.levelUp.Play();

        // Stop, rewinding to zero and a tiny Simulate step reset the effect, so it plays from the
        // start on each Show.
        confetti.Stop();
        confetti.time = 0;
        confetti.Simulate(0.001f);
        confetti.Play();

        // Each Show grants the diamonds, so two Shows grant 20.
        game.Director.UserSettings.Currency.Diamonds += 10;

        game.SaveUserSettings();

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
        if (finished)
        {
            return;
        }
        // Set before the view swap, so later clicks return early.
        finished = true;

        confetti.Stop();

        game.GameMenu.OverlayViews.PopView();
        game.GameMenu.OverlayViews.PushView<GearBoxView>().Show(GearBoxView.BoxType.SuperBox, facebookBoard);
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
}
