/*
 * Stores the base vertices and morph targets; each offset in a target's vertices applies to the
 * source vertex named by mapping at the same position.
 */
using UnityEngine;
using System.Collections.Generic;

public class MorphTargetsDatabase : MonoBehaviour
{
	public Mesh					sourceMesh;
	public Vector3[]			sourceVertices;
	public int[]				sourceMapping;
	public List<Target>			targets		= new List<Target>();
	
	[System.Serializable]
	public class Target
	{
		public string			name;
		public Vector3[]		vertices;
		public int[]			mapping;
	}
}
