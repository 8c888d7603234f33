/*
 * Plays a title animation in which two texts slide in from their anchors to their resting spots.
 * They then shake while flash and explosion particles play, and finally slide back out. Show
 * creates a manual fiber and steps it once right away; Update steps it every frame until the flow
 * sets Finished.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Fibers;
using UnityEngine;

public class SuperSkateView : View, IGameView
{
    public float moveInDuration = 0.5f;
    public float waitDuration = 0.5f;
    public float moveOutDuration = 0.5f;

    public Transform leftText;
    public Transform rightText;

    public Transform leftAnchor;
    public Transform rightAnchor;

    public AnimationCurve moveIn;
    public AnimationCurve moveOut;

    public ParticleSystem flashEffect;
    public ParticleSystem explosionEffect;

    public float ShakeStrength = 0.02f;

    private Vector3 leftEnd;
    private Vector3 rightEnd;
    private bool endInitialized;
    private bool finished;
    private Fiber flowFiber;

    public void Initialize(GameMenu gameMenu)
    {
        finished = false;
        endInitialized = false;
    }

    public void Show(float delay)
    {
        finished = false;

        flowFiber = new Fiber(Flow(delay), FiberBucket.Manual);
        // The immediate step runs up to the first wait, so the texts jump to their anchors in the
        // same frame as Show.
        flowFiber.Step();
    }

    public float TotalDuration
    {
        get
        {
            // Counts only 40% of the move-out and leaves out the delay, e.g. with the 0.5 defaults
            // 0.5 + 0.5 + 0.2 = 1.2 seconds.
            return moveInDuration + waitDuration + moveOutDuration * 0.4f;
        }
    }

    public bool Finished
    {
        get
        {
            return finished;
        }
    }

    private void Update()
    {
        if (flowFiber != null)
        {
            flowFiber.Step();
        }
    }

    private IEnumerator Flow(float delay)
    {
        // The resting spots are captured only on the first run, because after each run the texts
        // are left at the anchors rather than at those spots.
        if (!endInitialized)
        {
            leftEnd = leftText.transform.position;
            rightEnd = rightText.transform.position;
            endInitialized = true;
        }
        leftText.transform.position = leftAnchor.position;
        rightText.transform.position = rightAnchor.position;
        
        yield return FiberHelper.Wait(delay);

        yield return FiberHelper.Compound(
            FiberAnimations.MoveTransform(leftText, leftAnchor.position, leftEnd, moveIn, moveInDuration),
            FiberAnimations.MoveTransform(rightText, rightAnchor.position, rightEnd, moveIn, moveInDuration));

        flashEffect.Play();
        explosionEffect.Play();

        float timer = waitDuration;
        while (timer > 0)
        {
            // Each frame picks a fresh offset with x and y random in -1..1 and z fixed at 1, times
            // ShakeStrength; at 0.02 the text moves up to 0.02 units each way and sits 0.02
            // forward in z.
            leftText.position = leftEnd + new Vector3(-1f + UnityEngine.Random.value * 2f, -1f + UnityEngine.Random.value * 2f, 1f) * ShakeStrength;
            rightText.position = rightEnd + new Vector3(-1f + UnityEngine.Random.value * 2f, -1f + UnityEngine.Random.value * 2f, 1f) * ShakeStrength;

            // The loop counts down by frame time; it runs at least one frame when waitDuration is
            // positive and none when it is 0 or less.
            timer -= Time.deltaTime;
            yield return null;
        }

        yield return FiberHelper.Compound(
            FiberAnimations.MoveTransform(leftText, leftEnd, leftAnchor.position, moveOut, moveOutDuration),
            FiberAnimations.MoveTransform(rightText, rightEnd, rightAnchor.position, moveOut, moveOutDuration));

        // Finished only becomes true after the move-out completes.
        finished = true;
    }
}
