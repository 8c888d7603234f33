using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fibers
{
	/// <summary>
	/// A coroutine runner. Each Step resumes the innermost enumerator of the stack; a yielded
	/// IEnumerator runs to its end before the one that yielded it resumes, in the same Step. null
	/// (or any other object) pauses until the next Step; OnExit registers a handler run when that
	/// enumerator ends or the fiber is terminated; Wait pauses for seconds of game time; Goto
	/// replaces the current enumerator. Update-bucket fibers are stepped once a frame.
	/// </summary>
	public class Fiber
	{
		public delegate void OnExitHandler();

		public class OnExit
		{
			public readonly OnExitHandler Handler;

			public OnExit(OnExitHandler handler)
			{
				Handler = handler;
			}
		}

		public class Wait
		{
			public readonly float Seconds;

			public Wait(float seconds)
			{
				Seconds = seconds;
			}
		}

		public class Goto
		{
			public readonly IEnumerator Target;

			public Goto(IEnumerator target)
			{
				Target = target;
			}
		}

		private class Frame
		{
			public IEnumerator Enumerator;
			public List<OnExitHandler> Handlers;
		}

		private readonly List<Frame> stack = new List<Frame>();
		private int generation;
		internal FiberBucket Bucket;
		internal bool Registered;

		public Fiber(FiberBucket bucket = FiberBucket.Update)
		{
			Bucket = bucket;
		}

		public Fiber(IEnumerator enumerator, FiberBucket bucket = FiberBucket.Update)
			: this(bucket)
		{
			Push(enumerator);
		}

		public bool IsTerminated
		{
			get { return stack.Count == 0; }
		}

		public void Start(IEnumerator enumerator)
		{
			Terminate();
			Push(enumerator);
		}

		public void Push(IEnumerator enumerator)
		{
			stack.Add(new Frame { Enumerator = enumerator });
			if (Bucket == FiberBucket.Update)
			{
				FiberUpdater.Register(this);
			}
		}

		public bool Step()
		{
			int startGeneration = generation;
			while (stack.Count > 0)
			{
				Frame top = stack[stack.Count - 1];
				bool moved = top.Enumerator.MoveNext();
				if (startGeneration != generation || stack.Count == 0 || stack[stack.Count - 1] != top)
				{
					return stack.Count > 0;
				}
				if (!moved)
				{
					stack.RemoveAt(stack.Count - 1);
					RunHandlers(top);
					continue;
				}
				object current = top.Enumerator.Current;
				if (current is OnExit)
				{
					if (top.Handlers == null)
					{
						top.Handlers = new List<OnExitHandler>();
					}
					top.Handlers.Add(((OnExit)current).Handler);
				}
				else if (current is IEnumerator)
				{
					stack.Add(new Frame { Enumerator = (IEnumerator)current });
				}
				else if (current is Wait)
				{
					stack.Add(new Frame { Enumerator = WaitUntil(Time.time + ((Wait)current).Seconds) });
				}
				else if (current is Goto)
				{
					stack.RemoveAt(stack.Count - 1);
					RunHandlers(top);
					if (startGeneration != generation)
					{
						return stack.Count > 0;
					}
					stack.Add(new Frame { Enumerator = ((Goto)current).Target });
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public void Terminate()
		{
			generation++;
			Frame[] frames = stack.ToArray();
			stack.Clear();
			for (int i = frames.Length - 1; i >= 0; i--)
			{
				RunHandlers(frames[i]);
			}
		}

		private static void RunHandlers(Frame frame)
		{
			if (frame.Handlers == null)
			{
				return;
			}
			for (int i = frame.Handlers.Count - 1; i >= 0; i--)
			{
				frame.Handlers[i]();
			}
		}

		private static IEnumerator WaitUntil(float endTime)
		{
			while (Time.time < endTime)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Lives on a hidden GameObject made on first use; its Update steps every running Update-bucket
	/// fiber once a frame. A fiber that throws is logged and terminated, as Unity ends a coroutine.
	/// If the object is gone (the engine was reset), a new one starts with no fibers.
	/// </summary>
	internal class FiberUpdater : MonoBehaviour
	{
		private static FiberUpdater instance;
		private static readonly List<Fiber> fibers = new List<Fiber>();
		private static readonly List<Fiber> stepping = new List<Fiber>();

		public static void Register(Fiber fiber)
		{
			if (instance == null)
			{
				foreach (Fiber old in fibers)
				{
					old.Registered = false;
				}
				fibers.Clear();
				GameObject go = new GameObject("FiberUpdater");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FiberUpdater>();
			}
			if (!fiber.Registered)
			{
				fiber.Registered = true;
				fibers.Add(fiber);
			}
		}

		private void Update()
		{
			stepping.Clear();
			stepping.AddRange(fibers);
			for (int i = 0; i < stepping.Count; i++)
			{
				Fiber fiber = stepping[i];
				if (fiber.IsTerminated || fiber.Bucket != FiberBucket.Update)
				{
					continue;
				}
				try
				{
					fiber.Step();
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					fiber.Terminate();
				}
			}
			for (int i = fibers.Count - 1; i >= 0; i--)
			{
				if (fibers[i].IsTerminated || fibers[i].Bucket != FiberBucket.Update)
				{
					fibers[i].Registered = false;
					fibers.RemoveAt(i);
				}
			}
		}
	}
}
