/*
 * Provides the base for pets. Begin stores the game and player, wraps the subclass's Logic
 * coroutine in a manually stepped fiber and then calls Started. The owner calls Step each frame,
 * and End terminates the fiber before calling Ended.
 */
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public abstract class PetBehaviour : MonoBehaviour
{
    private Fiber logic;
    protected Game game;
    protected GamePlayer gamePlayer;

    public void Begin(Game game, GamePlayer gamePlayer)
    {
        this.game = game;
        this.gamePlayer = gamePlayer;
        logic = new Fiber(Logic(), FiberBucket.Manual);
        Started();
    }

    public void End()
    {
        logic.Terminate();
        Ended();
    }

    public void Step()
    {
        logic.Step();
    }

    protected abstract void Started();
    protected abstract void Ended();
    protected abstract System.Collections.IEnumerator Logic();

}
