/*
 * Checks small rules without the game fixture: number formatting, screen-aspect sizing and the
 * order in which the fiber helpers step their child enumerators.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;
using Xunit;

public class RuleTests
{
	[Fact]
	public void NumbersAreFormattedWithThousandsSeparatorOrKiloPrefix()
	{
		Assert.Equal("1,234,567", 1234567.FormatNumber(false));
		Assert.Equal("12K", 12345.FormatNumber(true));
	}

	[Fact]
	public void LayoutSizeGrowsOnlyOneSideToMatchTheScreen()
	{
		// A 640x960 screen has a width/height of 0.667, while 4.8x3.2 has 1.5. The width stays and
		// the height grows to 4.8 / 0.667 = 7.2. A negative size comes back unchanged.
		Screen.width = 640;
		Screen.height = 960;
		Vector2 size = LoadingView.AdjustSizeForScreenAspect(new Vector2(4.8f, 3.2f));
		Assert.Equal(4.8f, size.x, 3);
		Assert.Equal(7.2f, size.y, 3);
		Assert.Equal(new Vector2(-1f, 2f), LoadingView.AdjustSizeForScreenAspect(new Vector2(-1f, 2f)));
	}

	static IEnumerator Steps(List<string> log, string name, int count)
	{
		for (int i = 0; i < count; i++)
		{
			log.Add(name + i);
			yield return null;
		}
	}

	[Fact]
	public void SerialFibersStartTheNextInTheFrameThePreviousEnds()
	{
		var log = new List<string>();
		var fiber = new Fiber(FiberHelper.RunSerial(Steps(log, "a", 2), Steps(log, "b", 1)), FiberBucket.Manual);
		// Each Step advances one frame, logging a0 and then a1. On the third step a finishes and b
		// starts within that same step, logging b0.
		fiber.Step();
		fiber.Step();
		Assert.Equal(new[] { "a0", "a1" }, log);
		fiber.Step();
		Assert.Equal(new[] { "a0", "a1", "b0" }, log);
		while (fiber.Step())
		{
		}
		Assert.True(fiber.IsTerminated);
	}

	[Fact]
	public void ParallelFibersStepTogetherAndTerminateTheirChildrenOnExit()
	{
		var log = new List<string>();
		bool exited = false;
		var fiber = new Fiber(FiberHelper.RunParallel(Steps(log, "a", 3), WithExit(() => exited = true)), FiberBucket.Manual);
		fiber.Step();
		Assert.Equal(new[] { "a0" }, log);
		// Terminating the parent runs the exit handler that WithExit registered on its first step.
		fiber.Terminate();
		Assert.True(exited);
	}

	static IEnumerator WithExit(Fiber.OnExitHandler onExit)
	{
		yield return new Fiber.OnExit(onExit);
		while (true)
		{
			yield return null;
		}
	}
}
