/*
 * Shows a daily login reward. Show plays the level-up sound, restarts the confetti, adds the
 * reward to the diamond balance and saves settings at once. Closing stops the effect, saves again,
 * ends the flow fiber and fires the login-bonus event.
 */
using System.Collections;
using Fibers;
using UnityEngine;

public class DailyLoginBonusView : View, IGameView
{
	public UILabel levelUpTitle;

	public ParticleSystem confetti;

	public UILabel amount;

	private Game game;

	private Fiber flowFiber;

	private bool finished;

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		flowFiber = new Fiber(FiberBucket.Manual);
	}

	private void Update()
	{
		if (flowFiber != null)
		{
			flowFiber.Step();
		}
	}

	public void Show(int reward)
	{
		finished = false;
		game.Director.Sounds.levelUp.Play();
		confetti.Stop();
		// Rewinding and simulating a tiny step restarts the particles from the beginning instead
		// of resuming them.
		confetti.time = 0f;
		confetti.Simulate(0.001f);
		confetti.Play();
		amount.text = reward.ToString();
		game.Director.UserSettings.Currency.Diamonds += reward;
		game.Director.UserSettings.Save();
		flowFiber.Start(FlowLogic(reward));
		ControllerInputManager.Instance.RefreshGroups();
	}

	public bool Finished
	{
		get
		{
			return finished;
		}
	}

	private void CloseClicked(UIEvent e)
	{
		if (finished)
		{
			return;
		}
		finished = true;
		confetti.Stop();
		game.SaveUserSettings();
		flowFiber.Terminate();
		game.Director.GameEventManager.FireEvent(GameEventType.GetLoginBonus);
	}

	private IEnumerator FlowLogic(int reward)
	{
		yield return null;
	}
}
