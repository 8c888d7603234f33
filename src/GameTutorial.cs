/*
 * Runs the in-game tutorial as a manually stepped fiber. Logic drives a nested fiber of steps:
 * jump, high jump, coin streaks and completion. Each step installs its own resetModules and died
 * callbacks and listens for game events. Whenever the player falls or dies, Logic respawns them at
 * the current module's start, re-pushes the step's levels and calls died. Each Run advances one
 * step and returns true once the fiber ends, after which missions are re-enabled and the tutorial
 * flag is saved off.
 */
using System;
using System.Collections;

using Fibers;

using UnityEngine;

using System.Collections.Generic;

public class GameTutorial
{
    /// <summary>
    /// Reused across Start calls; a running fiber is terminated before the new logic starts.
    /// </summary>
    private Fiber fiber;

    private Game game;
    private InGameTutorial tutorial;
    /// <summary>
    /// The module currently being played, refreshed each frame by Logic; the steps read it to
    /// detect when a tutorial module has been left.
    /// </summary>
    private ModuleGameElementSpawner.ModuleInfo module;
    /// <summary>
    /// Set by the active step to re-push that step's levels after a reset.
    /// </summary>
    private Action resetModules;
    /// <summary>
    /// Set by the active step; runs after the player is put back following a fall or death.
    /// </summary>
    private Action died;



    public GameTutorial()
    {

    }

    public void Start(Game game)
    {
        this.game = game;
        if (fiber != null)
        {
            fiber.Terminate();
        }
        else
        {
            fiber = new Fiber(FiberBucket.Manual);
        }
        fiber.Start(Logic(game));
        tutorial = game.GameMenu.GetView<InGameView>().tutorial;
    }

    public void End()
    {
        fiber.Terminate();
    }

    public bool IsFinished
    {
        get
        {
            return fiber.IsTerminated;
        }
    }

    public bool Run()
    {
        fiber.Step();
        return IsFinished;
    }

    bool HasPlayerFallen
    {
        get
        {
            // Falling below the spawner's bottom anchor is handled the same way as dying.
            return (game.Player.transform.position.y < game.LevelSpawner.BottomAnchor);
        }
    }

    void ResetModules(Game game)
    {
        game.LevelSpawner.Reset();
    }

    IEnumerator Logic(Game game)
    {
        // Disable missions tutorial
        game.Director.UserSettings.Characters.Current.Missions.Enabled = false;

        Fiber steps = new Fiber(TutorialSteps(), FiberBucket.Manual);

        // Give the fiber a chance to run a little code before the game starts
        steps.Step();

        // The first Step has run LearnToJump up to its first yield, which assigns resetModules;
        // the call below would otherwise have no delegate to invoke.
        game.LevelSpawner.Reset();
        resetModules();
        while (true)
        {
            module = game.LevelSpawner.GameElementSpawner.CurrentModuleInfo;
            // Steps only advance once the spawner reports a current module, since every step reads
            // it.
            if (module != null)
            {
                // Run game step
                bool running = steps.Step();

                if (HasPlayerFallen || game.Player.IsDead)
                {
                    // tell the game to move the player back to the start
                    game.Player.Reset(game.Settings);
                    game.Player.animator.Reset();

                    // make sure the player falls on a platform
                    Vector3 position = module.module.startAnchor + new Vector3(1.5f, 1.0f, 0.0f);
                    // A start anchor of (x, y, z) becomes (x + 1.5, y + 1, 0).
                    position.z = 0.0f;
                    game.Player.SetPosition(position);
                    // The spawner is cleared and the step's levels are re-pushed so the player
                    // restarts the current step; died then updates the task display.
                    game.LevelSpawner.Reset();
                    resetModules();
                    if (died != null)
                    {
                        died();
                    }
                }

                // Breaking only after the fall check means a death on the final step still
                // triggers a reset first.
                if (!running)
                {
                    break;
                }
            }

            yield return null;
        }

        game.Session.Reset(); // reset missions

        // Enable missions tutorial
        game.Director.UserSettings.Characters.Current.Missions.Enabled = true;

        // Clears and saves the tutorial flag, then lets the in-game view refresh its tutorial
        // display.
        game.Director.UserSettings.TutorialActive = false;
        game.Director.UserSettings.Save();
        game.GameMenu.GetView<InGameView>().RefreshTutorial();
    }

