// Stand-in for UnityEngine.Physics (engine API): ray, line and sphere casts over collider boxes, layer ignores, trigger events.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static readonly bool[] ignoredLayers = new bool[32 * 32];
		static readonly Dictionary<long, Collider[]> touching = new Dictionary<long, Collider[]>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			// Unlike Unity, which rejects layers outside 0 to 31, this stub has no range check:
			// layers 0 and 40 first set slot 40, which is the (1, 8) pair, then throw on slot
			// 1280, which is past the 1024 entries.
			ignoredLayers[layer1 * 32 + layer2] = ignore;
			ignoredLayers[layer2 * 32 + layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return ignoredLayers[layer1 * 32 + layer2];
		}

		internal static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c != null && c.enabled && c.gameObject.activeInHierarchy)
				{
					list.Add(c);
				}
			}
			return list;
		}

		internal static bool Related(Transform a, Transform b)
		{
			for (Transform t = a; t != null; t = t.parent)
			{
				if (t == b)
				{
					return true;
				}
			}
			for (Transform t = b; t != null; t = t.parent)
			{
				if (t == a)
				{
					return true;
				}
			}
			return false;
		}

		static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit nearest)
		{
			nearest = new RaycastHit();
			bool found = false;
			float dirLength = direction.magnitude;
			if (dirLength < 1e-12f)
			{
				return false;
			}
			Vector3 dir = direction / dirLength;
			Vector3 grow = new Vector3(radius, radius, radius);
			foreach (Collider c in LiveColliders())
			{
				if (((1 << c.gameObject.layer) & layerMask) == 0)
				{
					continue;
				}
				Vector3 min, max;
				// Every collider counts as its world axis-aligned box, whatever its shape, and a
				// sphere cast grows that box by the radius; Unity tests the real shape.
				c.GetWorldBox(out min, out max);
				float distance;
				Vector3 normal;
				if (!RayBox(origin, dir, min - grow, max + grow, out distance, out normal) || distance > maxDistance)
				{
					continue;
				}
				RaycastHit hit = new RaycastHit();
				hit.collider = c;
				hit.distance = distance;
				hit.normal = normal;
				hit.point = origin + dir * distance - normal * radius;
				if (!found || distance < nearest.distance)
				{
					nearest = hit;
					found = true;
				}
			}
			return found;
		}

		static float Axis(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			float tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			int enterAxis = -1;
			float enterSign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(min, i), hi = Axis(max, i);
				if (System.Math.Abs(d) < 1e-12f)
				{
					if (o < lo || o > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d;
				float t2 = (hi - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
					sign = 1f;
				}
				if (t1 > tEnter)
				{
					tEnter = t1;
					enterAxis = i;
					enterSign = sign;
				}
				if (t2 < tExit)
				{
					tExit = t2;
				}
			}
			if (enterAxis < 0 || tEnter > tExit || tEnter < 0f)
			{
				return false;
			}
			distance = tEnter;
			normal = new Vector3(enterAxis == 0 ? enterSign : 0f, enterAxis == 1 ? enterSign : 0f, enterAxis == 2 ? enterSign : 0f);
			return true;
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return Cast(start, d, 0f, d.magnitude, layerMask, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out hitInfo);
		}

		static long PairKey(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) ^ (y & 0xffffffffL) : (y << 32) ^ (x & 0xffffffffL);
		}

		public static void SimulateStep()
		{
			List<Collider> live = LiveColliders();
			int n = live.Count;
			Vector3[] mins = new Vector3[n], maxs = new Vector3[n];
			bool[] moving = new bool[n];
			for (int i = 0; i < n; i++)
			{
				live[i].GetWorldBox(out mins[i], out maxs[i]);
				// Only a CharacterController on the collider or an ancestor makes a pair eligible;
				// Unity also accepts a Rigidbody.
				for (Transform t = live[i].transform; t != null && !moving[i]; t = t.parent)
				{
					moving[i] = t.GetComponent<CharacterController>() != null;
				}
			}
			HashSet<long> now = new HashSet<long>();
			List<Collider[]> entered = new List<Collider[]>();
			List<Collider[]> stayed = new List<Collider[]>();
			for (int i = 0; i < n; i++)
			{
				for (int j = i + 1; j < n; j++)
				{
					Collider a = live[i], b = live[j];
					// Solid pairs are skipped, so no OnCollision messages are ever sent, unlike
					// Unity.
					if (!a.isTrigger && !b.isTrigger)
					{
						continue;
					}
					if (!moving[i] && !moving[j])
					{
						continue;
					}
					if (!Overlap(mins[i], maxs[i], mins[j], maxs[j]) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || Related(a.transform, b.transform))
					{
						continue;
					}
					long key = PairKey(a, b);
					now.Add(key);
					Collider[] pair = new Collider[] { a, b };
					if (touching.ContainsKey(key))
					{
						stayed.Add(pair);
					}
					else
					{
						touching[key] = pair;
						entered.Add(pair);
					}
				}
			}
			List<Collider[]> exited = new List<Collider[]>();
			foreach (KeyValuePair<long, Collider[]> kv in new List<KeyValuePair<long, Collider[]>>(touching))
			{
				if (now.Contains(kv.Key))
				{
					continue;
				}
				touching.Remove(kv.Key);
				if (live.Contains(kv.Value[0]) && live.Contains(kv.Value[1]))
				{
					exited.Add(kv.Value);
				}
			}
			Send(entered, "OnTriggerEnter");
			Send(stayed, "OnTriggerStay");
			Send(exited, "OnTriggerExit");
		}

		static void Send(List<Collider[]> pairs, string message)
		{
			foreach (Collider[] pair in pairs)
			{
				if (pair[0] != null && pair[1] != null)
				{
					pair[0].gameObject.SendMessage(message, pair[1], SendMessageOptions.DontRequireReceiver);
				}
				if (pair[0] != null && pair[1] != null)
				{
					pair[1].gameObject.SendMessage(message, pair[0], SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static bool Overlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
		{
			return minA.x < maxB.x && maxA.x > minB.x && minA.y < maxB.y && maxA.y > minB.y && minA.z < maxB.z && maxA.z > minB.z;
		}
	}
}
