/*
 * Shows the skateboard or scooter pivot depending on the mode and waits for equip or close. exit
 * is -1 while open, 0 after equip and 1 after close. Only the first click counts, and either click
 * invokes the same callback. Finished and ExitCode both read that value.
 */
using System;
using UnityEngine;

public class EquipView : View, IGameView
{
	public enum GameMode
	{
		Tournament,
		League
	}

	public GameObject skateboardPivot;

	public GameObject scooterPivot;

	private Action callback;

	private int exit = -1;

	public void Initialize(GameMenu gameMenu)
	{
	}

	public void Show(GameMode gameMode, Action callback)
	{
		this.callback = callback;
		skateboardPivot.SetActive(gameMode == GameMode.Tournament);
		scooterPivot.SetActive(gameMode == GameMode.League);
		exit = -1;
		ControllerInputManager.Instance.RefreshGroups();
	}

	private void EquipClicked(UIEvent e)
	{
		if (exit != -1)
		{
			return;
		}
		exit = 0;
		if (callback != null)
		{
			callback();
		}
	}

	private void CloseClicked(UIEvent e)
	{
		if (exit != -1)
		{
			return;
		}
		exit = 1;
		if (callback != null)
		{
			callback();
		}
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
