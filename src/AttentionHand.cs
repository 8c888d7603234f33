/*
 * A hand pointer that moves from a source point to a target point while fading in, then taps
 * repeatedly at the target by switching between a released and a pressed frame. Begin sets which
 * way the hand faces and creates a manually stepped fiber, and Update advances it one step per
 * frame. Without looping, the tapping never ends. With looping, the hand fades out, waits, and
 * repeats the whole move.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public class AttentionHand : MonoBehaviour
{
    public float MovementDuration = 1.0f;

    public AnimationCurve movementCurve;
    public AnimationCurve alphaCurve;
    public AnimationCurve pressedCurve;

    public float TouchCycleSpeed = 1.0f;
    public float LoopTime = 6.0f;
    public float LoopPauseTime = 0.0f;

    public Transform flipPivot;
    public UISprite sprite;
    public string[] handFrames;
    public ParticleSystem touchParticleEffect;

    bool loopMovement = false;
    Fiber fiber;
    bool isPressed;

    public void Begin(Vector3 source, Vector3 target, bool loopMovement)
    {
        if (target.x < source.x)
        {
            flipPivot.transform.localScale = new Vector3(-1, 1, 1);
        }

        this.loopMovement = loopMovement;
        // The Manual bucket means nothing steps this fiber except Update. Calling Begin again
        // replaces the running animation.
        fiber = new Fiber(Animate(source, target), FiberBucket.Manual);
    }

    IEnumerator Animate(Vector3 source, Vector3 target)
    {
        // Our target will be in world space coordinates, but since that is
        // relative outside of our parent object, we need to transform it into
        // local space which is what we're actually moving in.
        if (transform.parent != null)
        {
            // The target is converted to local space once. The source is converted again on every
            // pass of the outer loop.
            target = transform.parent.InverseTransformPoint(target);
        }

        while (true)
        {
            Vector3 transformedSource = source;
            if (transform.parent != null)
            {
                transformedSource = transform.parent.InverseTransformPoint(source);
            }
            yield return FiberHelper.Compound(
                FiberAnimations.MoveLocalTransform(
                    transform,
                    transformedSource,
                    target,
                    movementCurve,
                    MovementDuration
                ),
                FiberAnimations.FadeUISprite(sprite, 0, 1, alphaCurve, MovementDuration)
            );

            float time = 0;
            while (true)
            {
                // When loopMovement is false this loop never breaks, so the hand keeps pressing at
                // the target indefinitely.
                if (loopMovement && time > LoopTime)
                {
                    break;
                }

                SetPressed(pressedCurve.Evaluate(time) > 0.5f);

                // Time is scaled, so a TouchCycleSpeed of 2 reaches a LoopTime of 6 after 3
                // seconds.
                time += Time.deltaTime * TouchCycleSpeed;
                yield return null;
            }

            if (loopMovement)
            {
                yield return FiberAnimations.FadeUISprite(sprite, 1, 0, null, 0.2f);
                yield return new Fiber.Wait(LoopPauseTime);
            }
        }
    }

    void SetPressed(bool pressed)
    {
        // Only a change of state does anything, so the particles play once per press and not on
        // every frame.
        if (pressed == isPressed)
        {
            return;
        }

        isPressed = pressed;
        // Index 0 is the released frame and index 1 the pressed frame, so handFrames needs at
        // least two entries.
        sprite.spriteName = handFrames[isPressed ? 1 : 0];

        if (isPressed)
        {
            touchParticleEffect.Play();
        }
    }

    void Update()
    {
        // Until Begin has run there is no fiber to step.
        if (fiber == null)
        {
            return;
        }

        fiber.Step();
    }
}
