/*
 * Marker component drawn in the Scene view even outside Play mode, as three 20-unit white lines
 * crossing at its position.
 */
using UnityEngine;




[ExecuteInEditMode]
public class ModuleAnchor : MonoBehaviour
{		
	public enum BoundsMode
	{
		None,
		Left,
		Right,
	}
	
	/// <summary>
	/// The chosen bounds mode has no effect on the drawing.
	/// </summary>
	public ModuleAnchor.BoundsMode boundsMode;

	private void OnDrawGizmos() 
	{
		Vector3 pos = this.transform.position;		
		Vector3 extents = new Vector3(10,10,10);
		
		Gizmos.color = new Color(1,1,1,0.8f);
		Gizmos.DrawLine(pos + new Vector3(0, -extents.y, 0), pos + new Vector3(0, +extents.y, 0));
		Gizmos.DrawLine(pos + new Vector3(-extents.y, 0, 0), pos + new Vector3(+extents.y, 0,  0));
		Gizmos.DrawLine(pos + new Vector3(0, 0,-extents.z), pos + new Vector3(0,0, +extents.z));		
	}
}
