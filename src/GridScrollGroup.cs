/*
 * Navigates a grid of cells, chosen by component type names, with a controller and scrolls a panel
 * so the selected cell comes into view. Awake resolves the type names once. Refresh gathers active
 * cells of those types, sorts them into row-major screen order and realigns buttonIndex.
 * MoveSelected turns buttonIndex into column and row, steps one cell, and either selects that cell
 * or leaves the group. Each selection change restarts scrollFiber, which eases the scroll over 0.3
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GridScrollGroup : AbstractGroup
{
	public int columnsCount = 1;
	public string[] cellClasses;
	
	private Fibers.Fiber scrollFiber;
	private UIScrollableHorizontalPanelBase scrollPanel;


	private List<Type> types;


	private void Awake()
	{
		types = new List<Type>();

		// Names that Type.GetType cannot resolve are skipped, so such an entry contributes no
		// cells.
		foreach (string s in cellClasses)
		{
			Type t = Type.GetType(s);

			if (t == null)
			{
				continue;
			}

			types.Add(t);
		}
	}

	public override Vector2 MoveSelected(ControllerInputManager.Direction direction)
	{
		// Row-major layout: with 3 columns, index 7 is column 1, row 2; RIGHT makes column 2 and
		// index 8.
		int i = buttonIndex % columnsCount;
		int j = buttonIndex / columnsCount;

		switch (direction)
		{
			case ControllerInputManager.Direction.UP:
				j -= 1;
				break;
			case ControllerInputManager.Direction.DOWN:
				j += 1;
				break;
			case ControllerInputManager.Direction.LEFT:
				i -= 1;
				break;
			case ControllerInputManager.Direction.RIGHT:
				i += 1;
				break;
		}

		// A target cell past the end of the list leaves the group; a partly filled last row can be
		// entered where it has cells.
		if (i < 0 || i >= columnsCount || j < 0 || j * columnsCount + i >= activeSelectables.Count)
		{
			IsInGroup = false;
			Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
			return new Vector2(pos.x, pos.y);
		}

		buttonIndex = j * columnsCount + i;
				
		LastSelected = activeSelectables[buttonIndex];
		{
			Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
			return new Vector2(pos.x, pos.y);
		}
	}


	public override void ViewChanged()
	{
		IsInGroup = false;
	}

	public override void Refresh()
	{
		UICamera cam = UICamera.FindCameraForLayer(gameObject.layer);
		if (cam != null) CurrentCamera = cam.cachedCamera;

		scrollPanel = null;
		foreach (Transform root in selectionRoots)
		{
			if (scrollPanel == null)
			{
				scrollPanel = root.gameObject.GetComponentInChildren<UIScrollableHorizontalPanelBase>();
			}
		}

		Camera newCam = null;

		activeSelectables.Clear();
		// The outer loop over types groups cells by type here; the sort below sets the final
		// order.
		foreach (Type t in types)
		{
			foreach (Transform root in selectionRoots)
			{
				Component[] possibilities = root.gameObject.GetComponentsInChildren(t, false);
				foreach (Component comp in possibilities)
				{
					if (comp.gameObject.activeInHierarchy)
					{
						activeSelectables.Add(comp.transform);
					}
				}

				if (newCam == null) newCam = root.gameObject.GetComponentInChildren<Camera>();
			}
		}

		if (newCam != null) CurrentCamera = newCam;

		if (activeSelectables.Count == 0)
		{
			LastSelected = null;
			buttonIndex = -1;
		}

		if (LastSelected != null && !activeSelectables.Contains(LastSelected))
		{
			LastSelected = null;
			buttonIndex = -1;
		}

		// sorting
		{
			// Rows go top to bottom, since higher screen y comes first, then left to right within
			// a row; MoveSelected's index arithmetic relies on this order.
			activeSelectables.Sort(delegate(Transform b1, Transform b2)
			{
				Vector3 p1 = CurrentCamera.WorldToScreenPoint(b1.position);
				Vector3 p2 = CurrentCamera.WorldToScreenPoint(b2.position);

				if (!Mathf.Approximately(p1.y, p2.y))
				{
					return (int) (p2.y - p1.y);
				}

				return (int) (p1.x - p2.x);
			});
		}

		if (LastSelected != null) buttonIndex = activeSelectables.IndexOf(LastSelected);
	}

	protected override void OnSelectedChanged(Transform previous, Transform current)
	{
		base.OnSelectedChanged(previous, current);

		if (current != null && scrollPanel != null)
		{
			// Example: ScrollRoot at local y 100 and panel height 200 give a source of 200; a cell
			// at local y -50 in the panel gives -250, so the scroll eases from 200 to 250.
			float sourceHeight = scrollPanel.ScrollRoot.localPosition.y +
			                     scrollPanel.size.y * 0.5f;

			float destHeight = scrollPanel.transform.InverseTransformPoint(current.position).y -
			                   sourceHeight;


			if (scrollFiber != null)
			{
				scrollFiber.Terminate();
			}

			scrollFiber = new Fibers.Fiber(ScrollToPosition(sourceHeight, -destHeight));
		}
	}

	protected override void OnIsInGroupChanged()
	{
		if (scrollFiber != null)
		{
			scrollFiber.Terminate();
		}
	}

	private IEnumerator ScrollToPosition(float sourceHeight, float destHeight)
	{
		float totalTime = 0.3f;
		float currentTime = 0;

		while (currentTime < totalTime)
		{
			if (IsInGroup)
			{
				Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				Vector2 pos2d = new Vector2(pos.x, pos.y);
			}

			// Progress is currentTime/totalTime, advanced by frame time, with one SetScroll per
			// frame.
			float currentScroll = Mathf.Lerp(sourceHeight, destHeight, currentTime / totalTime);
			scrollPanel.SetScroll(new Vector2(0, currentScroll));

			currentTime += Time.deltaTime;

			yield return null;
		}

		if (IsInGroup)
		{
			Vector3 pos = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
			Vector2 pos2d = new Vector2(pos.x, pos.y);
		}
	}
}
