/*
 * Deactivates its game object on start and on every enable while no joystick is reported present.
 */
using UnityEngine;


public class DeactivateIfNoController : MonoBehaviour 
{

	private void Start()
	{
		if (!ControllerInputManager.Instance.IsJoystickPresent)
		{
			gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		if (!ControllerInputManager.Instance.IsJoystickPresent)
		{
			gameObject.SetActive(false);
		}
	}

}
