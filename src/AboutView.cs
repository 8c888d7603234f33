/*
 * Holds an about screen that exits only by closing: exit stays -1 while open, and the first close
 * sets it to 1.
 */
using UnityEngine;

public class AboutView : View, IGameView
{
	private int exit = -1;

	public void Initialize(GameMenu gameMenu)
	{
	}

	private void CloseClicked(UIEvent e)
	{
		if (exit != -1)
		{
			return;
		}
		exit = 1;
	}

	public void Show()
	{
		exit = -1;
		ControllerInputManager.Instance.RefreshGroups();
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
