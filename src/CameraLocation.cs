/*
 * Marks a point in the level with an editor gizmo and lets itself be spawned unconditionally. Both
 * gizmo handlers draw the same translucent unit cube, plus three 10-unit lines through the
 * position along the y, x and z axes. The selected version differs only in line alpha, 0.8 instead
 * of 0.3, so a picked marker stands out.
 */
using UnityEngine;

public class CameraLocation : GameElementTraits
{
    public override void HandleDrawGizmo()
    {
        Bounds bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));
        Gizmos.color = new Color(0.0f, 0.0f, 0.0f, 0.2f);
        Gizmos.DrawCube(transform.position, bounds.size);

        Vector3 position = transform.position;
        Vector3 extents = new Vector3(5f, 5f, 5f);
        Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
        Gizmos.DrawLine(position + new Vector3(0f, -extents.y, 0f), position + new Vector3(0f, extents.y, 0f));
        Gizmos.DrawLine(position + new Vector3(-extents.y, 0f, 0f), position + new Vector3(extents.y, 0f, 0f));
        Gizmos.DrawLine(position + new Vector3(0f, 0f, -extents.z), position + new Vector3(0f, 0f, extents.z));
    }

    public override void HandleDrawGizmoSelected()
    {
        Bounds bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));
        Gizmos.color = new Color(0.0f, 0.0f, 0.0f, 0.2f);
        Gizmos.DrawCube(transform.position, bounds.size);

        Vector3 position = transform.position;
        Vector3 extents = new Vector3(5f, 5f, 5f);
        Gizmos.color = new Color(1f, 1f, 0f, 0.8f);
        Gizmos.DrawLine(position + new Vector3(0f, -extents.y, 0f), position + new Vector3(0f, extents.y, 0f));
        Gizmos.DrawLine(position + new Vector3(-extents.y, 0f, 0f), position + new Vector3(extents.y, 0f, 0f));
        Gizmos.DrawLine(position + new Vector3(0f, 0f, -extents.z), position + new Vector3(0f, 0f, extents.z));
    }

    /// <summary>
    /// Ignores both the range and the position and returns true.
    /// </summary>
    public override bool ShouldSpawn(ref Vector2 minMax, float position)
    {
        return true;
    }
}
