/*
 * Shows reward overlays after purchases and upgrades, waits until each is dismissed, then reports
 * a Kiip moment named after the item. Each coroutine pushes its view onto the overlay stack, polls
 * once per frame until it closes, and then calls SaveMoment. SaveMoment skips low-performance
 * devices, paying users and disabled ads, and only forwards the moment once the best character
 * rank is high enough.
 */
using System.Collections;

public static class AdProviderKiip
{
    public static Game gameReference;

    static AdProviderKiip()
    {
    }

    public static void SaveMoment(Game game, string momentId)
    {
        if (SystemInfoHelper.IsLowPerformanceDevice())
        {
            return;
        }

        // The reference is stored before the paying-user and ads checks, so it is set even when no
        // moment is sent, but not on low-performance devices.
        gameReference = game;
        if (game.Director.UserSettings.PayingUser)
        {
            return;
        }

        if (!game.Director.AdProviderManager.AreAdsEnabled)
        {
            return;
        }

        int rank;
        rank = game.Director.UserSettings.Characters.GetMaximumRankOfAnyCharacter(game.Director.rankDatabase);
        // Example: with RankRequiredForKiip of 5, a top rank of 4 passes because 4 + 1 >= 5, while
        // a top rank of 3 does not.
        if (rank + 1 >= game.Director.ConfigurationManager.Config.RankRequiredForKiip)
        {
            Kiip.SaveMoment(momentId);
        }
    }

    public static IEnumerator ShowBoardBoughtView(Game game, Board board)
    {
        BoardBoughtView view;
        view = game.GameMenu.OverlayViews.PushView<BoardBoughtView>();
        view.Show(board);
        while (view.gameObject.activeSelf)
        {
            yield return null;
        }

        // The moment id is a verb phrase plus the definition name, for example "buying " followed
        // by the board's name.
        SaveMoment(game, "buying " + board.Definition.Name);
    }

    public static IEnumerator ShowBoardLevelUpView(Game game, Board board, int coinPrice)
    {
        BoardLevelUpView view;
        view = game.GameMenu.OverlayViews.PushView<BoardLevelUpView>();
        view.Show(board, coinPrice);
        while (view.gameObject.activeSelf)
        {
            yield return null;
        }

        SaveMoment(game, "leveling up " + board.Definition.Name);
    }

    public static IEnumerator ShowCharacterBoughtView(Game game, Character character)
    {
        CharacterBoughtView view;
        view = game.GameMenu.OverlayViews.PushView<CharacterBoughtView>();
        view.Show(character);
        while (view.gameObject.activeSelf)
        {
            yield return null;
        }

        SaveMoment(game, "buying " + character.Definition.Name);
    }

    public static IEnumerator ShowCharacterRankUpView(Game game, Character character)
    {
        CharacterRankUpView view;
        view = game.GameMenu.OverlayViews.PushView<CharacterRankUpView>();
        view.Show(character);
        // The rank-up view signals completion through Finished rather than deactivation. The gear
        // box view is then awaited too, so the moment is saved only after both are gone.
        while (!view.Finished)
        {
            yield return null;
        }

        GearBoxView gearView;
        gearView = game.GameMenu.GetView<GearBoxView>();
        while (gearView.gameObject.activeSelf)
        {
            yield return null;
        }

        SaveMoment(game, "ranking up " + character.Definition.Name);
    }

    public static IEnumerator ShowPowerLevelUpView(Game game, ShopItem item)
    {
        PowerLevelUpView view;
        view = game.GameMenu.OverlayViews.PushView<PowerLevelUpView>();
        view.Show(item);
        while (view.gameObject.activeSelf)
        {
            yield return null;
        }

        SaveMoment(game, "leveling up " + item.Title);
    }
}
