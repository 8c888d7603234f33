// Stand-in for UnityEngine.Object (engine API): names, instance ids, destruction, null-when-destroyed, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId;
		internal static readonly HashSet<Object> all = new HashSet<Object>();

		readonly int instanceId;
		string objectName = "";
		internal bool destroyed;
		internal bool destroyPending;

		public Object()
		{
			instanceId = ++nextInstanceId;
			all.Add(this);
		}

		internal static int LastInstanceId
		{
			get { return nextInstanceId; }
		}

		public virtual string name
		{
			// Still returns the name after destruction; Unity throws MissingReferenceException for
			// a destroyed object.
			get { return objectName; }
			set { objectName = value; }
		}

		public virtual HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return destroyed;
			}
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
			all.Remove(this);
		}

		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.destroyPending)
			{
				return;
			}
			obj.destroyPending = true;
			EngineLoop.pendingDestroy.Add(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
			{
				obj.DestroyNow();
			}
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// The flag is ignored, so assets are destroyed as well; Unity refuses to destroy an
			// asset unless it is true.
			DestroyImmediate(obj);
		}

		/// <summary>
		/// Empty here, so the target gets no protection; Unity moves its root GameObject into a
		/// scene that survives scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, position, rotation);
		}

		static List<Object> FindLive(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.scene.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						found.Add(c);
					}
				}
			}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				foreach (Object o in all)
				{
					if (type.IsInstanceOfType(o) && !(o is Component) && !(o is GameObject))
					{
						found.Add(o);
					}
				}
			}
			return found;
		}

		internal static Object[] ToTypedArray(List<Object> list, Type type)
		{
			Array a = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				a.SetValue(list[i], i);
			}
			return (Object[])a;
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = FindLive(type);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return ToTypedArray(FindLive(type), type);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindLive(typeof(T)).ConvertAll(o => (T)o).ToArray();
		}
	}
}
