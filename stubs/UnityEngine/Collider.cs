// Stand-in for UnityEngine.Collider and its kinds (engine API): colliders as world boxes; CharacterController moves against them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				GetWorldBox(out min, out max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal virtual void GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = Vector3.zero;
		}

		internal void GetWorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 c, s;
			GetLocalBox(out c, out s);
			Vector3 h = s * 0.5f;
			Transform t = transform;
			min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = t.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -h.x : h.x), c.y + ((i & 2) == 0 ? -h.y : h.y), c.z + ((i & 4) == 0 ? -h.z : h.z)));
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal override void GetLocalBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			s = size;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override void GetLocalBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			s = new Vector3(radius * 2f, radius * 2f, radius * 2f);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override void GetLocalBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			float d = radius * 2f, l = Math.Max(height, d);
			s = new Vector3(direction == 0 ? l : d, direction == 1 ? l : d, direction == 2 ? l : d);
		}
	}

	public class ControllerColliderHit
	{
		public CharacterController controller;
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public Vector3 moveDirection;

		public GameObject gameObject
		{
			get { return collider.gameObject; }
		}

		public Transform transform
		{
			get { return collider.transform; }
		}
	}

	public class CharacterController : Collider
	{
		const float Skin = 1e-4f;

		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public float stepOffset = 0.3f;
		public bool isGrounded;
		public CollisionFlags collisionFlags;

		internal override void GetLocalBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			s = new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
		}

		public CollisionFlags Move(Vector3 motion)
		{
			List<Collider> solids = new List<Collider>();
			foreach (Collider c in Physics.LiveColliders())
			{
				if (c != this && !c.isTrigger && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer) && !Physics.Related(transform, c.transform))
				{
					solids.Add(c);
				}
			}
			Vector3[] mins = new Vector3[solids.Count], maxs = new Vector3[solids.Count];
			for (int i = 0; i < solids.Count; i++)
			{
				solids[i].GetWorldBox(out mins[i], out maxs[i]);
			}
			Vector3 start = transform.position;
			Vector3 min, max;
			GetWorldBox(out min, out max);
			float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z }, d = { motion.x, motion.y, motion.z };
			CollisionFlags flags = CollisionFlags.None;
			List<Collider> hits = new List<Collider>();
			List<Vector3> normals = new List<Vector3>();
			int[] order = motion.y > 0f ? new int[] { 1, 0, 2 } : new int[] { 0, 2, 1 };
			foreach (int axis in order)
			{
				float step = d[axis];
				if (step == 0f)
				{
					continue;
				}
				float climb = 0f;
				Collider blocker = null;
				for (int i = 0; i < solids.Count; i++)
				{
					float[] cl = { mins[i].x, mins[i].y, mins[i].z }, ch = { maxs[i].x, maxs[i].y, maxs[i].z };
					bool across = true;
					for (int k = 0; k < 3; k++)
					{
						if (k != axis && (lo[k] >= ch[k] - Skin || hi[k] <= cl[k] + Skin))
						{
							across = false;
						}
					}
					if (!across)
					{
						continue;
					}
					if (step > 0f && hi[axis] <= cl[axis] + Skin && hi[axis] + step > cl[axis])
					{
						if (axis != 1 && ch[1] - lo[1] <= stepOffset)
						{
							climb = Math.Max(climb, ch[1] - lo[1]);
							continue;
						}
						step = Math.Max(0f, cl[axis] - hi[axis]);
						blocker = solids[i];
					}
					else if (step < 0f && lo[axis] >= ch[axis] - Skin && lo[axis] + step < ch[axis])
					{
						if (axis != 1 && ch[1] - lo[1] <= stepOffset)
						{
							climb = Math.Max(climb, ch[1] - lo[1]);
							continue;
						}
						step = Math.Min(0f, ch[axis] - lo[axis]);
						blocker = solids[i];
					}
				}
				lo[axis] += step;
				hi[axis] += step;
				if (climb > 0f)
				{
					lo[1] += climb;
					hi[1] += climb;
					flags |= CollisionFlags.Below;
				}
				if (blocker != null)
				{
					flags |= axis != 1 ? CollisionFlags.Sides : d[axis] < 0f ? CollisionFlags.Below : CollisionFlags.Above;
					if (!hits.Contains(blocker))
					{
						hits.Add(blocker);
						normals.Add(new Vector3(axis == 0 ? -Math.Sign(d[0]) : 0f, axis == 1 ? -Math.Sign(d[1]) : 0f, axis == 2 ? -Math.Sign(d[2]) : 0f));
					}
				}
			}
			transform.position = start + new Vector3(lo[0] - min.x, lo[1] - min.y, lo[2] - min.z);
			collisionFlags = flags;
			isGrounded = (flags & CollisionFlags.Below) != 0;
			Vector3 direction = motion.magnitude > 0f ? motion / motion.magnitude : Vector3.zero;
			for (int i = 0; i < hits.Count; i++)
			{
				ControllerColliderHit hit = new ControllerColliderHit();
				hit.controller = this;
				hit.collider = hits[i];
				hit.normal = normals[i];
				hit.point = transform.position + new Vector3(normals[i].x * -radius, normals[i].y * -(height * 0.5f), normals[i].z * -radius) + center;
				hit.moveDirection = direction;
				gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
			}
			return flags;
		}
	}
}
