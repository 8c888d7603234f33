/*
 * Explodes every enemy among the level's spawned elements that lies within a radius of a point,
 * and awards the configured points for each enemy exploded.
 */
using Fibers;
using UnityEngine;

public class BombLogic
{
    private Game game;

    public BombLogic(Game game)
    {
        this.game = game;
    }

    public void BombEnemies(Vector3 position, float radius)
    {
        // Squaring the radius once lets each check use SqrMagnitude with no square root; a radius
        // of 3 is compared as 9.
        radius *= radius;
        var elements = game.LevelSpawner.GameElementSpawner.SpawnedElements;
        foreach (var e in elements)
        {
            var enemy = e as IEnemy;
            if(enemy == null)
            {
                continue;
            }

            if(Vector3.SqrMagnitude(position - e.transform.position) < radius)
            {
                // Explode!
                enemy.Explode();
                game.Session.GiveScore(game.settings.PointsPerEnemy);
            }
        }
    }
}
