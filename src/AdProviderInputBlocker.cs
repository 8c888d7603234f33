/*
 * Blocks input during an ad by pushing an AdBlockView onto the game menu's overlay views and
 * closing it later; both coroutines complete immediately.
 */
using System.Collections;

public class AdProviderInputBlocker : IAdProviderInputBlocker
{
    private Game game;

    private AdBlockView adBlockView;

    public AdProviderInputBlocker(Game game)
    {
        this.game = game;
    }

    public IEnumerator Show()
    {
        // The guard stops repeated Show calls from pushing a second blocking view while one is
        // held.
        if (adBlockView == null)
        {
            adBlockView = game.GameMenu.OverlayViews.PushView<AdBlockView>();
            adBlockView.Show();
        }

        yield break;
    }

    public IEnumerator Hide()
    {
        if (adBlockView)
        {
            adBlockView.Close();
        }

        yield break;
    }
}
