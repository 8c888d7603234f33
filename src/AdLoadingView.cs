/*
 * Tracks one open or closed flag: Show clears it, Close sets it, and Finished reports it.
 */
using UnityEngine;

public class AdLoadingView : View, IGameView
{
	private bool exit;

	public void Initialize(GameMenu gameMenu)
	{
	}

	public void Show()
	{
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
