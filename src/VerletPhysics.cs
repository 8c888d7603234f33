/*
 * Implements a small Verlet particle simulation. Points keep their current and previous positions,
 * so velocity is implied by the gap between them. Springs nudge pairs of points toward a rest
 * length fixed when they are linked. Simulation owns lists of points, springs and drawables:
 * Simulate advances every point first, then resets tension and relaxes all springs for several
 * passes. Items added with shouldDraw emit quads into shared BetterList buffers through Draw, and
 * CreateBox and CreateWheel build ready-made shapes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class VerletPhysics
{
	public interface IDrawable
	{
		void Draw( BetterList<Vector3> vertices, BetterList<Vector3> normals, BetterList<Vector2> uvs, BetterList<Color> colors, BetterList<int> indicies );
	}
	
	public class Point : IDrawable
    {
        public	bool	Enabled 	{ get; set; }
        public Vector3 Position;
        public Vector3 OldPosition;
        public float Mass;

        public Point()
        {
            Enabled = true;
            Mass = 1;
        }

		/// <summary>
		/// Setting both positions equal places the point with zero velocity, so it does not fly off
		/// on the next Solve.
		/// </summary>
		public void Move( Vector3 p )
		{
			Position = OldPosition = p;
		}
        /// <summary>
        /// Next position is current plus (current minus old) times damping, with gravity subtracted
        /// on y. Example: x 2, old x 1.5, damping 0.9 gives 2.45. gravity arrives already scaled by
        /// dt squared from Simulate.
        /// </summary>
        public void Solve(float dt, float gravity, float damping)
        {
            if (!Enabled)
                return;

			Vector3 temp = Position;
			Vector3 pos = Position;
			pos.x += (pos.x - OldPosition.x) * damping;
			pos.y += (pos.y - OldPosition.y) * damping - gravity;
			pos.z += (pos.z - OldPosition.z) * damping;
			
			Position = pos;
			OldPosition = temp;
        }
		
		// Now uses quads
		public	void	Draw( BetterList<Vector3> vertices, BetterList<Vector3> normals, BetterList<Vector2> uvs, BetterList<Color> colors, BetterList<int> indicies )
		{
			// Appends a 1x1 quad centred on the point and flattened to z=0. Indices are offset by
			// the vertex count before adding, so several drawables can share one set of buffers.
			int indexStart = vertices.size;
			Vector3 size = new Vector3(0.5f,0.5f,0);
			Vector3 position = new Vector3(Position.x,Position.y,0);
			
			vertices.Add(position - size);
			vertices.Add(position + new Vector3(size.x,-size.y,0));
			vertices.Add(position + size);
			vertices.Add(position + new Vector3(-size.x,size.y,0));
			
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			
			uvs.Add(new Vector2(0,0));
			uvs.Add(new Vector2(1,0));
			uvs.Add(new Vector2(1,1));
			uvs.Add(new Vector2(0,1));

            colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);

			
			indicies.Add(indexStart);
			indicies.Add(indexStart + 1);
			indicies.Add(indexStart + 2);
			
			indicies.Add(indexStart);
			indicies.Add(indexStart + 2);
			indicies.Add(indexStart + 3);
		}

        /// <summary>
        /// The Vector2 copy drops z, so the written-back position always has z=0. y is clamped to
        /// at least 0 and x to the range -15 to 15.
        /// </summary>
        public void Constrain()
        {
            Vector2 temp = Position;
            if (temp.y < 0)
                temp.y = 0;
            if (temp.x < -15)
                temp.x = -15;
            if (temp.x > 15)
                temp.x = 15;
			
            Position = temp;
        }
    }

    public class Spring : IDrawable
    {
        public Point A { get; set; }
        public Point B { get; set; }
        public float RestLength { get; set; }
        public float Tension { get; set; }
        public float Elasticity { get; set; }

        public Spring()
        {
            Elasticity = 1;
        }

        /// <summary>
        /// Rest length comes from the points' current positions, so points must be placed before
        /// they are linked.
        /// </summary>
        public void SetPoints(Point a, Point b)
        {
            A = a;
            B = b;

            CalculateRestLength();
        }

        public void CalculateRestLength()
        {
			Vector3 delta = B.Position - A.Position;
            RestLength = delta.magnitude;
        }
        public void Reset()
        {
            Tension = 0;
        }
        /// <summary>
        /// Each enabled end moves half of the stretch times Elasticity along the x and y of the
        /// normalised delta. Example: rest 1, length 1.2, elasticity 0.1 gives a diff of 0.01, so
        /// each end closes in by 0.01. Coincident points make deltaLength zero and the positions
        /// NaN.
        /// </summary>
        public void Solve()
        {
			Vector3 delta;
			delta.x = B.Position.x - A.Position.x;
			delta.y = B.Position.y - A.Position.y;
			delta.z = B.Position.z - A.Position.z;

			float deltaLength = delta.magnitude;
          
			float diff = 1 / deltaLength;
            delta.x *= diff;
            delta.y *= diff;
			
			diff = ((deltaLength - RestLength) * Elasticity * 0.5f);

			if(A.Enabled)
			{
				A.Position.x += delta.x * diff;
	            A.Position.y += delta.y * diff;  
				A.Position.z += delta.z * diff;
			}
			if(B.Enabled)
			{
				B.Position.x -= delta.x * diff;
	            B.Position.y -= delta.y * diff;    
				B.Position.z -= delta.z * diff;
			}
        }
        /// <summary>
        /// Applies the full stretch times Elasticity, split by mass so the heavier end moves less.
        /// With A mass 1 and B mass 3, A takes 75% of the move and B 25%. Tension sums the signed
        /// stretch until the next Reset.
        /// </summary>
        public void Solve_correct()
        {
			Vector3 delta =B.Position - A.Position;

			
			float deltaLength = delta.magnitude;
			
			
			float diff = 1 / deltaLength;
			
			delta.x *= diff;
            delta.y *= diff;
			
			float weightSum = A.Mass + B.Mass;
			
			float percentA = A.Mass / weightSum;
			float percentB = 1 - percentA;
			
			float diffScaled = (deltaLength - RestLength) * Elasticity;
			Tension += diffScaled;
			
			if(A.Enabled)
				A.Position += delta * diffScaled * percentB;
			
			if(B.Enabled)
				B.Position -= delta * diffScaled * percentA;
        }
		
		/// <summary>
		/// Appends a quad 0.2 wide along the spring in the XY plane. perp is delta turned by 90
		/// degrees.
		/// </summary>
		public	void	Draw( BetterList<Vector3> vertices, BetterList<Vector3> normals, BetterList<Vector2> uvs, BetterList<Color> colors, BetterList<int> indicies )
		{
			int indexStart = vertices.size;
			Vector2 delta = (Vector2)(B.Position - A.Position);
            delta.Normalize();
            Vector2 perp = new Vector2(-delta.y, delta.x);

            float th = .1f;
            vertices.Add(new Vector3(A.Position.x + perp.x * th, A.Position.y + perp.y * th, 0));
            vertices.Add(new Vector3(B.Position.x + perp.x * th, B.Position.y + perp.y * th, 0));
            vertices.Add(new Vector3(B.Position.x - perp.x * th, B.Position.y - perp.y * th, 0));
            vertices.Add(new Vector3(A.Position.x - perp.x * th, A.Position.y - perp.y * th, 0));
			
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			normals.Add(new Vector3(0,0,-1));
			
			uvs.Add(new Vector2(0,0));
			uvs.Add(new Vector2(1,0));
			uvs.Add(new Vector2(1,1));
			uvs.Add(new Vector2(0,1));

			colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);
			colors.Add(Color.white);

			
			indicies.Add(indexStart);
			indicies.Add(indexStart + 1);
			indicies.Add(indexStart + 2);
			
			indicies.Add(indexStart);
			indicies.Add(indexStart + 2);
			indicies.Add(indexStart + 3);
        }
    }

    public class Simulation
    {

        public BetterList<Point> points;
        public BetterList<Spring> springs;
        public BetterList<IDrawable> drawables;

        public Simulation()
        {
            points = new BetterList<Point>();
            springs = new BetterList<Spring>();
            drawables = new BetterList<IDrawable>();
        }

        public void AddPoint(Point point, bool shouldDraw = true)
        {
            points.Add(point);

            if (shouldDraw)
                drawables.Add(point);
        }
        public void RemovePoint(Point point)
        {
            points.Remove(point);
            drawables.Remove(point);
        }

        public void AddSpring(Spring spring, bool shouldDraw = true)
        {
            springs.Add(spring);

            if (shouldDraw)
                drawables.Add(spring);
        }
        public void RemoveSpring(Spring spring)
        {
            springs.Remove(spring);
            drawables.Remove(spring);
        }

        /// <summary>
        /// Defaults: gravity 0.5, 10 passes, damping 0.9.
        /// </summary>
        public void Simulate(float dt)
        {
            Simulate(dt, 0.5f, 10, 0.9f);
        }

        public void Simulate(float dt, float gravity, int iterations, float damping)
        {
			// Gravity becomes a per-step displacement and damping a per-step factor from a
			// per-second one. At dt 1/60, damping 0.9 becomes about 0.9982 and gravity 0.5 becomes
			// about 0.000139.
			gravity = gravity*dt*dt;
			damping = Mathf.Pow(damping,dt);

            // Points
            for (int p = 0; p < points.size; p++)
                points[p].Solve(dt, gravity, damping);

            // Reset springs
            for (int s = 0; s < springs.size; s++)
                springs[s].Reset();
            // Solve springs
            for (int i = 0; i < iterations; i++)
            {
                // Repeating the passes lets corrections spread along chains, because fixing one
                // spring disturbs its neighbours.
                for (int s = 0; s < springs.size; s++)
                {
                    springs[s].Solve();
                }
            }
        }

		/// <summary>
		/// Appends every drawable in insertion order into the shared buffers.
		/// </summary>
		public	void	Draw( BetterList<Vector3> vertices, BetterList<Vector3> normals, BetterList<Vector2> uvs, BetterList<Color> colors, BetterList<int> indicies )
		{
			foreach( IDrawable drawable in drawables )
			{
				drawable.Draw(vertices,normals,uvs,colors,indicies);
			}
		}

        /// <summary>
        /// size is a half-extent: the corners sit at center plus or minus size, with z dropped. The
        /// fifth spring, on the p2-p4 diagonal, keeps the square from shearing flat.
        /// </summary>
        public void CreateBox(Vector3 center, Vector2 size)
        {
            Point p1 = new Point();
            p1.Move(new Vector2(center.x - size.x, center.y - size.y));
            Point p2 = new Point();
            p2.Move(new Vector2(center.x + size.x, center.y - size.y));
            Point p3 = new Point();
            p3.Move(new Vector2(center.x + size.x, center.y + size.y));
            Point p4 = new Point();
            p4.Move(new Vector2(center.x - size.x, center.y + size.y));

            AddPoint(p1,true);
            AddPoint(p2,true);
            AddPoint(p3,true);
            AddPoint(p4,true);

            Spring s1 = new Spring();
            s1.SetPoints(p1, p2);
            Spring s2 = new Spring();
            s2.SetPoints(p2, p3);
            Spring s3 = new Spring();
            s3.SetPoints(p3, p4);
            Spring s4 = new Spring();
            s4.SetPoints(p4, p1);
            Spring s5 = new Spring();
            s5.SetPoints(p2, p4);

            AddSpring(s1,true);
            AddSpring(s2,true);
            AddSpring(s3,true);
            AddSpring(s4,true);
            AddSpring(s5,true);
        }

        /// <summary>
        /// Points start at the top (sin 0, cos 0) and step clockwise. Rim springs link each point
        /// to the next. Soft cross springs link it to the point five ahead, so 12 points give 24
        /// springs. A vertexCount of 1 or 5 makes each cross spring join a point to itself.
        /// </summary>
        public void CreateWheel(Vector3 center, float radius, int vertexCount)
        {
            // Points
            float theta = (Mathf.PI * 2) / vertexCount;
			Point[] pts = new Point[vertexCount];
            for (int i = 0; i < vertexCount; i++)
			{
                Point p = new Point();
                p.Move(center + new Vector3(Mathf.Sin(theta * i) * radius, Mathf.Cos(theta * i) * radius, 0));
				pts[i] = p;
				p.Mass = 1;
                AddPoint(p,true);
            }

            // links
            for (int i = 0; i < vertexCount; i++)
            {
                Spring s = new Spring();
                s.Elasticity = 0.6f;
                s.SetPoints(pts[i], pts[(i + 1) % vertexCount]);
                AddSpring(s,true);
            }
        	for (int i = 0; i < vertexCount; i++)
            {
                Spring s = new Spring();
                s.SetPoints(pts[i], pts[(i + 5) % vertexCount]);
				s.Elasticity = 0.017f;
                AddSpring(s,true);
            }
        }


        /// <summary>
        /// Drops every reference; points and springs held elsewhere keep their state.
        /// </summary>
        public void Clear()
        {
            points.Clear();
            springs.Clear();
            drawables.Clear();
        }

		public void MoveFirst(Vector3 move)
		{
			// Only Position moves, so on the next Solve the shift also acts as velocity.
			points[0].Position += move;

		}
    }

 
}
