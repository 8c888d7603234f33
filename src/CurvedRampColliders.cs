/*
 * Turns each collider around its local y so it faces along the ramp after parentWorld has been
 * scaled. The first Refresh records each collider's forward axis in its parent's space. Every
 * Refresh maps those axes through parentWorld, multiplies x and y by constants divided by
 * parentWorld's x and z scale, and sets the y rotation from atan2. It also draws a 3-unit debug
 * line along each result.
 */
using UnityEngine;

public class CurvedRampColliders : MonoBehaviour, IGameElementHelper
{
    public Transform[] colliders;
    public Transform parentWorld;

    private Vector3[] vectors;

    private void Initialize()
    {
        vectors = new Vector3[colliders.Length];
        for (int i = 0; i < colliders.Length; ++i)
        {
            vectors[i] = colliders[i].parent.InverseTransformDirection(colliders[i].TransformDirection(new Vector3(0, 0, 1)));
        }
    }

    public void Refresh()
    {
        // Directions are captured only on the first call, so later changes to the colliders'
        // rotations are not picked up.
        if(vectors == null) {
           Initialize();
        }

        float scaleX = 6.81496f / parentWorld.localScale.x;
        float scaleY = 5.73331f / parentWorld.localScale.z;
        for (int i = 0; i < vectors.Length; ++i)
        {
            Vector3 vector = parentWorld.parent.InverseTransformDirection(parentWorld.TransformDirection(vectors[i]));
            vector.x *= scaleX;
            vector.y *= scaleY;

            Debug.DrawLine(colliders[i].position, colliders[i].position + vector.normalized * 3f);

            colliders[i].localRotation = Quaternion.Euler(0, Mathf.Atan2(vector.x, -vector.y) * Mathf.Rad2Deg, 0);
        }
    }

    public void Save(SerializerHelper serializer)
    {
    }

    public void Load(SerializerHelper serializer)
    {
    }

    public void OnSceneGUI()
    {
    }

    public void OnInspectorGUI()
    {
    }
}
