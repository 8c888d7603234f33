/*
 * Base class for timed boosts. Begin stores the game and player, wraps the subclass's Logic
 * coroutine in a manually stepped Fiber, and then calls Started. The owner calls Step each frame
 * until IsFinished is true. End terminates the fiber and runs Ended at most once per Begin.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public abstract class BoostBehaviour : MonoBehaviour
{
	private Fiber logic;
	protected Game game;
	protected GamePlayer player;

	private bool endedWasCalled;

	protected abstract void Started();
	protected abstract void Ended();

	protected abstract IEnumerator Logic();

	public void Begin(Game game, GamePlayer player)
	{
		this.game = game;
		this.player = player;
		this.logic = new Fiber(Logic(), FiberBucket.Manual);
		Started();
		endedWasCalled = false;
	}
	
	public void End()
	{
		logic.Terminate();
		if (!endedWasCalled)
			Ended();
		endedWasCalled = true;
	}
	
	public void Destroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}

	public void Step()
	{
		logic.Step();

	}

	public bool IsFinished
	{
		get
		{
			return logic.IsTerminated;
		}
	}
	
	public virtual int OnGameOverPriority()
	{
		return 0;
	}
	
	public virtual void OnGameOver(ref bool cancelGameover)
	{
	}
}
