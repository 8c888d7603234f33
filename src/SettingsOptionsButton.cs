/*
 * Two-state toggle that shows either the on or the off object and reports changes through a
 * callback. Initialize sets the state before storing the new callback, so that callback is not
 * called for the initial value. Later sets, including Toggle clicks, do call it.
 */
using UnityEngine;
using System;

public class SettingsOptionsButton : MonoBehaviour
{
    public GameObject on;
    public GameObject off;
    public Action<bool> changed;

    bool isEnabled;

    public void Initialize(bool enabled, Action<bool> changed)
    {
        IsEnabled = enabled;
        this.changed = changed;
    }

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            // Setting the same value again still updates both objects and fires the callback.
            isEnabled = value;
            on.SetActive(isEnabled);
            off.SetActive(!isEnabled);
            if (changed != null)
            {
                changed(isEnabled);
            }
        }
    }

    void Toggle(UIEvent e)
    {
        IsEnabled = !IsEnabled;
    }
}
