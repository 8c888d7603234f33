/*
 * Implements IEnemy with an Explode that does nothing.
 */
using UnityEngine;
using Fibers;
using Fibers.Extra;

public class Enemy : GameElementTraits, IEnemy
{
    public void Explode()
    {
    }
}
