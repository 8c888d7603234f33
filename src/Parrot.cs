/*
 * Moves a flying pet that hovers at a fixed offset from the game camera, bobs on a sine wave and
 * turns toward a point in front of the camera. Each frame Logic steps a CollectCoins fiber. That
 * fiber waits for an uncollected coin the player has passed, enables the collider and steers the
 * pet at that coin for up to 2.5 seconds. It then skips the rest of that coin's streak. The fiber
 * and the loop share targetPosition, targetRotation and smoothPosition. The displayed position is
 * the average of the last three eased positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class Parrot : PetBehaviour
{
    private Vector3 targetPosition;
    private Vector3 currentPosition;
    private Quaternion targetRotation;
    private Quaternion currentRotation;

    /// <summary>
    /// Lerp speed for following targetPosition; Logic and FlyToCoin both set it to 5.
    /// </summary>
    private float smoothPosition;

    private HashSet<Coin> usedCoins = new HashSet<Coin>();

    /// <summary>
    /// Enabled only while the pet flies at a missed coin; Logic starts it disabled.
    /// </summary>
    public GameObject collider;

    protected override void Started()
    {

    }

    protected override void Ended()
    {

    }

    protected override IEnumerator Logic()
    {
        currentPosition = transform.position;
        currentRotation = transform.rotation;
        var collectCoins = new Fiber(CollectCoins(), FiberBucket.Manual);
        smoothPosition = 5.0f;
        var smoothPositions = new Queue<Vector3>();
        collider.SetActive(false);   
        while (true)
        {
            // The hover point is 0.75 left, 1.5 up and 0.5 back in camera space. The sine adds a
            // ±0.2 vertical bob with a period of about 1.8 s (2π/3.5).
            targetPosition = game.gameCamera.transform.TransformPoint(new Vector3(-0.75f, 1.5f, -0.5f));
            targetPosition.y += Mathf.Sin(Time.time * 3.5f) * 0.2f;

            // Aims from the current position at a point just in front of the camera, then adds a
            // -90° yaw.
            targetRotation = Quaternion.LookRotation(game.gameCamera.transform.TransformPoint(new Vector3(0, 0.4f, -0.5f)) - currentPosition) * Quaternion.Euler(0, -90, 0);

            // Stepped after the hover target is set, so FlyToCoin can overwrite targetPosition and
            // targetRotation before this frame's lerps read them.
            collectCoins.Step();

            // At 60 fps the factor is about 0.083, so each frame closes roughly 8% of the
            // remaining gap in both position and rotation.
            currentPosition = Vector3.Lerp(currentPosition, targetPosition, Time.deltaTime * smoothPosition);
            currentRotation = Quaternion.Lerp(currentRotation, targetRotation, Time.deltaTime * 5.0f);

            // The last three eased positions are averaged to damp jitter; the enqueue just above
            // keeps the count at one or more.
            smoothPositions.Enqueue(currentPosition);
            while (smoothPositions.Count > 3)
            {
                smoothPositions.Dequeue();
            }

            var smooth = Vector3.zero;
            foreach (var position in smoothPositions)
            {
                smooth += position;
            }
            smooth *= 1.0f / smoothPositions.Count;


            transform.position = smooth;
            transform.rotation = currentRotation;
                       

            yield return null;
        }
    }

    private IEnumerator CollectCoins()
    {
        // Coins at or before this x are ignored. It starts at the pet's x and moves past each
        // streak the pet has handled.
        var coinEvaluationXPos = transform.position.x;
        while (true)
        {
            collider.SetActive(false);
            Coin missedCoin = null;
            // Polls once per frame. The yield still happens after a coin is found, so the flight
            // begins on the next frame.
            while (missedCoin == null)
            {                
                missedCoin = FindMissedCoin(coinEvaluationXPos);
                yield return null;
            }
            collider.SetActive(true);

            var streakID = missedCoin.ModuleStreakIndex;

            // The flight ends when the coin is picked up or 2.5 s have passed.
            yield return FlyToCoin(missedCoin, 2.5f);

            collider.SetActive(false);
            // Finds the uncollected coin with the largest x in the same streak. If it is not the
            // target coin, the floor moves just past it (+0.01) and the pet waits until the player
            // is 0.25 beyond it. If no coin of the streak remains, the floor stays where it was.
            var lastStreakCoin = FindLastStreakCoin(streakID);
            if (lastStreakCoin != null && lastStreakCoin != missedCoin)
            {
                coinEvaluationXPos = lastStreakCoin.transform.position.x + 0.01f;
                while (true)
                {
                    if (gamePlayer.transform.position.x > lastStreakCoin.transform.position.x + 0.25f)
                    {
                        break;
                    }
                    yield return null;
                }
            }
            yield return null;            
        }
    }

    /// <summary>
    /// Scans the spawned elements and keeps the uncollected coin with the given ModuleStreakIndex
    /// and the largest x; returns null when there is none.
    /// </summary>
    private Coin FindLastStreakCoin(int streakID)
    {
        var largestX = float.MinValue;
        Coin lastCoin = null;
        foreach (GameElementTraits g in game.LevelSpawner.GameElementSpawner.SpawnedElements)
        {
            Coin coin = g as Coin;
            if (coin != null)
            {
                if (!coin.IsPickedUp)
                {
                    if (coin.ModuleStreakIndex == streakID)
                    {
                        if (coin.transform.position.x > largestX)
                        {
                            largestX = coin.transform.position.x;
                            lastCoin = coin;
                        }
                    }
                }
            }
        }
        return lastCoin;
    }

    /// <summary>
    /// Returns the first qualifying coin in spawn-list order, not the nearest one. A coin qualifies
    /// if it is uncollected, lies past the floor and lies more than 0.3 behind the player in x.
    /// </summary>
    private Coin FindMissedCoin(float xpositionGreaterThanThis)
    {
        foreach (GameElementTraits g in game.LevelSpawner.GameElementSpawner.SpawnedElements)
        {
            Coin coin = g as Coin;
            if (coin != null)
            {
                if (!coin.IsPickedUp)
                {
                    if (coin.transform.position.x > xpositionGreaterThanThis)
                    {
                        if (coin.transform.position.x < gamePlayer.transform.position.x - 0.3f)
                        {
                            return coin;
                        }                        
                    }
                }
            }
        }
        return null;
    }

    private Coin FindNextCoin(Vector3 fromHere)
    {
        float closest = float.MaxValue;
        Coin closestCoin = null;
        foreach(GameElementTraits g in game.LevelSpawner.GameElementSpawner.SpawnedElements)
        {
            Coin coin = g as Coin;
            if (coin != null)
            {
                if (!coin.IsPickedUp)
                {
                    if (usedCoins.Contains(coin))
                    {
                        continue;
                    }

                    if (coin.transform.position.x < gamePlayer.transform.position.x - 1.0f)
                    {
                        continue;
                    }


                    var sqrDist = Vector3.SqrMagnitude(coin.transform.position - fromHere);
                    if (sqrDist > 4.0f * 4.0f)
                    {
                        continue;
                    }

                    if (coin.transform.position.x > gamePlayer.transform.position.x)
                    {
                        if(sqrDist < 0.25f)
                        {
                            continue;
                        }
                    }

                    if (sqrDist < closest)
                    {
                        closestCoin = coin;
                        closest = sqrDist;
                    }                    
                }
            }
        }
        return closestCoin;
    }

    private IEnumerator FindCoins()
    {
        usedCoins.Clear();
        var maxCoins = 10;
        var i = 0;

        while (i < maxCoins)
        {
            var coin = FindNextCoin(currentPosition);
            if (coin == null)
            {
                yield break;
            }        

            usedCoins.Add(coin);

            yield return FlyToCoin(coin, 0.06f);

            ++i;
        }
    }

    /// <summary>
    /// Each frame this aims 0.35 units past the coin, along the line from the pet, so the pet
    /// overshoots through it, and tilts the target -15° about z. These writes replace Logic's hover
    /// target until the coin is collected or time exceeds duration.
    /// </summary>
    private IEnumerator FlyToCoin(Coin coin, float duration)
    {
        var time = 0.0f;
        while(true)
        {
            // Draws a 100-unit +z line from the coin in the scene view for debugging.
            Debug.DrawLine(coin.transform.position, coin.transform.position + new Vector3(0, 0, 100));
            targetPosition = coin.transform.position + Vector3.Normalize(coin.transform.position - currentPosition) * 0.35f;
            smoothPosition = 5.0f;
            targetRotation = Quaternion.Euler(0, 0, -15);
            if (coin.IsPickedUp)
            {
                yield break;
            }

            if (time > duration)
            {
                yield break;
            }

            time += Time.deltaTime;

            yield return null;
        }
    }
}
