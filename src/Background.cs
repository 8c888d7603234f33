/*
 * Editor-visible background block. Load reads its bounds, and PrefabCreated places the pivot child
 * at the centre of those bounds and scales the pivot to their size.
 */
using UnityEngine;


[ExecuteInEditMode]
public class Background : GameElementTraits
{
    public Boundable boundable;
    public Transform Pivot;

    public override void PrefabCreated()
    {
        Refresh();
    }

    public override void HandleDrawGizmo()
    {
        boundable.DrawGizmos();
    }

    public override void HandleDrawGizmoSelected()
    {
        boundable.DrawGizmosSelected();
    }

    private void Refresh()
    {
        // Without a pivot there is nothing to place, so the refresh is skipped.
        if (Pivot == null)
        {
            return;
        }
        Vector3 center = boundable.Bounds.center;
        Pivot.transform.localPosition = new Vector3(center.x, center.y, center.z);
        Pivot.localScale = boundable.Bounds.size;
    }

    protected override void GameEntered(Game game, int moduleIndex)
    {
    }

    public override void Load(SerializerHelper serializer)
    {
        boundable.Bounds = serializer.LoadBounds();
    }
}
