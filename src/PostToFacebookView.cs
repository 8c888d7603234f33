/*
 * Shows a message with an optional single button and records how it was dismissed. ShowMessage
 * sets the text, hides the button when its caption is null or empty, and reopens the view. The
 * button gives exit code 0 and close gives 1; the first click wins.
 */
using Fibers;
using UnityEngine;

public class PostToFacebookView : View, IGameView
{
    public UILabel messageLabel;
    public UILabel button0TextLabel;
    public GameObject button0;

    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void ShowMessage(string message, string button0Text)
    {
        messageLabel.text = message;
        messageLabel.ForceUpdate();
        button0.SetActive(!string.IsNullOrEmpty(button0Text));

        if (!string.IsNullOrEmpty(button0Text))
        {
            button0TextLabel.text = button0Text;
        }

        // -1 marks the view as open; Finished reads this.
        exit = -1;

        ControllerInputManager.Instance.RefreshGroups();
    }

    private void Button0Clicked(UIEvent e)
    {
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
