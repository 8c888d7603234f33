// Stand-in for UnityEngine.GameObject (engine API): components, activation, layer/tag, messages by method name, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static bool creatingAsset;

		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool selfActive = true;
		Transform tr;

		public int layer;
		public string tag = "Untagged";
		public bool isStatic;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			isAsset = creatingAsset;
			if (!isAsset)
			{
				scene.Add(this);
			}
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return tr; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public bool activeSelf
		{
			get { return selfActive; }
		}

		internal bool activeIgnoringAsset
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTransform)
				{
					if (!t.go.selfActive)
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool activeInHierarchy
		{
			get { return !isAsset && !destroyed && activeIgnoringAsset; }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
			{
				return;
			}
			selfActive = value;
			SyncTree();
		}

		internal void SetActiveSilently(bool value)
		{
			selfActive = value;
		}

		public void SetActiveRecursively(bool state)
		{
			SetSelfRecursive(tr, state);
			SyncTree();
		}

		static void SetSelfRecursive(Transform t, bool state)
		{
			t.go.selfActive = state;
			foreach (Transform c in t.children.ToArray())
			{
				SetSelfRecursive(c, state);
			}
		}

		internal void SyncTree()
		{
			if (destroyed)
			{
				return;
			}
			bool act = activeInHierarchy;
			foreach (Component c in components.ToArray())
			{
				if (!c.destroyed && c.go == this)
				{
					c.SyncState(act);
				}
			}
			foreach (Transform child in tr.children.ToArray())
			{
				child.go.SyncTree();
			}
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (need != null && !need.IsAbstract && GetComponent(need) == null)
					{
						AddComponent(need);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			c.SyncState(activeInHierarchy);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		internal void Collect(Type type, bool includeInactive, bool firstOnly, List<Component> into)
		{
			if (!includeInactive && !activeIgnoringAsset)
			{
				return;
			}
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					into.Add(c);
					if (firstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in tr.children)
			{
				child.go.Collect(type, includeInactive, firstOnly, into);
				if (firstOnly && into.Count > 0)
				{
					return;
				}
			}
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(type, includeInactive, false, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, false, true, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMessage(Type type, string methodName)
		{
			var key = (type, methodName);
			MethodInfo found;
			if (messageCache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName && m.GetParameters().Length <= 1)
					{
						found = m;
						break;
					}
				}
			}
			messageCache[key] = found;
			return found;
		}

		internal static object CallMethod(object target, MethodInfo m, object value, bool passValue)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[ps.Length];
			if (ps.Length == 1)
			{
				if (passValue && value != null)
				{
					args[0] = value;
				}
				else if (ps[0].ParameterType.IsValueType)
				{
					args[0] = Activator.CreateInstance(ps[0].ParameterType);
				}
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return null;
			}
		}

		internal bool Deliver(string methodName, object value, bool passValue)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed)
				{
					continue;
				}
				MethodInfo m = FindMessage(c.GetType(), methodName);
				if (m != null)
				{
					any = true;
					CallMethod(c, m, value, passValue);
				}
			}
			return any;
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			if (!Deliver(methodName, value, true) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public static GameObject Find(string name)
		{
			// Trimming the leading slash means "/Name" finds a child as well as a root object
			// here. Unity only returns an object with no parent for that form.
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in scene.ToArray())
			{
				if (!go.activeInHierarchy || go.name != first || (slash >= 0 && go.tr.parentTransform != null))
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform t = go.tr.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// Every primitive type gets the same MeshRenderer and BoxCollider here. Unity also
			// adds a MeshFilter and picks a collider that fits the shape, such as a SphereCollider
			// for a sphere.
			go.AddComponent(typeof(MeshRenderer));
			go.AddComponent(typeof(BoxCollider));
			return go;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
			{
				return;
			}
			foreach (Transform child in tr.children.ToArray())
			{
				child.go.DestroyNow();
			}
			foreach (Component c in components.ToArray())
			{
				if (!(c is Transform))
				{
					c.DestroyNow();
				}
			}
			tr.DetachFromParent();
			scene.Remove(this);
			tr.destroyed = true;
			all.Remove(tr);
			base.DestroyNow();
		}
	}
}
