using UnityEngine;

[RequireComponent(typeof (UILocalize))]
[RequireComponent(typeof (UILabel))]
public class TapToContinueLabel : MonoBehaviour
{
    void Start()
    {
        // If we don't have a joystick, restore the hardcoded label
        if (!ControllerInputManager.Instance.IsJoystickPresent)
        {
            GetComponent<UILocalize>().enabled = false;
            GetComponent<UILabel>().text = NGUILocalization.Get("TAP_TO_CONTINUE");
        }
    }
}
