/*
 * Settings screen that binds toggle buttons to user settings and the push-notification state. Show
 * builds each toggle from the current value with a callback that writes the new value; the sound,
 * music and tutorial toggles save user settings right away. Show also writes the version string,
 * hides the restore-purchases and developer buttons and resets Finished. Close sets Finished,
 * credits and about push overlay views, and Facebook login starts a pooled fiber unless a login is
 * already in progress. Initialize must run first so these handlers have the game.
 */
using System;
using Fibers;
using UnityEngine;

public class SettingsView : View, IGameView
{
    public SettingsOptionsButton sound;
    public SettingsOptionsButton music;
    public SettingsOptionsButton tutorial;
    public SettingsOptionsButton notifications;
    public UILabel versionLabel;
    public Transform restorePurchasesButton;
    public GameObject devButton;

    private bool finished;
    private Game game;

    /// <summary>
    /// Show works from the Game it is given; the click handlers use the field set by Initialize.
    /// </summary>
    public void Show(Game game)
    {
        UserSettingsManager settings = game.Director.UserSettings;
        TournamentManager tm = game.Director.TournamentManager;

        sound.Initialize(settings.Settings.SoundsEnabled, (e) =>
        {
            settings.Settings.SoundsEnabled = e;
            settings.Save();
        });
        
        music.Initialize(settings.Settings.MusicEnabled, (e) =>
        {
            settings.Settings.MusicEnabled = e;
            settings.Save();
        });
        
        tutorial.Initialize(settings.TutorialActive, (e) =>
        {
            settings.TutorialActive = e;
            settings.Save();
        });

        // Without a valid cached device the toggle starts in the on state.
        bool pushEnabled = game.Director.CloudClient.HasValidDevice ? game.Director.CloudClient.CachedDevice.PushEnabled: true;
        notifications.Initialize(pushEnabled, (e) =>
        {
            // The device flag is only written when a device exists, but the local notification
            // switch is always updated.
            if (game.Director.CloudClient.HasValidDevice)
            {
                game.Director.CloudClient.CachedDevice.PushEnabled = e;
            }
            
            // Unlike the other toggles, this one does not call settings.Save.
            LocalNotificationManager.Enabled = e;
        });

        // Joins the short and build versions, e.g. "Version 1.2-345".
        versionLabel.text = "Version " + SystemInfoHelper.BundleShortVersion + "-" + SystemInfoHelper.BundleVersion;

        restorePurchasesButton.gameObject.SetActive(false);
        devButton.SetActive(false);

        finished = false;

        ControllerInputManager.Instance.RefreshGroups();
    }

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;
    }

    private void LoggedIntoFacebook()
    {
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
        finished = true;
    }

    private void ShowDeveloperMenu(UIEvent e)
    {
    }

    private void CreditsClicked(UIEvent e)
    {
        game.GameMenu.OverlayViews.PushView<CreditsView>().Show();
    }

    private void ShowGameCenterClicked(UIEvent e)
    {
    }

    private void ShowGameAboutClicked(UIEvent e)
    {
        game.GameMenu.OverlayViews.PushView<AboutView>().Show();
    }

    private void FacebookLoginClicked(UIEvent e)
    {
        // Taps during a login are ignored, so a second tap does not start another login.
        if (game.Director.FacebookClient.LoginInProgress)
        {
            return;
        }

        FiberCtrl.Pool.Run(FacebookUtils.EnsureLoggedInAndUserRegistered(game, game.Director.FacebookClient, game.Director.CloudClient), false);
    }

    void GoogleGameServices_LeaderboardsClicked(UIEvent e)
    {
    }

    private void GoogleGameServices_AchievementsClicked(UIEvent e)
    {
    }
}
