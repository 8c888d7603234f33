/*
 * Shows a credits message in a scroll panel. Show moves the message under the panel's scroll root,
 * sizes the content and scrolls to the message's far end. Closing moves the message back and sets
 * Finished.
 */
using UnityEngine;

public class CreditsView : View, IGameView
{
    public UIScrollableHorizontalPanelBase scrollPanel;
    
    public UIContainer messageContainer;
    
    bool done = false;

    public void Initialize(GameMenu gameMenu)
    {

    }
    public void Show()
    {
        messageContainer.transform.parent = scrollPanel.ScrollRoot.transform;
        scrollPanel.CalculateContentSize(false);
        scrollPanel.SetScroll(new Vector2(0.0f, -messageContainer.size.y));
        done = false;

        ControllerInputManager.Instance.RefreshGroups();
    }
    void CloseClicked(UIEvent e)
    {
        // The message is moved back on every close, even after done is already set.
        messageContainer.transform.parent = scrollPanel.transform;
        if (done)
        {
            return;
        }
        done = true;
    }

    /// <summary>
    /// Both scroll handlers move 0.5 from the current top edge. That edge is the scroll root's y
    /// plus half the panel height.
    /// </summary>
    void ScrollUp(UIEvent e)
    {
        float totalTop = scrollPanel.ScrollRoot.localPosition.y + (scrollPanel.size.y * 0.5f);
        float top = totalTop - 0.5f;
        scrollPanel.SetScroll(new Vector2(0, top));
    }
    void ScrollDown(UIEvent e)
    {
        float totalTop = scrollPanel.ScrollRoot.localPosition.y + (scrollPanel.size.y * 0.5f);
        float top = totalTop + 0.5f;
        scrollPanel.SetScroll(new Vector2(0, top));
    }
    public bool Finished
    {
        get
        {
            return done;
        }
    }
}
