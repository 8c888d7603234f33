/*
 * Draws a translucent green 0.5×1×0.5 box standing on this object's position in the editor scene
 * view.
 */
using Fibers;
using UnityEngine;

public class ModuleStartPosition : MonoBehaviour
{
	private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.8f);
        Gizmos.DrawCube(transform.position + new Vector3(0, 0.5f, 0), new Vector3(0.5f, 1, 0.5f));
    }
}
