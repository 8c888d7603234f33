/*
 * A view whose Finished flag is cleared by Show and set by Close.
 */
using UnityEngine;

public class AdBlockView : View, IGameView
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
