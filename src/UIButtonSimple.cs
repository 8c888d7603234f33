using UnityEngine;

/// <summary>
/// On click, sends methodName to receiver with a UIEvent that carries payload. A null receiver
/// makes the button inert.
/// </summary>
public class UIButtonSimple : MonoBehaviour
{
	public GameObject receiver;
	public string methodName;
	public object payload;

	/// <summary>
	/// Left out of controller navigation.
	/// </summary>
	public bool hideIfController;

	void OnClick()
	{
		if (!enabled)
		{
			return;
		}

		UIGlobalEvents.Click(gameObject, payload);

		if (receiver != null && !string.IsNullOrEmpty(methodName))
		{
			UIEvent e = new UIEvent();
			e.sender = gameObject;
			e.payload = payload;
			receiver.SendMessage(methodName, e, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnPress(bool pressed)
	{
		if (pressed && enabled)
		{
			UIGlobalEvents.Press(gameObject, payload);
		}
	}
}
