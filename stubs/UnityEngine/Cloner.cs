// Stand-in for Unity's object cloning (engine internals behind Object.Instantiate): deep copy of serialized state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (fieldCache.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool marked = f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), false);
					if (marked && !f.IsInitOnly && IsSerializable(f.FieldType))
					{
						list.Add(f);
					}
				}
			}
			result = list.ToArray();
			fieldCache[type] = result;
			return result;
		}

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(t.GetGenericArguments()[0]);
			}
			if (t.Namespace == "UnityEngine")
			{
				return !t.IsInterface;
			}
			return t.Assembly != typeof(object).Assembly && t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
		}

		internal static bool IsPlain(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && t.Namespace != "UnityEngine" && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
		}

		internal static object NewInstance(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			ConstructorInfo best = null;
			foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (best == null || c.GetParameters().Length < best.GetParameters().Length)
				{
					best = c;
				}
			}
			if (best == null)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
			ParameterInfo[] ps = best.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type p = ps[i].ParameterType;
				args[i] = p == typeof(int) ? 1 : p.IsValueType ? Activator.CreateInstance(p) : null;
			}
			return best.Invoke(args);
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			Component sourceComponent = original as Component;
			if (source == null && sourceComponent == null)
			{
				Object copy = (Object)NewInstance(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			if (source == null)
			{
				source = sourceComponent.gameObject;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> pairs = new List<Component>();
			bool wasAsset = GameObject.creatingAsset;
			GameObject.creatingAsset = false;
			GameObject root;
			try
			{
				root = CopyTree(source, null, map, pairs);
			}
			finally
			{
				GameObject.creatingAsset = wasAsset;
			}
			foreach (Component c in pairs)
			{
				Component copy = (Component)map[c];
				CopyFields(c, copy, map, 0);
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)copy).enabled = b.enabled;
				}
			}
			root.name = source.name + "(Clone)";
			if (position.HasValue)
			{
				root.transform.localPosition = position.Value;
				root.transform.localRotation = rotation.Value;
			}
			root.SyncTree();
			return sourceComponent != null ? map[sourceComponent] : root;
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.SetActiveSilently(source.activeSelf);
			go.layer = source.layer;
			go.tag = source.tag;
			go.isStatic = source.isStatic;
			go.hideFlags = source.hideFlags;
			Transform st = source.transform;
			Transform t = go.transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
			}
			map[source] = go;
			map[st] = t;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component copy = (Component)NewInstance(c.GetType());
				copy.go = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add(c);
			}
			foreach (Transform child in st.children)
			{
				CopyTree(child.gameObject, t, map, pairs);
			}
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Namespace == "UnityEngine" || depth > 10)
			{
				return value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth + 1));
				}
				return copy;
			}
			object plain = NewInstance(t);
			CopyFields(value, plain, map, depth + 1);
			return plain;
		}
	}
}
