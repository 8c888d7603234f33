/*
 * Acts as a trigger volume that calls the game's EmitGameEvent on the first trigger after entering
 * the game, then asks to be despawned. Load restores the bounds, PrefabCreated sizes Pivot to
 * them, and the gizmo draws the bounds as a translucent green cube.
 */
using UnityEngine;
using Fibers;
using Fibers.Extra;

public class EventZone : GameElementTraits
{
    public Boundable boundable;
    public Transform Pivot;

    private Game game;
    private bool hasEmitted;

    public override bool ShouldSpawn(ref Vector2 minMax, float position)
    {
        return true;
    }

    protected override void GameEntered(Game game, int moduleIndex)
    {
        this.game = game;
        // Reset on every entry, so a recycled zone can fire again.
        hasEmitted = false;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (hasEmitted)
        {
            return;
        }

        // Blocks repeat calls from further trigger callbacks that arrive before the despawn takes
        // effect.
        hasEmitted = true;

        game.EmitGameEvent();
        WantsToBeDespawned = true;
    }

    public override void Load(SerializerHelper serializer)
    {
        boundable.Bounds = serializer.LoadBounds();
    }

    public override void PrefabCreated()
    {
        Refresh();
    }

    public override void HandleDrawGizmo()
    {
        boundable.DrawGizmos();

        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.06f);
        Gizmos.DrawCube(boundable.Bounds.center, boundable.Bounds.size);
        Gizmos.matrix = Matrix4x4.identity;
    }

    public override void HandleDrawGizmoSelected()
    {
        boundable.DrawGizmosSelected();
    }

    private void Refresh()
    {
        Vector3 center = boundable.Bounds.center;
        Pivot.transform.localPosition = center;
        Pivot.localScale = boundable.Bounds.size;
    }
}
