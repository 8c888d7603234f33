/*
 * Acts as a trigger volume that asks the game camera for a target height while something is inside
 * it. The height is the zone's world y plus a point between the bottom and top of its Boundable
 * bounds, chosen by CameraPosition as an interpolation factor. OnTriggerEnter passes that height
 * to AddZone under this component's instance ID, and trigger exit or leaving the game calls
 * RemoveZone with the same ID. The height is computed once, on entry. GameEntered must run before
 * any trigger callback, because the camera reference is only set there.
 */
using UnityEngine;
using Fibers;
using Fibers.Extra;

public class CameraZone : GameElementTraits
{
    public Boundable boundable;
    public Transform Pivot;

    private GameCamera gameCamera;
    private float cameraPosition;

    public override bool ShouldSpawn(ref Vector2 minMax, float position)
    {
        return true;
    }

    protected override void GameEntered(Game game, int moduleIndex)
    {
        gameCamera = game.gameCamera;
    }

    public override void GameExited(Game game)
    {
        gameCamera.RemoveZone(GetInstanceID());
    }

    void OnTriggerEnter(Collider collider)
    {
        gameCamera.AddZone(GetInstanceID(), WorldCameraPosition);
    }

    void OnTriggerExit(Collider collider)
    {
        gameCamera.RemoveZone(GetInstanceID());
    }

    public float Lerp(float s, float d, float t)
    {
        return s + (d - s) * t;
    }

    public float WorldCameraPosition
    {
        get
        {
            // Example: position y 10, bounds min y -2, max y 4 and CameraPosition 0.5 give 10 +
            // (-2 + 6 × 0.5) = 11. The Lerp is not clamped, so factors outside 0 to 1 put the
            // height outside the bounds.
            return transform.position.y + Lerp(boundable.Bounds.min.y, boundable.Bounds.max.y, cameraPosition);
        }
    }

    [ShowInPrefab(true)]
    public float CameraPosition
    {
        get { return cameraPosition; }
        set { cameraPosition = value; }
    }

    public override void Load(SerializerHelper serializer)
    {
        boundable.Bounds = serializer.LoadBounds();
        cameraPosition = serializer.LoadFloat();
    }

    public override void PrefabCreated()
    {
        Refresh();
    }

    public override void HandleDrawGizmo()
    {
        boundable.DrawGizmos();

        // The matrix makes the cube follow the transform, and it is reset afterwards so the line
        // below is drawn in world space.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.06f);
        Gizmos.DrawCube(boundable.Bounds.center, boundable.Bounds.size);
        Gizmos.matrix = Matrix4x4.identity;
        DrawLine();
    }

    public override void HandleDrawGizmoSelected()
    {
        boundable.DrawGizmosSelected();
        DrawLine();
    }

    private void DrawLine()
    {
        float y = WorldCameraPosition;
        Vector3 t = transform.position;
        Gizmos.DrawLine(new Vector3(t.x + boundable.Bounds.min.x, y, t.z + boundable.Bounds.center.z),
                        new Vector3(t.x + boundable.Bounds.max.x, y, t.z + boundable.Bounds.center.z));
    }

    private void Refresh()
    {
        Vector3 center = boundable.Bounds.center;
        // Centres and scales Pivot on the bounds so the child object matches the zone's volume.
        Pivot.transform.localPosition = center;
        Pivot.localScale = boundable.Bounds.size;
    }
}
