// Stand-in for UnityEngine.Input (engine API): keys, mouse and touches, fed one frame at a time by PressKey/Touch/SetMouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> oneFrame = new HashSet<KeyCode>();
		static readonly List<KeyCode> queuedPresses = new List<KeyCode>();
		static readonly List<Vector2> queuedTouches = new List<Vector2>();
		static List<Touch> current = new List<Touch>();
		static Vector3? queuedMouse;
		static int nextFingerId;

		public static Vector3 mousePosition;
		/// <summary>
		/// Never read in this stub, so setting it false changes nothing; in Unity, false makes only
		/// one touch tracked.
		/// </summary>
		public static bool multiTouchEnabled = true;

		public static void PressKey(KeyCode key)
		{
			queuedPresses.Add(key);
		}

		public static void SetMouse(Vector3 position)
		{
			queuedMouse = position;
		}

		public static void Touch(Vector2 position)
		{
			queuedTouches.Add(position);
		}

		public static void BeginFrame()
		{
			down.Clear();
			foreach (KeyCode k in oneFrame)
			{
				Release(k);
			}
			oneFrame.Clear();
			List<Touch> next = new List<Touch>();
			// A touch here lasts two frames, Began in the frame after Touch is called and Ended in
			// the next, then it is dropped; Unity keeps a touch in Moved or Stationary while the
			// finger stays down.
			foreach (Touch t in current)
			{
				if (t.phase == TouchPhase.Began)
				{
					Touch ended = t;
					ended.phase = TouchPhase.Ended;
					next.Add(ended);
				}
			}
			if (queuedMouse.HasValue)
			{
				mousePosition = queuedMouse.Value;
				queuedMouse = null;
			}
			foreach (Vector2 p in queuedTouches)
			{
				Touch t = new Touch();
				t.fingerId = nextFingerId++;
				t.position = p;
				t.phase = TouchPhase.Began;
				next.Add(t);
				mousePosition = new Vector3(p.x, p.y, 0f);
				Press(KeyCode.Mouse0);
				oneFrame.Add(KeyCode.Mouse0);
			}
			queuedTouches.Clear();
			if (next.Count == 0)
			{
				nextFingerId = 0;
			}
			current = next;
			foreach (KeyCode k in queuedPresses)
			{
				Press(k);
				oneFrame.Add(k);
			}
			queuedPresses.Clear();
		}

		public static void EndFrame()
		{
			down.Clear();
		}

		static void Press(KeyCode k)
		{
			if (held.Add(k))
			{
				down.Add(k);
			}
		}

		static void Release(KeyCode k)
		{
			held.Remove(k);
		}

		static KeyCode Parse(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.StartsWith("joystick button "))
			{
				return (KeyCode)(330 + int.Parse(n.Substring(16)));
			}
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
			{
				return (KeyCode)n[0];
			}
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.Return;
			}
			KeyCode k;
			if (Enum.TryParse(n.Replace(" ", ""), true, out k))
			{
				return k;
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKeyDown(string name)
		{
			return down.Contains(Parse(name));
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return down.Contains(KeyCode.Mouse0 + button);
		}

		public static bool anyKeyDown
		{
			get { return down.Count > 0; }
		}

		public static int touchCount
		{
			get { return current.Count; }
		}

		public static Touch[] touches
		{
			get { return current.ToArray(); }
		}

		public static Touch GetTouch(int index)
		{
			return current[index];
		}
	}
}
