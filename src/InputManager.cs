/*
 * Tracks touches and mouse buttons by finger id each time Update is called, raising Down for ids
 * that appear and Up for ids that disappear since the previous call. Each call rebuilds the
 * current map, compares it against the snapshot taken at the end of the previous call, then copies
 * the current map into that snapshot. This is a plain class, so its owner must call Update every
 * frame. Instance creates one shared object on first access.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputManager
{
	private static InputManager instance;
	public event InputEvent Down;
	public event InputEvent Up;

	private Dictionary<int, Touch> currentTouches;
	private Dictionary<int, Touch> previousTouches;

	public InputManager()
	{
		currentTouches = new Dictionary<int, Touch>();
		previousTouches = new Dictionary<int, Touch>();

		Input.multiTouchEnabled = true;
	}

	public static InputManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new InputManager();
			}

			return instance;
		}
	}

	public void Update()
	{
		currentTouches.Clear();

		foreach (var touch in Input.touches)
		{
			currentTouches.Add(touch.fingerId, new Touch(touch.position, touch.fingerId));
		}

		// Mouse buttons reuse indices 0 and 1, so a touch with fingerId 0 or 1 held together with
		// that button shares one entry, which takes the mouse position.
		if (Input.GetMouseButton(0))
		{
			currentTouches[0] = new Touch(new Vector2(Input.mousePosition.x, Input.mousePosition.y), 0);
		}

		if (Input.GetMouseButton(1))
		{
			currentTouches[1] = new Touch(new Vector2(Input.mousePosition.x, Input.mousePosition.y), 1);
		}

		if (Down != null)
		{
			foreach (var currentTouch in currentTouches.Values)
			{
				if (!previousTouches.ContainsKey(currentTouch.Index))
				{
					Down(this, currentTouch.Index, currentTouch.Position);
				}
			}
		}

		if (Up != null)
		{
			foreach (var previousTouch in previousTouches.Values)
			{
				if (!currentTouches.ContainsKey(previousTouch.Index))
				{
					Up(this, previousTouch.Index, previousTouch.Position);
				}
			}
		}

		previousTouches.Clear();

		foreach(var touch in currentTouches)
		{
			previousTouches.Add(touch.Key, touch.Value.Clone());
		}
	}

	public Vector2 GetPosition(int index)
	{
		Touch touch;

		// Inside an Up handler the id is already missing from the current map, so the lookup falls
		// back to the previous map and returns the last known position. An unknown id returns
		// Vector2.zero.
		if (currentTouches.TryGetValue(index, out touch) ||
			previousTouches.TryGetValue(index, out touch))
		{
			return touch.Position;
		}

		return Vector2.zero;
	}

	private class Touch
	{
		public Vector2 Position;
		public int Index;

		public Touch(Vector2 position, int index)
		{
			Position = position;
			Index = index;
		}

		public Touch Clone()
		{
			return new Touch(Position, Index);
		}
	}

	public delegate void InputEvent(InputManager input, int index, Vector2 position);
}
