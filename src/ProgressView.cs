/*
 * Shows a message next to a spinner while something runs; ShowMessage opens it, and the caller
 * ends it with Close, which makes Finished true.
 */
using Fibers;
using UnityEngine;

public class ProgressView : View, IGameView
{
    public UILabel messageLabel;
    public UISprite spinner;

    private bool exit;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void ShowMessage(string message)
    {
        messageLabel.text = message;
        exit = false;
    }

    public void Close()
    {
        exit = true;
    }

    public bool Finished
    {
        get
        {
            return exit;
        }
    }
}
