/*
 * Simulates a rope as a chain of Verlet points joined by springs, and renders it as a thin tube
 * mesh. Awake builds the fixed triangle index buffer. Initialize creates the points and springs
 * between two positions. From then on, Update steps the simulation and rewrites the vertices every
 * frame. Start, End and SetStartAndEnd index the point list directly, so they need Initialize to
 * have run first.
 */
using static VerletPhysics;
using UnityEngine;

public class Rope : MonoBehaviour
{
	private Simulation simulation;
	private Vector3 startPosition;

	public MeshFilter meshFilter;
	private Mesh meshRope;
	private BetterList<Point> 	points 		= new BetterList<Point>();
	private BetterList<Spring> 	springs		= new BetterList<Spring>();
	private Vector3[] 			meshVertices;
	private int[] 				meshTriangles;
	private Color[] 			meshColors;
	private Vector2[] 			meshUVs;
	private int 				radialSegments 		= 3;	// number of sides for the rope, like a prism: 3 = triangle, 6 = hexagon, etc
	/// <summary>
	/// Ten springs means 11 points. The mesh arrays are sized from this value in Awake, so it must
	/// not change afterwards.
	/// </summary>
	private int 				numberOfSprings		= 10;

	private void Awake()
	{
		meshFilter = GetComponent<MeshFilter>();
		CreateMesh();
	}
	
	public void Initialize (Vector3 start, Vector3 end)
	{
		CreatePhysics(start, end);
	}
	
	private void Update ()
	{
		if(simulation == null) return;

		UpdatePhysics();
	}

	public bool IsInitialized
	{
		get
		{
			return simulation != null;
		}
	}
	
	public void SetStartAndEnd(Vector3 startPosition, Vector3 endPosition)
	{
		// Places all 11 points evenly on the straight line, with point 5 at the midpoint. It then
		// resets every spring's rest length to the new gap, so the rope rests straight at that
		// length.
		for(int i = 0; i <= numberOfSprings; i++)
		{
			float position = (float)i/(float)numberOfSprings;
			Point p = points[i];
			p.Move(Vector3.Lerp(startPosition, endPosition, position));
		}
		
		for(int i = 0; i < points.size - 1; i++)
		{
			Spring s = springs[i];
			s.RestLength = (points[i].Position - points[i+1].Position).magnitude;
		}
	}
	
	private void CreatePhysics (Vector3 startPosition, Vector3 endPosition)
	{
		// The simulation object is reused, and its old points and springs are cleared.
		if(simulation == null)
		{
			simulation = new Simulation();	
		}
		
		points.Clear();
		springs.Clear();
		simulation.Clear();
		
		for(int i = 0; i <= numberOfSprings; i++)
		{
			float position = (float)i/(float)numberOfSprings;
			Point p = new Point();
			p.Move(Vector3.Lerp(startPosition, endPosition, position));
			// Enabled is false only for the two end points, which callers position directly.
			p.Enabled = i > 0 && i < numberOfSprings;
			points.Add(p);
			simulation.AddPoint(p);
		}
		
		for(int i = 0; i < points.size - 1; i++)
		{
			Spring s = new Spring();
			s.SetPoints(points[i], points[i+1]);
			s.Elasticity = 1.5f;
			simulation.AddSpring(s);
			// Scaled to 95% of the value it has after SetPoints and AddSpring, so each spring
			// rests shorter than its initial gap.
			s.RestLength *= 0.95f;
			springs.Add(s);
		}
		
		// One simulate call, with parameters different from the per-frame call, before the first
		// frame.
		for(int i = 0; i < 1; i++)
			simulation.Simulate(0.01666666f, 6.0f, 10, 0.9f);		
	}
	
	private void CreateMesh()
	{
		// With 11 points and 3 sides, there are 33 vertices and 10 × 6 × 3 = 180 triangle indices.
		int pointCount = numberOfSprings + 1;
		meshVertices = new Vector3[pointCount * radialSegments];
		meshUVs = new Vector2[meshVertices.Length];
		meshColors = new Color[meshVertices.Length];
		meshTriangles = new int[(pointCount-1) * 6 * radialSegments];

		for(int i = 0; i < meshColors.Length; i++)
		{
			meshColors[i] = Color.white;
		}
		
		int chainIndex = 0;
		
		// Each segment joins ring i to ring i + 1 with two triangles per side, and the last side
		// wraps back to the ring's first vertex. For segment 0, the sides use vertices 0, 1, 3, 4,
		// then 1, 2, 4, 5, then the wrap 2, 0, 5, 3.
		for(int i = 0; i < pointCount - 1; i++)
		{
			int startIndex = i * radialSegments;
			int radial;
			for(int j = 0; j < radialSegments - 1; j++)
			{
				radial = startIndex + j;
				
				meshTriangles[chainIndex++] = radial;
				meshTriangles[chainIndex++] = radial + 1 + radialSegments;
				meshTriangles[chainIndex++] = radial + 1;
				
				meshTriangles[chainIndex++] = radial;
				meshTriangles[chainIndex++] = radial + radialSegments;
				meshTriangles[chainIndex++] = radial + 1 + radialSegments;
			}
			
			radial = startIndex + radialSegments - 1;
			meshTriangles[chainIndex++] = radial;
			meshTriangles[chainIndex++] = startIndex + radialSegments;
			meshTriangles[chainIndex++] = startIndex;
			
			meshTriangles[chainIndex++] = radial;
			meshTriangles[chainIndex++] = radial + radialSegments;
			meshTriangles[chainIndex++] = startIndex + radialSegments;
		}

		// The mesh stays empty until the first UpdateMesh fills it.
		meshRope = new Mesh();
		meshRope.MarkDynamic();
		meshFilter.sharedMesh = meshRope;
	}

