/*
 * Abstract base for main menu tabs; MainMenuTabs sets tabButton before calling Initialize.
 */
using UnityEngine;

public abstract class MainMenuTab : MonoBehaviour
{
    public MainMenuTabButton tabButton;

    public abstract void Initialize (Game game);
}
