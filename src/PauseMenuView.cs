/*
 * Pauses the game and shows the current mission panel with the outfits button disabled. When the
 * tutorial setting is on, Show creates a manual fiber that Update steps: after four seconds it
 * spawns an attention hand pointing at the pause button and keeps it until the fiber ends, when
 * its exit action destroys the hand. Closing terminates that fiber, shows the back-to-game overlay
 * and marks the view finished; Finished can also be set from outside.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Fibers;
using UnityEngine;

public class PauseMenuView : View, IGameView
{
    public Instantiator2 missionInstantiator;

    public GameObject tutorialPivot;
    public GameObject pauseButton;

    private MissionPanel missionPanel;
    private Game game;

    private Fiber tutorialFiber;
    private bool finished;

    public void Initialize(GameMenu gameMenu)
    {
        game = gameMenu.Game;

        // The panel instance is fetched once here and reused by Show and
        // updateCurrentCharRankInfo.
        missionInstantiator.DisableAutomaticInstanceCreation = true;
        missionPanel = missionInstantiator.GetInstanceAs<MissionPanel>();
        missionPanel.Initialize(game, false, false);
        missionPanel.SetOutfitsButtonAvailable(false);
    }

    public void Show()
    {
        finished = false;

        // Show passes true as the third argument, unlike Initialize and updateCurrentCharRankInfo.
        missionPanel.Initialize(game, false, true);

        // The pivot's visibility follows the same setting that decides whether the tutorial fiber
        // is created.
        tutorialPivot.SetActive(game.Director.UserSettings.TutorialActive);
        if (game.Director.UserSettings.TutorialActive)
        {
            tutorialFiber = new Fiber(Tutorial(), FiberBucket.Manual);
        }

        game.Paused = true;
    }

    public void updateCurrentCharRankInfo()
    {
        // The panel is null until Initialize has run, so an earlier call does nothing.
        if (missionPanel != null)
        {
            missionPanel.Initialize(game, false, false);
            missionPanel.SetOutfitsButtonAvailable(false);
        }
    }

    protected override void OnFadeDone(IViewFadeDirection direction)
    {
        ControllerInputManager.Instance.RefreshGroups();
    }

    private void CloseClicked(UIEvent e)
    {
        if (tutorialFiber != null)
        {
            tutorialFiber.Terminate();
            // Cleared so Update stops stepping it.
            tutorialFiber = null;
        }

        game.GameMenu.OverlayViews.ShowView<BackToGameView>().Show();
        finished = true;
    }

    public bool Finished
    {
        get
        {
            return finished;
        }
        set
        {
            finished = value;
        }
    }

    private void Update()
    {
        if (tutorialFiber != null)
        {
            tutorialFiber.Step();
        }
    }

    private IEnumerator Tutorial()
    {
        yield return FiberHelper.Wait(4);

        // The hand starts 0.3 units left of and below the pause button and points at it.
        AttentionHand hand = game.GameMenu.CreateHand(gameObject, pauseButton.transform.position + new Vector3(-0.3f, -0.3f, 0), pauseButton.transform.position, false);
        // Registered as the fiber's exit action, so the hand is destroyed when the fiber stops.
        yield return new Fiber.OnExit(() =>
            {
                UnityEngine.Object.Destroy(hand.gameObject);
                hand = null;
            });

        // Keeps the fiber, and so the hand, alive until it is terminated.
        while (true)
        {
            yield return null;
        }
    }
}
