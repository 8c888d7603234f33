/*
 * Shows a message with one or two buttons and records which button ended it. ShowMessage sets the
 * text, hides any button whose caption is null or empty, and places the first button either
 * centred or mirrored opposite the second. Button0Clicked stores exit code 0 and CloseClicked
 * stores 1; only the first click counts, and callers poll Finished and ExitCode.
 */
using Fibers;
using UnityEngine;

public class MessageBoxView : View, IGameView
{
    public UILabel messageLabel;
    public UILabel button0TextLabel;
    public UILabel button1TextLabel;
    public GameObject button0;
    public GameObject button1;

    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void ShowMessage(string message, string button0Text, string button1Text = null, bool bQuit = false)
    {
        messageLabel.text = message;
        messageLabel.ForceUpdate();
        button0.SetActive(!string.IsNullOrEmpty(button0Text));
        button1.SetActive(!string.IsNullOrEmpty(button1Text));

        if (!string.IsNullOrEmpty(button0Text))
        {
            button0TextLabel.text = button0Text;
        }
        if (!string.IsNullOrEmpty(button1Text))
        {
            button1TextLabel.text = button1Text;
        }

        Vector3 position = button0.transform.localPosition;
        // With one button the first sits at x 0; with two it mirrors the second across the centre,
        // e.g. a second button at x 120 puts the first at -120.
        position.x = string.IsNullOrEmpty(button1Text) ? 0 : -button1.transform.localPosition.x;
        button0.transform.localPosition = position;

        // -1 marks the box as open again for this message.
        exit = -1;

        ControllerInputManager.Instance.RefreshGroups();
    }

    private void Button0Clicked(UIEvent e)
    {
        // Later clicks leave the first recorded choice in place.
        if (exit != -1)
        {
            return;
        }
        exit = 0;
    }

    private void CloseClicked(UIEvent e)
    {
        if (exit != -1)
        {
            return;
        }
        exit = 1;
    }

    public bool Finished
    {
        get
        {
            return exit != -1;
        }
    }

    public int ExitCode
    {
        get
        {
            return exit;
        }
    }
}