    IEnumerator TutorialSteps()
    {
        yield return LearnToJump();
        yield return DoubleJump();
        yield return CollectCoins();
        yield return CompleteTutorial();
    }

    private IEnumerator LearnToJump()
    {
        // Levels are pushed from last to first: TutorialLevels[2] with count int.MaxValue, then
        // [1] and [0] with count 1. The wait below expects the module of [0] first.
        resetModules = () =>
        {
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[2], int.MaxValue);
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[1], 1);
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[0], 1);
        };

        died = () =>
        {
            tutorial.ResetTasks();
            tutorial.Fail(Language.Get("TRY_AGAIN"));
        };

        // Any emitted game event counts toward the task of count 2; Succeed is shown only when
        // CompleteTask reports the task done.
        Action eventEmitted = () =>
        {
            if (tutorial.CompleteTask())
            {
                tutorial.Succeed(Language.Get("GREAT"), 1f);
            }
        };

        // The yielded OnExit unsubscribes eventEmitted, so the handler does not outlive this step.
        yield return new Fiber.OnExit(() =>
        {
            game.GameEventEmitted -= eventEmitted;
        });

        if (ControllerInputManager.Instance.IsJoystickPresent)
        {
            tutorial.SetTask(Language.Get("PRESS_A_TO_JUMP"), 2, false);
        }
        else
        {
            tutorial.SetTask(Language.Get("TAP_TO_JUMP"), 2, true);
        }

        game.GameEventEmitted += eventEmitted;
        yield return null;

        string moduleIDtoPlay = game.Settings.TutorialLevels[0].pools[0].modules[0].module;

        // The step ends when play moves past the first module of TutorialLevels[0], whether or not
        // the task was completed.
        while (module.module.ID == moduleIDtoPlay)
        {
            yield return null;
        }
    }

    private IEnumerator DoubleJump()
    {
        // Same pattern as LearnToJump without TutorialLevels[0], so a reset here starts from
        // TutorialLevels[1].
        resetModules = () =>
        {
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[2], int.MaxValue);
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[1], 1);
        };

        died = () =>
        {
            tutorial.ResetTasks();
            tutorial.Fail(Language.Get("TRY_AGAIN"));
        };

        Action eventEmitted = () =>
        {
            if (tutorial.CompleteTask())
            {
                tutorial.Succeed(Language.Get("NICE"), 2f);
            }
        };

        yield return new Fiber.OnExit(() =>
        {
            game.GameEventEmitted -= eventEmitted;
        });

        if (ControllerInputManager.Instance.IsJoystickPresent)
        {
            tutorial.SetTask(Language.Get("PRESS_TO_HIGH_JUMP"), 2, false);
        }
        else
        {
            tutorial.SetTask(Language.Get("TAP_TO_HIGH_JUMP"), 2, true);
        }

        game.GameEventEmitted += eventEmitted;

        string moduleIDtoPlay = game.Settings.TutorialLevels[1].pools[0].modules[0].module;

        while (module.module.ID == moduleIDtoPlay)
        {
            yield return null;
        }
    }

    private IEnumerator CollectCoins()
    {
        resetModules = () =>
        {
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[2], int.MaxValue);
        };

        // Three streak bonuses end the step. died sets the captured currentStreaks back to 0, so a
        // death restarts the count.
        int totalCoinStreaks = 3;
        int currentStreaks = 0;

        died = () =>
        {
            tutorial.ResetTasks();
            tutorial.Fail(Language.Get("TRY_AGAIN"));
            currentStreaks = 0;
        };

        GameEventManager.EventHandler eventEmitted = (GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute) =>
        {
            if (gameEvent == GameEventType.StreakBonusActivated)
            {
                if (tutorial.CompleteTask())
                {
                    tutorial.Succeed(Language.Get("GREAT_JOB"), 2f);
                }
                currentStreaks++;
            }
        };

        yield return new Fiber.OnExit(() =>
        {
            game.Director.GameEventManager.OnEvent -= eventEmitted;
        });
        tutorial.SetTask(string.Format(Language.Get("COLLECT_COINS"), totalCoinStreaks), totalCoinStreaks, false);

        game.Director.GameEventManager.OnEvent += eventEmitted;

        while (currentStreaks < totalCoinStreaks)
        {
            yield return null;
        }

        // Custom tutorial levels are dropped once three streaks are reached.
        game.LevelSpawner.PopAllCustomLevels();
    }

    /// <summary>
    /// Pushes TutorialLevels[3] and waits 3 seconds. It then points a hand at the pause button, or
    /// shows a pause prompt when a joystick is present, until the paused state changes, and removes
    /// the hand when that happens or when the step exits.
    /// </summary>
    private IEnumerator ExplainMissions()
    {
        game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[3], int.MaxValue);

        resetModules = () =>
        {
            game.LevelSpawner.PushLevel(game.Settings.TutorialLevels[3], int.MaxValue);
        };

        yield return FiberHelper.Wait(3.0f);

        Transform pauseButton = game.GameMenu.GetView<InGameView>().pauseButton;

        AttentionHand hand = null;

        if (!ControllerInputManager.Instance.IsJoystickPresent)
        {
            hand = game.GameMenu.CreateHand(game.GameMenu.GetView<InGameView>().gameObject,
                game.GameMenu.GetView<InGameView>().transform.position, pauseButton.TransformPoint(new Vector3(0, 0, 0)), true);
        }
        else
        {
            tutorial.SetTask(Language.Get("PRESS_B_TO_PAUSE"), 0, false);
        }

        bool running = true;

        Action<Game> pausedChanged = (obj) =>
        {
            if (hand != null)
            {
                GameObject.Destroy(hand.gameObject);
            }
            hand = null;
            running = false;
        };

        game.PausedChanged += pausedChanged;

        yield return new Fiber.OnExit(() =>
        {
            if (hand != null)
            {
                GameObject.Destroy(hand.gameObject);
            }
            hand = null;
            game.PausedChanged -= pausedChanged;
        });

        // Pops the custom levels, then re-pushes TutorialLevels[3] through resetModules before
        // waiting.
        game.LevelSpawner.PopAllCustomLevels();
        resetModules();
        while (running)
        {
            yield return null;
        }
        if (hand != null)
        {
            GameObject.Destroy(hand.gameObject);
        }
    }

    private IEnumerator CompleteTutorial()
    {
        game.LevelSpawner.PopAllCustomLevels();
        yield return null;
        // The timer counts down by Time.deltaTime regardless of pause. Starting from 5, the award
        // view appears once the timer reaches 3, about 2 seconds in, unless the shield preference
        // was already 1.
        float timer = 5f;
        bool awardShown = false;
        if (PlayerPrefs.GetInt("GetTutorialShieldAward", 0) == 1)
        {
            tutorial.inGameView.showUseShieldButton();
            awardShown = true;
        }
        while (IsInTutorialModule())
        {
            BetterList<GameElementTraits> elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;
            // Every spawned coin is picked up each frame while play is still in a tutorial module.
            for (int i = 0; i < elements.size; i++)
            {
                Coin coin = elements[i] as Coin;
                if (coin != null)
                {
                    coin.Pickup(false);
                }
            }

            if (timer <= 3f&&!awardShown)
            {
                awardShown = true;
                GetAwardView getAward = game.GameMenu.OverlayViews.PushView<GetAwardView>();
                game.GameMenu.OverlayViews.ShowView<GetAwardView>().Show();
            }
            if (timer >0f)
            {
                timer -= Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// True when no module is known yet, or when the current module ID matches the first module in
    /// the first pool of any tutorial level. With four tutorial levels, a module matching none of
    /// them returns false and ends CompleteTutorial's loop.
    /// </summary>
    public bool IsInTutorialModule()
    {
        if (module == null)
        {
            return true;
        }
        for (int i = 0; i < game.Settings.TutorialLevels.Length; i++)
        {
            Level tutorialLevel = game.Settings.TutorialLevels[i];
            if (tutorialLevel.pools[0].modules[0].module == module.module.ID)
            {
                return true;
            }
        }
        return false;
    }
}
