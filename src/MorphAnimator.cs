/*
 * Blends morph targets into a private copy of the object's mesh. Each LateUpdate restores the
 * mapped vertices from the database's source positions, adds every target's offsets scaled by its
 * channel weight, and writes the result to the mesh.
 */
using UnityEngine;

public class MorphAnimator : MonoBehaviour
{
	public MorphTargetsDatabase	database;
	public float[]				channels;
	
	private Mesh				mesh;
	private Vector3[]			vertices;
	private Vector3				vector;
	
	void Start()
	{
		Initialize();
	}
	
	private void Initialize()
	{
		if(database == null)
			return;
		
        // Channels match database.targets by index, so the array must not be longer than the
        // target list.
        if (channels == null || channels.Length == 0)
			channels = new float[database.targets.Count];
		
        if (vertices == null || vertices.Length == 0)
		{
			vertices = new Vector3[database.sourceVertices.Length];
			for(int i = 0; i < database.sourceVertices.Length; i++)
			{
				vertices[i] = database.sourceVertices[i];
			}
		}
		
		if(mesh == null)
		{
			SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
			if(skin != null)
			{
				// Cloning the shared mesh keeps vertex edits from reaching the asset or other
				// renderers using it.
				mesh = (Mesh)Instantiate(skin.sharedMesh);
				skin.sharedMesh = mesh;
			}
			else
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if(filter != null)
					mesh = filter.mesh;
				else
					return;
			}
			
			mesh.MarkDynamic();
		}
	}
    
	void LateUpdate()
	{
		// Only indices in sourceMapping are reset each frame. A vertex that a target moves but
		// that is missing here keeps adding its offsets frame after frame.
		for(int i = 0; i < database.sourceMapping.Length; i++)
		{
			int vertexIndex  = database.sourceMapping[i];
			vertices[vertexIndex] = database.sourceVertices[vertexIndex];
		}
		
		// Update vertices
		for(int c = 0; c < channels.Length; c++)
		{
			float channel = channels[c];
			
			// Zero and negative weights are skipped, so a target only ever pushes vertices along
			// its deltas.
			if(channel <= 0)
				continue;
			
			MorphTargetsDatabase.Target target = database.targets[c];
			
			for(int i = 0; i < target.vertices.Length; i++)
			{
				Vector3 delta = target.vertices[i];
				int vertexIndex  = target.mapping[i];
				
				vector = vertices[vertexIndex];
				
				// Example: a delta of (0, 1, 0) at weight 0.5 lifts that vertex by 0.5.
				vector.x += delta.x * channel;
				vector.y += delta.y * channel;
				vector.z += delta.z * channel;
				
				vertices[vertexIndex] = vector;
			}
		}
		
		mesh.vertices = vertices;
	}
}
