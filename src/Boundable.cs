/*
 * Holds a box in the object's local space and draws it as a scene gizmo. It also exposes the box's
 * world-space corners and single-axis min and max properties.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Boundable : MonoBehaviour
{
	public Bounds	Bounds;
	
	public bool		MovePivot;
	public bool		KeepAspect;
	
	public Vector3	pivotPosition = new Vector3(0.5f, 0.5f, 0.5f);
	
    /// <summary>
    /// WorldMin and WorldMax carry the local min and max corners through the transform, so under
    /// rotation or negative scale they need not be the smallest or largest world coordinates.
    /// </summary>
    public Vector3 WorldMin 
	{
        get
		{
            return transform.TransformPoint(Bounds.min);
        }
    }

    public Vector3 WorldMax
    {
        get
        {
            return transform.TransformPoint(Bounds.max);
        }
    }
	
    void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        // Alpha zero keeps this cube invisible while the box is still drawn every frame, not only
        // when the object is selected.
        Gizmos.color = new Color(0, 0, 0, 0);
        Gizmos.DrawCube(Bounds.center, Bounds.size);
        // Resetting the matrix keeps later gizmo drawing from inheriting this object's local
        // space.
        Gizmos.matrix = Matrix4x4.identity;
    }
	
    void OnDrawGizmosSelected()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(0, 0, 0, 0.2f);
        Gizmos.DrawCube(Bounds.center, Bounds.size);
        
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(Bounds.center, Bounds.size);
        Gizmos.matrix = Matrix4x4.identity;
    }
    
    public void DrawGizmos()
    {
        OnDrawGizmos();
    }
    
    public void DrawGizmosSelected()
    {
        OnDrawGizmosSelected();
    }

    #region BoundableUtility
    
    /// <summary>
    /// Bounds is a struct, so each setter copies min or max, changes one axis and writes it back.
    /// Setting min keeps max in place: MinX going from 0 to 1 on a 0..2 box moves the center x to
    /// 1.5.
    /// </summary>
    [ShowInPrefab(false)]
	public float MinX { get { return Bounds.min.x; } set { var min = Bounds.min; min.x = value; Bounds.min = min; } }
    [ShowInPrefab(false)]
    public float MinY { get { return Bounds.min.y; } set { var min = Bounds.min; min.y = value; Bounds.min = min; } }
    [ShowInPrefab(false)]
    public float MinZ { get { return Bounds.min.z; } set { var min = Bounds.min; min.z = value; Bounds.min = min; } }
    [ShowInPrefab(false)]
    public float MaxX { get { return Bounds.max.x; } set { var max = Bounds.max; max.x = value; Bounds.max = max; } }
    [ShowInPrefab(false)]
    public float MaxY { get { return Bounds.max.y; } set { var max = Bounds.max; max.y = value; Bounds.max = max; } }
    [ShowInPrefab(false)]
    public float MaxZ { get { return Bounds.max.z; } set { var max = Bounds.max; max.z = value; Bounds.max = max; } }
    
    #endregion
}
