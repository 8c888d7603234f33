/*
 * Draws a ribbon trail behind the object: a chain of Verlet points joined by springs hangs off its
 * position, and a strip mesh with two vertices per point is rebuilt from that chain. Awake builds
 * the points, springs and fixed mesh data through CreateMesh. UpdateEffect must be called from
 * outside each frame; it steps the fade fiber, pins the head point to the transform, simulates and
 * rewrites the vertices. TurnOn and TurnOff keep a nesting counter, and Flow fades the material's
 * _TintColor alpha in and out, deactivating the object once the counter falls to zero.
 */
using System;
using System.Collections;
using UnityEngine;

public class TrailEffect : MonoBehaviour
{
    public Material material;
    public MeshFilter meshFilter;
	
	public int pointCount = 5;
	public float distanceBetweenPoints = 0.1f;
	public float thickness = 0.5f;
	public AnimationCurve alphaCurve;
	
	private Material instanceMaterial;
	private Mesh mesh;
	private Vector3[] vertices;
	private VerletPhysics.Simulation simulation;
    private VerletPhysics.Point[] points;
    private VerletPhysics.Spring[] springs;
	
	private Fibers.Fiber flowFiber;
	bool shouldTurnOff = false;
	/// <summary>
	/// Tint color read once from the material; Flow uses it as the fully visible target and fades
	/// only its alpha.
	/// </summary>
	Color destColor;
	
	public void Reset(){
		activatedCounter = 0;
	}
	
	void Awake(){
		simulation = new VerletPhysics.Simulation();
		// The fiber is stepped only from UpdateEffect, so fades advance only while something calls
		// that method.
		flowFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
		
		CreateMesh();
	}
	
	void OnEnable(){
		shouldTurnOff = false;
		
		// Each enable restarts the fade-in from zero alpha.
		flowFiber.Start( Flow());
	}
    void CreateMesh()
	{
		
		// Create the points
		points = new VerletPhysics.Point[pointCount];
        // pointCount must be at least 2: the uv step divides by pointCount-1, and UpdateMesh reads
        // points[1] for the head.
        springs = new VerletPhysics.Spring[pointCount-1];
		Vector3 point = transform.position;
		for( int i = 0; i < pointCount; i++ )
		{
			VerletPhysics.Point p = new VerletPhysics.Point();
            points[i] = p;
			p.Move(point);
			// Added with shouldDraw false, so the simulation's own Draw skips them and only this
			// mesh renders the trail.
			simulation.AddPoint(p,false);
			point += new Vector3(-distanceBetweenPoints,0,0);
		}
		
		// Create the springs
		for( int i = 0; i < pointCount-1; i++ )
		{
            VerletPhysics.Spring s = new VerletPhysics.Spring();
			// Low elasticity lets the springs stretch, so the tail lags behind fast motion.
			s.Elasticity = 0.1f;
            springs[i] = s;
            s.SetPoints(points[i], points[i+1]);
			simulation.AddSpring(s,false);
		}
		
		vertices = new Vector3[pointCount * 2];
		Color[] colors = new Color[vertices.Length];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] uvs = new Vector2[vertices.Length];
		int[] indicies = new int[(pointCount-1) * 2 * 3];
		for( int i = 0; i < colors.Length; i+= 2 )
		{
			// t runs from 0 at the head to 1 at the tail. With pointCount 5, i=4 is pair 2 and
			// gets t=0.5, which sets both the alpha from the curve and the u coordinate.
			float t = (i / 2) / (float)(pointCount-1);
			colors[i] = new Color(1,1,1,alphaCurve.Evaluate(t));
			colors[i+1] = colors[i];
			uvs[i] = new Vector2(t,0);
			uvs[i+1] = new Vector2(t,1);
		}
		
		for( int i = 0; i < normals.Length; i++ )
		{
			normals[i] = new Vector3(0,0,-1);
		}
		
		
		int index = 0;
		for( int i = 0; i < pointCount-1; i++ )
		{
			// Vertex 2i is one edge of the ribbon at point i and 2i+1 the other. For i=0 the
			// triangles are (0,1,3) and (0,3,2), a quad between pairs 0 and 1.
			int p = i*2;
			indicies[index+0] = p;
			indicies[index+1] = p+1;
			indicies[index+2] = p+3;
			indicies[index+3] = p;
			indicies[index+4] = p+3;
			indicies[index+5] = p+2;
			index += 6;
		}
		
		// Create the mesh
		mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = indicies;
		meshFilter.mesh = mesh;

       
        // Reading renderer.material gives this object its own material instance, so tint fades
        // leave other renderers alone.
        instanceMaterial = renderer.material;
		
