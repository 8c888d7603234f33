using System.Collections;
using System.Collections.Generic;
using Fibers;

/// <summary>
/// The shared fiber pool. Run starts a fire-and-forget fiber stepped by the frame loop, taking
/// its first step at once unless told otherwise. AllocateFiber hands out a recycled fiber;
/// ReleaseFiber terminates it (running its exit handlers), returns it and clears the reference.
/// </summary>
public class FiberCtrl
{
	public static readonly FiberCtrl Pool = new FiberCtrl();

	private readonly Stack<Fiber> free = new Stack<Fiber>();

	public Fiber Run(IEnumerator enumerator, bool stepNow = true)
	{
		Fiber fiber = new Fiber(enumerator, FiberBucket.Update);
		if (stepNow)
		{
			fiber.Step();
		}
		return fiber;
	}

	public Fiber AllocateFiber(IEnumerator enumerator, FiberBucket bucket = FiberBucket.Update)
	{
		if (free.Count == 0)
		{
			return new Fiber(enumerator, bucket);
		}
		Fiber fiber = free.Pop();
		fiber.Bucket = bucket;
		fiber.Start(enumerator);
		return fiber;
	}

	public void ReleaseFiber(ref Fiber fiber)
	{
		if (fiber == null)
		{
			return;
		}
		Fiber released = fiber;
		fiber = null;
		released.Terminate();
		free.Push(released);
	}
}
