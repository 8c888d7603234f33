/*
 * Building block that works like Background, except that its pivot sits on the top face of the
 * loaded bounds rather than at their centre.
 */
using UnityEngine;


[ExecuteInEditMode]
public class Building : GameElementTraits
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
        Vector3 center = boundable.Bounds.center;
        // Bounds centred at y 2 with height 4 put the pivot at y 4, while the scale still takes
        // the full size.
        Pivot.transform.localPosition = new Vector3(center.x, boundable.Bounds.max.y, center.z);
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
