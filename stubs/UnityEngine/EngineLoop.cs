// Stand-in for the Unity player loop (engine host): runs frames (Start, FixedUpdate, Update, coroutines, LateUpdate, destruction).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static float FrameStep = 1f / 30f;
		public static bool QuitRequested;

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();

		public static void Step()
		{
			Input.BeginFrame();
			float dt = FrameStep * Time.timeScale;
			if (Time.maximumDeltaTime > 0f && dt > Time.maximumDeltaTime)
			{
				dt = Time.maximumDeltaTime;
			}
			Time.deltaTime = dt;
			Time.time += dt;
			Time.realtimeSinceStartup += FrameStep;
			Time.frameCount++;
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.live && !b.started && !b.destroyed)
				{
					b.started = true;
					b.Call("Start");
				}
			}
			// FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
			// frame on its own fixed time step.
			Each("FixedUpdate");
			Physics.SimulateStep();
			Each("Update");
			ResumeCoroutines(false);
			Each("LateUpdate");
			ResumeCoroutines(true);
			FlushDestroy();
			Input.EndFrame();
		}

		static void Each(string methodName)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.live && b.started && !b.destroyed)
				{
					b.Call(methodName);
				}
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				MonoBehaviour owner = co.owner;
				if (owner.destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
				{
					co.done = true;
				}
				else if (co.Ready(endOfFrame))
				{
					co.Advance();
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void FlushDestroy()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch)
				{
					o.DestroyNow();
				}
			}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
			{
				Step();
			}
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !QuitRequested; i++)
			{
				if (done())
				{
					return true;
				}
				Step();
			}
			return done();
		}

		public static void RunSeconds(float seconds)
		{
			float end = Time.time + seconds;
			int realFrames = (int)Math.Ceiling(seconds / FrameStep);
			for (int i = 0; Time.time < end && !QuitRequested; i++)
			{
				if (Time.timeScale <= 0f && i >= realFrames)
				{
					break;
				}
				Step();
			}
		}

		internal static void Broadcast(string methodName, object arg, bool hasArg)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.live && !b.destroyed)
				{
					if (hasArg)
					{
						b.Call(methodName, arg);
					}
					else
					{
						b.Call(methodName);
					}
				}
			}
		}

		public static void SendApplicationPause(bool paused)
		{
			Broadcast("OnApplicationPause", paused, true);
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.scene.ToArray())
			{
				if (go.transform.parentTransform == null)
				{
					go.DestroyNow();
				}
			}
			foreach (Object o in new List<Object>(Object.all))
			{
				o.DestroyNow();
			}
			Object.all.Clear();
			Resources.ClearCache();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			Time.Reset();
			QuitRequested = false;
		}
	}
}