		destColor = instanceMaterial.GetColor("_TintColor");
		
	}
	
	void OnDestroy()
	{
		simulation.Clear();
		meshFilter.mesh = null;
		Destroy(mesh);
	}
	
	public void UpdateEffect()
	{
		if(flowFiber != null)
			flowFiber.Step();
		Vector3 p = transform.position;
		// The offset is taken before the head is overwritten. A jump longer than 1 unit
		// (sqrMagnitude > 1) lays the whole chain out straight behind the head again instead of
		// stretching it across the gap.
		Vector3 diff = p - points[0].Position;
		points[0].Position = p;
		if(diff.sqrMagnitude > 1){
			for( int i = 0; i < pointCount; i++ )
			{
				points[i].Move(p);
				p += new Vector3(-distanceBetweenPoints,0,0);
			}
		}
		
		// Simulate
		simulation.Simulate( 0.0166666f, 0f,5,0.0005f);
		UpdateMesh();
	}
	
	/// <summary>
	/// Direction is a forward difference at the head, a backward one at the tail and a central
	/// difference between them. The two edge vertices are set thickness to either side of it.
	/// </summary>
	void UpdateMesh()
	{
		int index = 0;
		for( int i = 0; i < pointCount; i++ )
		{
			Vector3 pos = points[i].Position;
			Vector3 direction;
			if( i == 0 )
			{
				Vector3 next = points[i+1].Position;
				direction.x = next.x - pos.x;
				direction.y = next.y - pos.y;
				direction.z = next.z - pos.z;
			}
			else if( i == pointCount - 1 )
			{
				Vector3 prev = points[i-1].Position;
				direction.x = pos.x - prev.x;
				direction.y = pos.y - prev.y;
				direction.z = pos.z - prev.z;
			}
			else
			{
				Vector3 next = points[i+1].Position;
				Vector3 prev = points[i-1].Position;
				direction.x = next.x - prev.x;
				direction.y = next.y - prev.y;
				direction.z = next.z - prev.z;
			}
			
			{
				// Mesh vertices are in object space, so the simulated world position is converted
				// before offsetting.
				pos = transform.InverseTransformPoint(pos);
				direction.Normalize();
				// Crossing with +z gives a perpendicular in the XY plane. Direction (1,0,0) yields
				// (0,-1,0), so vertex 0 sits below the point and vertex 1 above, making the ribbon
				// 2*thickness wide.
				Vector3 cross = Vector3.Cross(direction,new Vector3(0,0,1));
				vertices[index+0].x = pos.x + cross.x*thickness;
				vertices[index+0].y = pos.y + cross.y*thickness;
				vertices[index+0].z = pos.z + cross.z*thickness;
				vertices[index+1].x = pos.x - cross.x*thickness;
				vertices[index+1].y = pos.y - cross.y*thickness;
				vertices[index+1].z = pos.z - cross.z*thickness;
			}
			
			index += 2;
		}	
		
		mesh.vertices = vertices;
		// Bounds must follow the moved vertices or the mesh can be culled while still on screen.
		mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Counts nested TurnOn calls against TurnOff calls; Reset zeroes it without changing
	/// shouldTurnOff.
	/// </summary>
	int activatedCounter = 0;
	public void TurnOn()
	{
		activatedCounter++;
		if(activatedCounter > 0)
		{
			shouldTurnOff = false;
			gameObject.SetActive(true);
		}
	}
	
	public void TurnOff()
	{
		activatedCounter--;
		// Two TurnOn calls followed by one TurnOff leave the counter at 1, so the trail stays
		// visible.
		shouldTurnOff = activatedCounter <=0;
    }
    /// <summary>
    /// Fades alpha in over 0.25 s, waits for shouldTurnOff, fades out over 0.5 s, then deactivates
    /// the object unless it was turned on again meanwhile, in which case it starts over.
    /// </summary>
    IEnumerator Flow()
    {
		yield return  Animate(instanceMaterial, new Color(destColor.r,destColor.g,destColor.b,0),destColor, 0.25f,AnimationCurve.EaseInOut(0,0,1,1));
        while (!shouldTurnOff)
            yield return null;
		yield return  Animate(instanceMaterial, destColor, new Color(destColor.r,destColor.g,destColor.b,0), 0.5f,AnimationCurve.EaseInOut(0,0,1,1));
		
		if(shouldTurnOff)
			gameObject.SetActive(false);
		else
			yield return Flow();
    }
		
	/// <summary>
	/// The tint is set before the time check, so the last pass uses t clamped to 1 and lands on the
	/// curve's end value. Time.deltaTime is added only on passes that continue.
	/// </summary>
	IEnumerator Animate(Material material,Color s, Color d, float duration, AnimationCurve curve)
	{
		float timer = 0f;
		while(true)
		{
			material.SetColor("_TintColor", Color.Lerp(s,d,curve.Evaluate(Mathf.Clamp01( timer/duration))));
			if(timer > duration)
				break;
			timer += Time.deltaTime;
			yield return null;
		}
	}
	
	
	
}
