/*
 * Runs a three-second countdown before play resumes, drawing a pie timer and the whole seconds
 * left. Show resets the time and restarts a manually stepped fiber, which Update advances once per
 * frame; when the count reaches zero the view marks itself finished and unpauses the game.
 */
using System.Collections;
using Fibers;
using UnityEngine;

public class BackToGameView : View, IGameView
{
	private static float Duration = 3f;
	public UIPieSprite timer;
	public UILabel timerLabel;
	
	private bool exit;
	
	private Game game;
	
	private Fiber fiber;
	
	private float countDown;

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		fiber = new Fiber(FiberBucket.Manual);
		countDown = Duration;
	}
	
	public void Show()
	{
		exit = false;
		countDown = Duration;
		fiber.Start(Logic());
	}
	
	private void Update()
	{
		if (fiber != null)
		{
			fiber.Step();
		}
	}
	
	protected override void OnExit()
	{
		if (fiber != null)
		{
			fiber.Terminate();
		}
	}
	
	private IEnumerator Logic()
	{
		while (true)
		{
			// The angle grows from 0 to 360 as time runs out; with 1.5 s of 3 left it is 180.
			timer.DeltaAngle = Mathf.Lerp(0f, 360f, 1f - Mathf.Clamp01(countDown / Duration));
			if (countDown <= 0f)
			{
				break;
			}
			countDown -= Time.deltaTime;
			timerLabel.text = Mathf.CeilToInt(countDown).ToString();
			yield return null;
		}
		exit = true;
		game.Paused = false;
		yield break;
	}
	
	private void CancelClicked(UIEvent e)
	{
		// Each cancel halves the time left, so repeated taps shorten the wait quickly.
		countDown *= 0.5f;
	}
	
	public bool Finished
	{
		get
		{
			if (exit)
			{
				countDown = Duration;
			}
			return exit;
		}
	}
	
	public float NormalizedTime
	{
		get
		{
			return 1f - Mathf.Clamp01(countDown / Duration);
		}
	}
}