	void OnDestroy()
	{
		if(meshRope != null)
		{
			Destroy(meshRope);
			meshRope = null;
		}
	}

	/// <summary>
	/// Maps a 0 to 1 position onto a segment and a fraction along it. With 11 points, 0.35 gives
	/// segment 3 to 4 and an amount of (0.35 − 0.3) / 0.1 = 0.5. At 1.0, both indices clamp to 10
	/// and the amount is 0.
	/// </summary>
	private void GetPoints(float position, out int sourcePoint, out int destPoint, out float amount)
	{
		position = Mathf.Clamp01(position);
		
		float offset = (float)points.size - 1;
		float fraction = 1.0f / (points.size - 1);
		
		sourcePoint = Mathf.FloorToInt(offset * position);
		destPoint = sourcePoint + 1;
		
		sourcePoint = Mathf.Clamp(sourcePoint, 0, points.size - 1);
		destPoint = Mathf.Clamp(destPoint, 0, points.size - 1);

		amount = (position - (fraction * sourcePoint)) / fraction;
	}

	private Vector3 GetPositionOnRope(float position)
	{
		int previousTrackPoint;
		int trackPoint;
		float amount;
		
		GetPoints(position, out previousTrackPoint, out trackPoint, out amount);
		
		return Vector3.Lerp(points[previousTrackPoint].Position, points[trackPoint].Position, amount);
	}
	
	private void UpdatePhysics ()
	{
		if(simulation == null) return;
		
		// Steps with a fixed 1/60 second, whatever the actual frame time.
		simulation.Simulate(0.01666666f, 6.0f, 2, 0.6f);	
		
		UpdateMesh();
	}

	private void UpdateMesh()
	{
		int vertexIndex = 0;
		float u = 0.0f;
		
		// The angle between sides, 2π / 3 for a triangular tube.
		float invRadialSegments = (Mathf.PI*2.0f)/(float)radialSegments;
		float radius = 0.025f;
		
		for(int i = 0; i < points.size; i++)
		{
			Vector3 point = points[i].Position;
			Vector3 pointDirection;
			
			// calculate direction between the two points
			if(i == 0)
			{
				Vector3 nextPoint = points[i+1].Position;
				pointDirection = nextPoint - point;
			}
			else if(i == points.size - 1)
			{
				Vector3 previousPoint = points[i-1].Position;
				pointDirection = point - previousPoint;
			}
			else
			{
				Vector3 nextPoint = points[i+1].Position;
				Vector3 previousPoint = points[i-1].Position;
				
				pointDirection = Vector3.zero;
				pointDirection = pointDirection + (nextPoint - point); 
				pointDirection = pointDirection + (point - previousPoint); 							
			}
			
			pointDirection.Normalize();
			
			// calculate circle
			Matrix4x4 pointMatrix = Matrix4x4.TRS(point, Quaternion.LookRotation(pointDirection), Vector3.one);

			for(int radial = 0; radial < radialSegments; radial++)
			{
				float angle = invRadialSegments * radial;
				
				Vector3 worldPoint = pointMatrix.MultiplyPoint3x4(new Vector3(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius, 0.0f));
				meshVertices[vertexIndex + radial] = transform.InverseTransformPoint(worldPoint);
				meshUVs[vertexIndex + radial] = new Vector2(angle, u);
			}
			
			vertexIndex += radialSegments;
			
			if(i < points.size - 1)
			{
				Debug.DrawLine(points[i].Position, points[i+1].Position);
				// The texture coordinate along the rope grows by 8 per unit of length, so the
				// texture repeats with distance rather than per segment.
				u += (points[i].Position - points[i+1].Position).magnitude * 8;
			}
		}

		meshRope.vertices = meshVertices;
		meshRope.uv = meshUVs;
		meshRope.colors = meshColors;
		meshRope.triangles = meshTriangles;
		meshRope.RecalculateBounds();
	}
	
	/// <summary>
	/// Reads or moves the first point, one of the two end points positioned from outside the
	/// simulation.
	/// </summary>
	public Vector3 Start
	{
		get
		{
			return points[0].Position;
		}
		set
		{
			points[0].Position = value;
		}
	}
	
	/// <summary>
	/// Reads or moves the last point, the other end point positioned from outside the simulation.
	/// </summary>
	public Vector3 End
	{
		get
		{
			return points[points.size-1].Position;	
		}
		set
		{
			points[points.size-1].Position = value;	
		}
	}
}
