/*
 * Serializable module data: ID, name, hash, start and end anchors, bounds, static meshes and
 * serialized game elements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Module
{	

	public string ID;
	public string Name;
	public string Hash;
	
	public Vector3 startAnchor = Vector3.zero;
	public Vector3 endAnchor   = Vector3.zero;
	public Bounds bounds;

	public Mesh[] staticMeshes;

	public List<SerializedGameElement> elements = new List<SerializedGameElement>();
}
