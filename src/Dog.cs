/*
 * Moves a pet that trails the player. Each frame Logic records the player's position and picks the
 * recorded point whose x is nearest half a unit behind the player. It offsets that point, averages
 * the last five picks and eases toward the average. The same loop steps a second fiber,
 * FindPowerUp, which waits for the nearest uncollected Shield pickup ahead of its search floor.
 * When the pet gets close, it has a 40% chance of dipping to the pickup's height and collecting
 * it. The two coroutines share currentPosition. Rotation tilts toward the ground normal found by a
 * downward sphere cast.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class Dog : PetBehaviour
{
    /// <summary>
    /// Eased state carried between frames; the pickup coroutines write currentPosition.y after the
    /// follow lerp and before the transform is set.
    /// </summary>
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
        // positions is a trail of the player's last 100 per-frame positions; smoothPositions holds
        // the last five chosen targets for a moving average.
        var positions = new Queue<Vector3>();
        var smoothPositions = new Queue<Vector3>();
        // This fiber advances only through the pickupFiber.Step call in the loop below, once per
        // frame.
        var pickupFiber = new Fiber(FindPowerUp(), FiberBucket.Manual);
        
        // Loops once per frame until PetBehaviour.End terminates the fiber.
        while(true)
        {
            
            positions.Enqueue(gamePlayer.transform.position);
            while(positions.Count > 100)
            {
                positions.Dequeue();
            }
            
            var minDist = float.MaxValue;            
            // Peek seeds the search with the oldest entry. The loop then keeps the trail point
            // whose x is nearest the player's x minus 0.5. For example, with the player at x 10,
            // the point recorded nearest x 9.5 wins, which reuses the height and depth the player
            // had there.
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
            // x is then set to exactly 0.5 behind and the point nudged 0.2 back in z and 0.08
            // down, so only y and z come from the trail.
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
            // At least one target was just enqueued, so the count is never zero here.
            smooth *= 1.0f / smoothPositions.Count;

            // The factor deltaTime*50 is about 0.83 at 60 fps. At frame times over 0.02 s it
            // exceeds 1, Lerp clamps it, and the pet snaps to the average.
            currentPosition = Vector3.Lerp(currentPosition, smooth, Time.deltaTime * 50.0f);
            // Stepped after the lerp, so a height set by MovePosition or MoveBack replaces the
            // eased y for this frame.
            pickupFiber.Step();

            transform.position = currentPosition;
            // This applies the rotation slerped on the previous frame; the new target below is
            // used next frame.
            transform.rotation = currentRotation;

            // Casts a 0.3-radius sphere downward from half a unit above the pet. On a hit the pet
            // faces +z with its up along the surface normal; on a miss it levels out toward
            // identity.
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
    /// Nearest Shield power-up beyond the given x that is not yet picked up; null if none.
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

            // The strict comparison excludes the pickup whose x became the search floor, so a
            // pickup is not chosen again.
            if(powerupItem.transform.position.x <= xpositionLargerThanThis)
            {
                continue;
            }

            // Check if will pickup..
            var powerup = game.Powerups.GetPowerupFromID(powerupItem.PowerupGUID);
            if (!(powerup is Shield))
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
        // The search floor starts at the pet's x and moves to each chosen pickup's x, so each
        // pickup is considered at most once, whether or not it is taken.
        var xPos = transform.position.x;
        while (true)
        {
            PowerupItem powerup = null;
            while (true)
            {
                powerup = GetPowerup(xPos);
                if(powerup != null)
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

            // Any pickup not taken on this roll is left behind, because the floor has already
            // moved past it.
            if(Random.value < 0.4f)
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
            // Only y is animated, so x and z keep following the player. Progress is clamped to
            // 0..1, and one more evaluation runs after time passes duration, so the last frame
            // lands exactly on target.y; 0.2 s at 60 fps takes about a dozen frames.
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
