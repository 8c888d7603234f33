/*
 * Runs groups of IEnumerator coroutines inside one outer coroutine, either all at once or one
 * after another. Each child is wrapped in a manually stepped Fiber and advanced from the outer
 * loop. Both runners first yield an exit hook that terminates every child fiber. Wait counts a
 * duration down by frame time.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class FiberHelper
{
    public static IEnumerator RunParallel(params IEnumerator[] enums)
    {
        var fibers = new Fiber[enums.Length];
        for (var i = 0; i < enums.Length; i++)
            fibers[i] = new Fiber(enums[i], FiberBucket.Manual);

        // Cleanup on exit
        yield return new Fiber.OnExit(() => {
            for (var i = 0; i < enums.Length; i++)
                fibers[i].Terminate();
        });

        bool finished = false;
        // Each pass steps every fiber once and then yields one frame. The loop ends after a pass
        // in which no Step returned true, so one extra frame passes after the last child finishes.
        // An empty array still yields once.
        while (!finished)
        {
            // Will stop if nothing more to do
            finished = true;
            // Run all of our fibers
            for (var i = 0; i < enums.Length; i++)
                if (fibers[i].Step()) finished = false;
            // Now pause the fiber
            yield return null;
        }
    }
    
    [System.Obsolete("Use RunParallel() instead. Phasing out confusing names.")]
    public static IEnumerator Compound(params IEnumerator[] enums)
    {
        return RunParallel(enums);
    }
    
    public static IEnumerator RunSerial(params IEnumerator[] enums)
    {
        var fibers = new Fiber[enums.Length];
        for (var i = 0; i < enums.Length; i++)
            fibers[i] = new Fiber(enums[i], FiberBucket.Manual);

        // Cleanup on exit
        yield return new Fiber.OnExit(() => {
            for (var i = 0; i < enums.Length; i++)
                fibers[i].Terminate();
        });

        // Walk in the array
        for (var i = 0; i < enums.Length; i++)
        {
            // Run until it expires
            while (fibers[i].Step())
                // Just Idle
                yield return null;
        }
    }
    
    [System.Obsolete("Use RunSerial() instead. Phasing out confusing names.")]
    public static IEnumerator Combine(params IEnumerator[] enums)
    {
        return RunSerial(enums);
    }
    
    public static IEnumerator Wait(float duration)
    {
        while (duration > 0)
        {
            yield return null;
            duration -= Time.deltaTime;
        }
    }
}
