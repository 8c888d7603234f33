/*
 * Drives controller navigation along one row or column of UIButtonSimple buttons and blinks the
 * selected one. Refresh rebuilds and screen-sorts activeSelectables and realigns buttonIndex with
 * LastSelected. MoveSelected then steps along that order, leaving the group at either end or on an
 * off-axis direction. Selection and group callbacks replace the single blinkFiber, which shares
 * the renderers list with BlinkButton.
 */
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class ButtonGroup : AbstractGroup
{
	public GroupType groupType;

	/// <summary>
	/// Renderers of the button now blinking; BlinkButton clears and refills it, and its exit
	/// delegate re-enables whatever it holds.
	/// </summary>
	private List<MeshRenderer> renderers = new List<MeshRenderer>();
	private Fiber blinkFiber;


	#region callbacks

	protected override void OnSelectedChanged(Transform previous, Transform current)
	{
		// Stopping the old fiber before starting a new one matters because both would share the
		// renderers list that BlinkButton clears and refills.
		if (blinkFiber != null)
		{
			blinkFiber.Terminate();
		}

		if (current != null)
		{
			blinkFiber = new Fiber(BlinkButton(current));
		}
	}
	protected override void OnIsInGroupChanged()
	{
		if (blinkFiber != null)
		{
			blinkFiber.Terminate();
		}

		// Re-entering the group resumes blinking on the remembered button; leaving only stops the
		// blink.
		if (IsInGroup && LastSelected != null)
		{
			blinkFiber = new Fiber(BlinkButton(LastSelected));
		}
	}
	#endregion

	/// <summary>
	/// Returns the screen position of the selection after the move. Example: a HORIZONTAL group at
	/// buttonIndex 0 pressed LEFT goes to -1, clamps back to 0 and leaves the group, with
	/// LastSelected still on the first button.
	/// </summary>
	public override Vector2 MoveSelected(ControllerInputManager.Direction direction)
	{		
		if(groupType == GroupType.HORIZONTAL)
		{
			if(direction == ControllerInputManager.Direction.LEFT)
			{
				buttonIndex--;

				if(buttonIndex < 0)
				{
					buttonIndex = 0;
					IsInGroup = false;
				}
				else
				{
					LastSelected = activeSelectables[buttonIndex];
				}

				Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				return new Vector2(pos.x,pos.y);
			}
			else if(direction == ControllerInputManager.Direction.RIGHT)
			{
				buttonIndex++;

				if(buttonIndex >= activeSelectables.Count)
				{
					buttonIndex = activeSelectables.Count-1;
					IsInGroup = false;
				}
				else
				{
					LastSelected = activeSelectables[buttonIndex];
				}

				Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				return new Vector2(pos.x,pos.y);
			}
		}
			
		if(groupType == GroupType.VERTICAL)
		{
			// SortVertical orders by ascending screen y, and screen y grows upward, so DOWN moves
			// to a lower index and UP to a higher one.
			if(direction == ControllerInputManager.Direction.DOWN)
			{
				buttonIndex--;

				if(buttonIndex < 0)
				{
					buttonIndex = 0;
					IsInGroup = false;
				}
				else
				{
					LastSelected = activeSelectables[buttonIndex];
				}

				Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				Debug.DrawRay(CurrentCamera.ScreenToWorldPoint(pos),Vector3.up);

				return new Vector2(pos.x,pos.y);
			}
			else if(direction == ControllerInputManager.Direction.UP)
			{
				buttonIndex++;

				if(buttonIndex >= activeSelectables.Count)
				{
					buttonIndex = activeSelectables.Count-1;
					IsInGroup = false;
				}
				else
				{
					LastSelected = activeSelectables[buttonIndex];
				}

				Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				return new Vector2(pos.x,pos.y);
			}
		}

		// Any direction off the group's axis, and every direction for CUSTOM, leaves the group and
		// reports the current selection's position.
		IsInGroup = false;

		// default
		{
			Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
			return new Vector2(pos.x,pos.y);
		}
	}

	public override void ViewChanged()
	{
		IsInGroup = false;

		if (blinkFiber != null)
		{
			blinkFiber.Terminate();
		}
	}

	public override void Refresh()
	{
		// The UI camera for this layer is only a fallback; the first Camera found under any
		// selection root replaces it below.
		UICamera cam = UICamera.FindCameraForLayer(gameObject.layer);
		if(cam != null) CurrentCamera = cam.cachedCamera;

		Camera newCam = null;

		activeSelectables.Clear();
		foreach(Transform root in selectionRoots)
		{
			if (root == null)
			{
				continue;
			}

			UIButtonSimple[] possibilities = root.gameObject.GetComponentsInChildren<UIButtonSimple>();
			foreach(UIButtonSimple but in possibilities)
			{
				if(but.gameObject.activeInHierarchy && !but.hideIfController)
				{
					activeSelectables.Add(but.transform);
				}
			}

			if(newCam == null) newCam = root.gameObject.GetComponentInChildren<Camera>();
		}
		if(newCam != null) CurrentCamera = newCam;

		if(activeSelectables.Count == 0)
		{
			LastSelected = null;
			buttonIndex = -1;
		}

		// A selection dropped from the rebuilt list is forgotten so the entry behavior can choose
		// again.
		if(LastSelected != null && !activeSelectables.Contains(LastSelected))
		{
			LastSelected = null;
			buttonIndex = -1;
		}

		switch(groupType)
		{
			case GroupType.HORIZONTAL:
				SortHorizontal(activeSelectables);
				break;
			case GroupType.VERTICAL:
				SortVertical(activeSelectables);
				break;
			case GroupType.CUSTOM:
				SortCustom(activeSelectables);
				break;
		}

		// While the group holds focus without a usable selection, behaviorOnEnter picks one from
		// the freshly sorted list.
		if(IsInGroup)
		{
			if(LastSelected == null || !LastSelected.gameObject.activeInHierarchy)
			{
				if (LastSelected != null && !LastSelected.gameObject.activeInHierarchy)
				{
					this.entryPoint = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				}

				switch (behaviorOnEnter)
				{
					case BehaviorOnEnter.GO_TO_CLOSEST:
						GoToClosest();
					break;
					case BehaviorOnEnter.GO_TO_CUSTOM:
						GoToCustom();
					break;
					case BehaviorOnEnter.GO_TO_FIRST:
						GoToFirst();
					break;
					case BehaviorOnEnter.GO_TO_PREVIOUS:
						GoToPrevious();
						break;
				}
			}
		}
			
		// Sorting reorders the list, so the index is looked up again rather than kept.
		if(LastSelected != null)
		{
			buttonIndex = activeSelectables.IndexOf(LastSelected);	
		}
		else
		{
			buttonIndex = 0;
		}
	}


	private void SortHorizontal(List<Transform> buttons)
	{
		buttons.Sort((Transform b1,Transform b2)=>
		{
			Vector3 p1 = CurrentCamera.WorldToScreenPoint(b1.position);
			Vector3 p2 = CurrentCamera.WorldToScreenPoint(b2.position);
			// Ascending screen x, left to right; the float difference is truncated to int, so
			// buttons less than one pixel apart compare equal.
			return (int)(p1.x-p2.x);
		});
	}


	private void SortVertical(List<Transform> buttons)
	{
		buttons.Sort((Transform b1, Transform b2) =>
		{
			Vector3 p1 = CurrentCamera.WorldToScreenPoint(b1.position);
			Vector3 p2 = CurrentCamera.WorldToScreenPoint(b2.position);
			return (int)(p1.y-p2.y);
		});
	}

	/// <summary>
	/// Hook for CUSTOM groups; empty here, which leaves the order GetComponentsInChildren produced.
	/// </summary>
	protected virtual void SortCustom(List<Transform> buttons)
	{}


	private System.Collections.IEnumerator BlinkButton(Transform button)
	{
		renderers.Clear();

		renderers.AddRange(button.gameObject.GetComponents<MeshRenderer>());
		renderers.AddRange(button.GetComponentsInChildren<MeshRenderer>());

		// The delegate turns every collected renderer back on so a button isn't left hidden
		// mid-blink.
		yield return new Fiber.OnExit(delegate()
		{
			foreach (MeshRenderer r in renderers)
			{
				r.enabled = true;
			}
		});

		// Alternates hidden and shown every 0.3 seconds, a 0.6-second cycle, until the fiber is
		// terminated.
		while (true)
		{
			foreach (MeshRenderer r in renderers)
			{
				r.enabled = false;
			}

			yield return new Fiber.Wait(0.3f);

			foreach (MeshRenderer r in renderers)
			{
				r.enabled = true;
			}

			yield return new Fiber.Wait(0.3f);
		}
	}

	public enum GroupType
	{
		HORIZONTAL,
		VERTICAL,
		CUSTOM
	}
}
