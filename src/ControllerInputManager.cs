using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gamepad navigation across the button groups of the view that has focus. Created on first use.
/// </summary>
public class ControllerInputManager
{
	public enum Direction
	{
		UP,
		DOWN,
		LEFT,
		RIGHT
	}

	private static ControllerInputManager instance;

	private View currentView;
	private AbstractGroup[] groups = new AbstractGroup[0];
	private AbstractGroup currentGroup;

	public static ControllerInputManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ControllerInputManager();
			}
			return instance;
		}
	}

	public bool IsJoystickPresent
	{
		get { return InControl.InputManager.ActiveDevice != InControl.InputDevice.Null; }
	}

	/// <summary>
	/// Focus moves to the view's groups; with a joystick present the first group that has buttons
	/// is entered.
	/// </summary>
	public void NewViewEvent(View view)
	{
		currentView = view;
		currentGroup = null;
		groups = view != null ? view.GetComponentsInChildren<AbstractGroup>(true) : new AbstractGroup[0];

		foreach (AbstractGroup group in groups)
		{
			group.ViewChanged();
		}
		RefreshGroups();
	}

	public void RefreshGroups()
	{
		if (currentView == null)
		{
			return;
		}

		List<AbstractGroup> withButtons = new List<AbstractGroup>();
		foreach (AbstractGroup group in groups)
		{
			if (group == null || !group.gameObject.activeInHierarchy)
			{
				continue;
			}
			group.Refresh();
			if (group.HasActiveSelectables)
			{
				withButtons.Add(group);
			}
		}

		if (currentGroup != null && !withButtons.Contains(currentGroup))
		{
			currentGroup = null;
		}

		if (currentGroup == null && withButtons.Count > 0 && IsJoystickPresent)
		{
			currentGroup = withButtons[0];
			currentGroup.EnterGroup(Vector2.zero);
		}
	}
}
