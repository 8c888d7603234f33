// Stand-in for UnityEngine.MonoBehaviour (engine API): script life cycle by method name, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> lifeCache = new Dictionary<(Type, string, int), MethodInfo>();

		internal bool awoken;
		internal bool started;
		internal bool live;

		internal static MethodInfo FindLifeMethod(Type type, string methodName, int paramCount)
		{
			var key = (type, methodName, paramCount);
			MethodInfo found;
			if (lifeCache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName && m.GetParameters().Length == paramCount && !m.IsAbstract)
					{
						found = m;
						break;
					}
				}
			}
			lifeCache[key] = found;
			return found;
		}

		internal void Call(string methodName)
		{
			MethodInfo m = FindLifeMethod(GetType(), methodName, 0);
			if (m == null)
			{
				return;
			}
			object result = GameObject.CallMethod(this, m, null, false);
			IEnumerator routine = result as IEnumerator;
			if (routine != null)
			{
				StartCoroutine(routine);
			}
		}

		internal void Call(string methodName, object arg)
		{
			MethodInfo m = FindLifeMethod(GetType(), methodName, 1);
			if (m != null)
			{
				GameObject.CallMethod(this, m, arg, true);
			}
		}

		internal override void SyncState(bool activeInHierarchy)
		{
			if (destroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				if (!awoken)
				{
					awoken = true;
					Call("Awake");
					if (destroyed || go == null)
					{
						return;
					}
				}
				bool want = enabled && go.activeInHierarchy;
				if (want && !live)
				{
					live = true;
					EngineLoop.behaviours.Add(this);
					Call("OnEnable");
				}
				else if (!want && live)
				{
					GoDormant();
				}
			}
			else if (live)
			{
				GoDormant();
				StopAllCoroutines();
			}
			else if (awoken)
			{
				StopAllCoroutines();
			}
		}

		void GoDormant()
		{
			live = false;
			EngineLoop.behaviours.Remove(this);
			Call("OnDisable");
		}

		internal override void DestroyNow()
		{
			if (destroyed)
			{
				return;
			}
			if (live)
			{
				GoDormant();
			}
			StopAllCoroutines();
			if (awoken)
			{
				Call("OnDestroy");
			}
			base.DestroyNow();
		}

		/// <summary>
		/// Starts even when the GameObject is inactive; Unity refuses and logs an error instead.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(co);
			co.Advance();
			return co;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in EngineLoop.coroutines)
			{
				if (co.owner == this)
				{
					co.done = true;
				}
			}
		}
	}
}
