/*
 * Shows the game-over view with menu music. The game camera stays enabled only if the previous
 * state was Playing, and level modules keep updating from it every frame. On exit, the game camera
 * and the falling-down follow camera are turned off, the player is cleared, and the token run
 * ends.
 */
using Fibers;
using System.Collections;
using UnityEngine;

public class GameStateGameOver : GameState
{
    public GameStateGameOver()
    {
    }

    protected override void Initialize(Game game)
    {
    }

    protected override void OnEnabled()
    {
        game.MusicPlayer.StartMenu(game.Music, null);
        game.gameCamera.SetEnabled(game.OldState == Game.State.Playing);

        game.GameMenu.MainViews.ShowView<GameOverView>().Begin();
    }
    protected override void OnDisabled()
    {
        game.gameCamera.Reset();

        var falldown = game.GetGameState<GameStateFallingDown>(Game.State.FallingDown);
        falldown.Environment.FollowCamera.enabled = false;

        game.gameCamera.SetEnabled(false);

        game.Player.Clear();

        game.Director.UserSettings.Tokens.EndRun(game);
    }

    protected override IEnumerator Logic()
    {
        while (true)
        {
            game.UpdateModulesFromCamera(game.gameCamera.camera, game.Player.transform.position.x, false);
            yield return null;
        }
    }
}
