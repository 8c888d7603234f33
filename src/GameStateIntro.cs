/*
 * Plays an intro camera flight in the start environment, then switches to the main menu. OnEnabled
 * clears spawned elements, resets modules, enables the start camera, and shows the intro view,
 * whose skip button calls Skip. Logic steps a manually driven fiber every frame and changes state
 * once Step returns false. Skip starts a half-second ease to the idle camera on that same fiber,
 * which Logic keeps stepping.
 */
using Fibers;
using System.Collections;
using UnityEngine;

public class GameStateIntro : GameState
{
    IntroView introView;

    Fiber fiber;

    public GameStateIntro()
    {
    }

    protected override void Initialize(Game game)
    {
    }

    protected override void OnEnabled()
    {
        game.MusicPlayer.StartMenu(game.Music, null);

        game.LevelSpawner.GameElementSpawner.Clear(game.StartEnvironment.ModuleSpawnLocation.position);
        game.ResetModules(false);
        game.UpdateModulesFromCamera(game.gameCamera.camera, 0, false);
        game.gameCamera.SetEnabled(false);

        game.StartEnvironment.camera.enabled = true;


        introView = game.GameMenu.MainViews.ShowView<IntroView>();
        introView.Begin(game.StartEnvironment.IntroCameraDuration);
        introView.OnSkipClicked = Skip;
    }

    protected override void OnDisabled()
    {
    }

    void Skip()
    {
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        // The start camera is passed as both the animated camera and the starting pose, so the
        // ease begins from wherever the flight currently is.
        fiber.Start(FiberAnimations.AnimateCamera(game.StartEnvironment.camera,
            game.StartEnvironment.camera, game.StartEnvironment.IdleCamera, 0.5f,
            curve, curve, curve));
    }

    protected override IEnumerator Logic()
    {
        // In the Manual bucket the fiber advances only through the Step calls below, so its
        // progress is tied to this state's Logic.
        fiber = new Fiber(MoveCamera(), FiberBucket.Manual);

        while (fiber.Step())
            yield return null;

        game.CurrentState = Game.State.MainMenu;
    }

    IEnumerator MoveCamera()
    {
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        // The two legs run in sequence. The first goes from the intro pose to the second intro
        // pose over IntroCameraDuration. The second goes to the idle pose, which the main menu
        // also aligns to.
        yield return FiberAnimations.AnimateCamera(game.StartEnvironment.camera,
            game.StartEnvironment.IntroCamera, game.StartEnvironment.IntroCamera2, game.StartEnvironment.IntroCameraDuration,
            game.StartEnvironment.IntroCameraCurve, curve, curve);

        yield return FiberAnimations.AnimateCamera(game.StartEnvironment.camera,
            game.StartEnvironment.IntroCamera2, game.StartEnvironment.IdleCamera, game.StartEnvironment.AlignToIdleDuration,
            game.StartEnvironment.AlignToIdleCurve, curve, curve);
    }
}
