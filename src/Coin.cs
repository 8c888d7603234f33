/*
 * Lets the player collect a coin by distance on each update, giving score, a coin count, sounds
 * and events. Coins with a positive StreakID form a streak, tracked by a handler in a static
 * dictionary shared by every coin and keyed by module index and streak ID. Each such coin adds its
 * Reward to the handler on entering the game and subtracts it on exit. When the last coin of the
 * group leaves, the entry is dropped, and the session counts a missed streak unless every reward
 * was collected. With a score multiplier other than 1, a picked coin flies toward a screen corner
 * through a fiber before asking to be despawned; otherwise it asks at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using Fibers.Extra;

public class Coin : GameElementTraits
{
    public Transform pivot;
    /// <summary>
    /// This and lastParticleTimePlay are static, so the pickup effect spawns at most once per 0.05
    /// s of Time.time across all coins, however many are collected together.
    /// </summary>
    public static float ParticleEffectEvery = 0.05f;
    public int Reward = 1;

    private Fiber fiber;
    private bool isPickedup;
    private GameObject pivotGameObject;
    private Game game;
    private int moduleIndex;
    /// <summary>
    /// Static, and rewritten by every coin that enters the game. Storing the squared radius lets
    /// GameUpdated compare without a square root.
    /// </summary>
    private static float thresholdSqr;
    private Transform gamePlayerColliderPivotTransform;
    private static float lastParticleTimePlay;

    // coin streak
    private int streakID;
    private static Dictionary<int, StreakHandler> streaks = new Dictionary<int, StreakHandler>(IntComparer.Instance);

    public bool IsPickedUp
    {
        get { return isPickedup; }
    }

    void Awake()
    {
        pivotGameObject = pivot.gameObject;
    }

    public int ModuleStreakIndex
    {
        get
        {
            // Example: module 3 and streak 7 give key 307. Keys stay distinct per module only
            // while streak IDs are below 100.
            return moduleIndex * 100 + streakID;
        }
    }

    protected override void GameEntered(Game game, int moduleIndex)
    {
        thresholdSqr = game.settings.coinPickupRadius * game.settings.coinPickupRadius;
        // Releases any fiber still held from the coin's previous use before it is recycled.
        FiberCtrl.Pool.ReleaseFiber(ref fiber);
        this.game = game;
        this.moduleIndex = moduleIndex;
        isPickedup = false;

        // recycling!
        pivot.localPosition = Vector3.zero;
        // The pickup animation's exit callback hides the pivot, so a recycled coin must show it
        // again.
        if (!pivotGameObject.activeSelf)
        {
            pivotGameObject.SetActive(true);
        }

        if (streakID > 0)
        {
            StreakHandler handler;
            if (!streaks.TryGetValue(ModuleStreakIndex, out handler))
            {
                handler = new StreakHandler();
                streaks.Add(ModuleStreakIndex, handler);
            }
            // The handler totals Reward values, not coins, so a streak of one coin worth 1 and one
            // worth 3 has size 4.
            handler.Add(Reward);
        }

        gamePlayerColliderPivotTransform = game.Player.colliderPivot.transform;
    }

    public override void GameExited(Game game)
    {
        FiberCtrl.Pool.ReleaseFiber(ref fiber);
        fiber = null;

        if (streakID > 0)
        {
            // Assumes GameEntered created this key; the Dictionary indexer throws if it is absent.
            StreakHandler handler = streaks[ModuleStreakIndex];
            if (handler.Remove(Reward))
            {
                streaks.Remove(ModuleStreakIndex);

                // did we collect all the coins? otherwise its missed
                if (!handler.WasAllCollected)
                {
                    game.Session.CoinStreaksMissed++;
                }
            }
        }
    }

    public override void GameUpdated()
    {
        if (!DebugView.PickupCoins)
        {
            return;
        }

        // If we're not the current game, don't update
        if (game == null)
        {
            return;
        }

        if (isPickedup)
        {
            return;
        }

        // -- Simple distance check, ignore z
        Vector3 contact = _transform.position;
        Vector3 player = gamePlayerColliderPivotTransform.position;

        float dx = contact.x - player.x;
        // Halving the vertical offset doubles the vertical reach. With radius 1, a coin 1.8 above
        // the player (dy 0.9) is collected, while one 1.8 to the side is not.
        float dy = (contact.y - player.y) * 0.5f;

        if (dx * dx + dy * dy < thresholdSqr)
        {
            Pickup(true);
        }
    }

    public void Pickup(bool giveScore = true)
    {
        if (isPickedup) return;

        isPickedup = true;

        if (!giveScore)
        {
            // Without score, the coin is only flagged for despawn: no effect, sound, event or
            // streak progress.
            WantsToBeDespawned = true;
            return;
        }

        // play effect
        float currentTime = Time.time;
        float playSince = currentTime - lastParticleTimePlay;
        if (playSince > ParticleEffectEvery)
        {
            lastParticleTimePlay = currentTime;
            game.prefabCache.SpawnPickupCoinEffect(_transform.position);
        }

        if (game.Session.ScoreMultiplier != 1)
        {
            fiber = FiberCtrl.Pool.AllocateFiber(PickupLogic());
        }
        else
        {
            WantsToBeDespawned = true;
        }

        game.Session.GiveScore(Reward);
        game.Session.Coins++;

        // t1 coin pickup token
        game.Director.GameEventManager.FireEvent(GameEventType.PickupCoin);
        if (Reward == 3)
        {
            game.Director.GameEventManager.FireEvent(GameEventType.GoldCoinPickedUp);
        }

        // coin streaks!
        if (streakID > 0)
        {
            StreakHandler handler = streaks[ModuleStreakIndex];
            if (handler.Collect(Reward))
            {
                // play some extra sounds!
                game.Director.Sounds.coinStreak.Play();

                if (game.Director.UserSettings.Boards.Current.Definition.boardType.ModifierType == BoardDatabase.BoardModifierType.CoinStreak)
                {
                    float buff = game.Director.UserSettings.Boards.GetModifierValueOfType(game, game.Director.UserSettings.Boards.Current.Definition);
                    // Example: streak size 10 and a buff of 25 give CeilToInt(2.5) = 3.
                    int percBonus = Mathf.CeilToInt(handler.GetSize() * buff * 0.01f);
                    game.Session.GiveStreak(percBonus, true);
                }
                else
                {
                    game.Session.GiveStreak(handler.GetSize(), false);
                }
            }

            // The value passed rises from 1 toward 1.4 as the collected fraction of the streak
            // grows.
            game.Director.Sounds.coin.Play(Mathf.Lerp(1f, 1.4f, handler.CollectedPercentage), false);
        }
        else
        {
            game.Director.Sounds.coin.Play();
        }
    }

    private IEnumerator PickupLogic()
    {
        yield return new Fiber.OnExit(delegate()
        {
            pivotGameObject.SetActive(false);
        });

        // -- Push towards the viewer
        Vector3 viewportPoint = game.gameCamera.camera.WorldToViewportPoint(pivot.position);
        yield return FiberAnimations.FollowPosition(pivot, delegate(float progress)
        {
            return game.gameCamera.camera.ViewportToWorldPoint(viewportPoint);
        }, delegate(float progress)
        {
            Vector3 position = game.gameCamera.camera.ViewportToWorldPoint(new Vector3(0.15f, 0.9f, viewportPoint.z));
            position.z = pivot.transform.position.z;
            return position;
        }, null, 0.2f);

        WantsToBeDespawned = true;
    }

    // streaks
    [ShowInPrefab(false)]
    public int StreakID
    {
        get { return streakID; }
        set { streakID = value; }
    }

    public override void Load(SerializerHelper serializer)
    {
        streakID = serializer.LoadInt();
    }

    class StreakHandler
    {
        /// <summary>
        /// coins counts reward still in the game, while coinsInStreak keeps the total ever added
        /// and never decreases.
        /// </summary>
        private int coins;
        private int coinsInStreak;
        private int collected;

        public StreakHandler()
        {
            coins = 0;
            collected = 0;
            coinsInStreak = 0;
        }

        public void Add(int amount)
        {
            coins += amount;
            coinsInStreak += amount;
        }

        public bool Remove(int amount)
        {
            coins -= amount;
            // Returns true when the last coin of the group has left the game.
            return coins == 0;
        }

        public bool Collect(int amount)
        {
            collected += amount;
            // Returns true only at the collection where the collected total reaches the full
            // streak total.
            return collected == coinsInStreak;
        }

        public int GetSize()
        {
            return coinsInStreak;
        }

        public float CollectedPercentage
        {
            get { return (float)collected / (float)coinsInStreak; }
        }

        public bool WasAllCollected
        {
            get { return collected == coinsInStreak; }
        }
    }

    class IntComparer : IEqualityComparer<int>
    {
        private IntComparer() { }
        public static readonly IntComparer Instance = new IntComparer();

        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }
    }
} // end of class
