// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame and AsyncOperation (engine API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always done with progress 1 in this stub, unlike Unity, which reports the operation's
		/// real progress.
		/// </summary>
		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float resumeAt;
		int lastFrame = -1;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool waitsForEndOfFrame
		{
			get { return waitingOn is WaitForEndOfFrame; }
		}

		internal bool Ready(bool endOfFrame)
		{
			if (done)
			{
				return false;
			}
			if (endOfFrame)
			{
				return waitsForEndOfFrame;
			}
			if (waitsForEndOfFrame || lastFrame == Time.frameCount)
			{
				return false;
			}
			if (waitingOn is WaitForSeconds)
			{
				return Time.time >= resumeAt;
			}
			Coroutine other = waitingOn as Coroutine;
			if (other != null)
			{
				return other.done;
			}
			if (waitingOn != null)
			{
				// Any yielded object with a bool isDone is polled here; Unity resumes after one
				// frame for types it does not recognise.
				PropertyInfo p = waitingOn.GetType().GetProperty("isDone");
				if (p != null && p.PropertyType == typeof(bool))
				{
					return (bool)p.GetValue(waitingOn, null);
				}
			}
			return true;
		}

		internal void Advance()
		{
			lastFrame = Time.frameCount;
			waitingOn = null;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					done = true;
					return;
				}
				if (!moved)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = current;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					resumeAt = Time.time + wait.seconds;
				}
				return;
			}
		}
	}
}
