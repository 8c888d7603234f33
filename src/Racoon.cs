/*
 * Moves a pet that follows the player and grabs ScoreDoubler pickups. The follow loop keeps a
 * 100-frame trail of player positions and picks the point closest to half a unit behind. It
 * offsets that point, averages the last five picks and eases toward them. A sphere cast tilts the
 * pet to the ground. Each frame the loop also steps FindPowerUp. That fiber finds the nearest
 * uncollected ScoreDoubler past its floor and waits until the pet is near. With a 40% chance it
 * moves the shared currentPosition's height to the pickup and collects it.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class Racoon : PetBehaviour
{
    private Vector3 currentPosition;
    private Vector3 targetPosition;
    private Quaternion currentRotation;
    private Quaternion targetRotation;


    protected override void Started()
    {

    }

    protected override void Ended()
    {

    }

    protected override IEnumerator Logic()
    {
        currentPosition = transform.position;
        // The trail holds up to 100 player positions, one per frame; the second queue averages the
        // last five targets.
        var positions = new Queue<Vector3>();
        var smoothPositions = new Queue<Vector3>();
        // Advanced only by the pickupFiber.Step call inside this loop.
        var pickupFiber = new Fiber(FindPowerUp(), FiberBucket.Manual);

        while (true)
        {

            positions.Enqueue(gamePlayer.transform.position);
            while (positions.Count > 100)
            {
                positions.Dequeue();
            }

            var minDist = float.MaxValue;
            // Keeps the trail point whose x is closest to the player's x minus 0.5. For a player
            // at x 4, the point recorded nearest x 3.5 supplies the height and depth.
            targetPosition = positions.Peek();
            var xPos = gamePlayer.transform.position.x - 0.5f;
            foreach (var position in positions)
            {
                var dist = Mathf.Abs(position.x - xPos);
                if (dist < minDist)
                {
                    minDist = dist;
                    targetPosition = position;
                }
            }
            // x is pinned to exactly 0.5 behind the player, then the target moves 0.2 back and
            // 0.08 down.
            targetPosition.x = xPos;
            targetPosition.z -= 0.2f;
            targetPosition.y -= 0.08f;

            smoothPositions.Enqueue(targetPosition);
            while (smoothPositions.Count > 5)
            {
                smoothPositions.Dequeue();
            }

            var smooth = Vector3.zero;
            foreach (var position in smoothPositions)
            {
                smooth += position;
            }
            // Never divides by zero, since a target was enqueued just above.
            smooth *= 1.0f / smoothPositions.Count;

            // About 0.83 per frame at 60 fps. Lerp clamps the factor once frame time exceeds 0.02
            // s, so the pet then lands on the average.
            currentPosition = Vector3.Lerp(currentPosition, smooth, Time.deltaTime * 50.0f);
            // Runs after the lerp, so a pickup move's y overrides the eased height for this frame.
            pickupFiber.Step();

            transform.position = currentPosition;
            // This is last frame's slerped rotation; the target computed below takes effect next
            // frame.
            transform.rotation = currentRotation;

            // A 0.3-radius sphere is cast down from 0.5 above. A hit aligns the pet's up with the
            // surface normal while facing +z; a miss eases it back to identity.
            var ray = new Ray(transform.position + new Vector3(0, 0.5f, 0), new Vector3(0, -0.7f, 0));
            targetRotation = Quaternion.identity;
            RaycastHit hit;
            if (Physics.SphereCast(ray, 0.3f, out hit))
            {
                targetRotation = Quaternion.LookRotation(new Vector3(0, 0, 1), hit.normal);
            }

            currentRotation = Quaternion.Slerp(currentRotation, targetRotation, Time.deltaTime * 5.0f);

            yield return null;
        }
    }

    /// <summary>
    /// Nearest uncollected ScoreDoubler beyond the given x; null if none.
    /// </summary>
    private PowerupItem GetPowerup(float xpositionLargerThanThis)
    {
        PowerupItem foundPowerup = null;
        float smallestPosition = float.MaxValue;
        foreach (GameElementTraits g in game.LevelSpawner.GameElementSpawner.SpawnedElements)
        {
            var powerupItem = g as PowerupItem;
            if (powerupItem == null)
            {
                continue;
            }

            if (powerupItem.IsPickedUp)
            {
                continue;
            }

            // Pickups at or before the floor are skipped, which excludes the one chosen last time.
            if (powerupItem.transform.position.x <= xpositionLargerThanThis)
            {
                continue;
            }

            // Check if will pickup..
            var powerup = game.Powerups.GetPowerupFromID(powerupItem.PowerupGUID);
            // Only ScoreDoubler pickups qualify.
            if (!(powerup is ScoreDoubler))
            {
                continue;
            }

            if (powerupItem.transform.position.x < smallestPosition)
            {
                foundPowerup = powerupItem;
                smallestPosition = powerupItem.transform.position.x;
            }
        }
        return foundPowerup;
    }

    private IEnumerator FindPowerUp()
    {
        // The floor advances to each chosen pickup's x, so every pickup gets a single 40% roll.
        var xPos = transform.position.x;
        while (true)
        {
            PowerupItem powerup = null;
            while (true)
            {
                powerup = GetPowerup(xPos);
                if (powerup != null)
                {
                    break;
                }
                yield return null;
            }

            xPos = powerup.transform.position.x;

            // Waits until the pet is within 0.7 units of the pickup along x.
            while (currentPosition.x < powerup.transform.position.x - 0.7f)
            {
                yield return null;
            }

            // On a failed roll the pickup is passed by, and the next search starts beyond it.
            if (Random.value < 0.4f)
            {
                yield return MovePosition(currentPosition, powerup.transform.position, 0.2f, AnimationCurve.EaseInOut(0, 0, 1, 1));
                powerup.PickUp();
                yield return MoveBack(powerup.transform.position, 0.2f, AnimationCurve.EaseInOut(0, 0, 1, 1));
            }
        }
    }

    private IEnumerator MovePosition(Vector3 source, Vector3 target, float duration, AnimationCurve curve)
    {
        var time = 0.0f;
        while (true)
        {
            // Animates only y, so x and z keep following the player. The clamped progress and the
            // final pass after time exceeds duration leave y exactly at target.y.
            currentPosition.y = Mathf.Lerp(source.y, target.y, curve.Evaluate(Mathf.Clamp01(time / duration)));

            if (time > duration)
            {
                break;
            }

            time += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator MoveBack(Vector3 source, float duration, AnimationCurve curve)
    {
        var time = 0.0f;
        while (true)
        {
            currentPosition.y = Mathf.Lerp(source.y, currentPosition.y, curve.Evaluate(Mathf.Clamp01(time / duration)));

            if (time > duration)
            {
                break;
            }

            time += Time.deltaTime;
            yield return null;
        }
    }
}
