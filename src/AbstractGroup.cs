/*
 * Base component for one group of selectable transforms in controller-driven menu navigation.
 * Subclasses fill activeSelectables in Refresh and move through it in MoveSelected. EnterGroup
 * records the screen point the navigation came from, marks the group entered and refreshes it. It
 * then picks a first selection according to behaviorOnEnter and returns that selection's screen
 * position. CurrentCamera has a protected setter, so a subclass has to assign it before any
 * screen-space query runs.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AbstractGroup : MonoBehaviour
{
	public Transform[] selectionRoots;
	
	public AbstractGroup[] leftGroups;
	public AbstractGroup[] rightGroups;
	public AbstractGroup[] upGroups;
	public AbstractGroup[] downGroups;

	public enum BehaviorOnEnter
	{
		GO_TO_FIRST,
		GO_TO_PREVIOUS,
		GO_TO_CLOSEST,
		GO_TO_CUSTOM,
	}

	public BehaviorOnEnter behaviorOnEnter = BehaviorOnEnter.GO_TO_CLOSEST;
	
	public Transform prioritySelectable;
	
	protected List<Transform> activeSelectables = new List<Transform>();

	public bool HasActiveSelectables
	{
		get { return activeSelectables.Count > 0; }
	}

	protected Vector2 entryPoint;
	
	/// <summary>
	/// Set after entry to LastSelected's position in activeSelectables, or -1 when nothing is
	/// selected or the selection is no longer in the list.
	/// </summary>
	protected int buttonIndex;
	
	private Transform lastSelected;
	public Transform LastSelected
	{
		get
		{
			return lastSelected;
		}
		// Null assignments are ignored, so a failed pick keeps the previous selection;
		// OnSelectedChanged fires for every non-null assignment, even one that repeats the current
		// value.
		protected set
		{
			if (value != null)
			{
				var previousNode = this.lastSelected;
				this.lastSelected = value;
				OnSelectedChanged(previousNode, this.lastSelected);
			}
		}
	}
	
	public Vector3 CenterPosition
	{
		get
		{
			Vector3 center = Vector3.zero;
			foreach (Transform selectable in activeSelectables)
			{
				center += selectable.position;
			}
			center /= activeSelectables.Count;
			return center;
		}
	}
	
	public Camera CurrentCamera { get; protected set; }

	private bool isInGroup;
	public bool IsInGroup
	{
		get
		{
			return isInGroup;
		}
		// The hook fires only when the flag is set to false, once per such assignment; setting it
		// to true, as EnterGroup does, raises nothing.
		protected set
		{
			isInGroup = value;
			
			if (isInGroup == false)
			{
				OnIsInGroupChanged();
			}
		}
	}

	public Vector2 LastSelectedCoords
	{
		get
		{
			if (LastSelected == null)
			{
				return Vector2.zero;
			}
			else
			{
				Vector3 screenPosition = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
				return new Vector2(screenPosition.x, screenPosition.y);
			}
		}
	}
	
	public abstract Vector2 MoveSelected(ControllerInputManager.Direction direction);

	public virtual Vector2 EnterGroup(Vector2 screenOrigin)
	{
		// First lets guess what button we should select...
		entryPoint = screenOrigin;
		IsInGroup = true;
		// Refresh runs before the entry behaviour so the choice is made over the current candidate
		// list.
		Refresh();
		
		// Can be overwritten behaviors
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

		buttonIndex = activeSelectables.IndexOf(LastSelected);

		if (LastSelected != null)
		{
			Vector3 screenPosition = CurrentCamera.WorldToScreenPoint(LastSelected.transform.position);
			return new Vector2(screenPosition.x, screenPosition.y);
		}
		else
		{
			return Vector2.zero;
		}
		
	}
	
	public abstract void ViewChanged();

	public abstract void Refresh();

	protected virtual void OnSelectedChanged(Transform previous, Transform current)
	{
	}
	
	protected virtual void OnIsInGroupChanged()
	{
		
	}
	
	protected void GoToFirst()
	{
		if (activeSelectables.Count == 0)
		{
			return;
		}
		
		LastSelected = activeSelectables[0];		
	}
	
	/// <summary>
	/// Squared distance keeps the same ordering as true distance without a square root; an empty
	/// list leaves closestButton null, which the setter ignores.
	/// </summary>
	protected void GoToClosest()
	{
		Transform closestButton = null;
		float closestDistance = float.MaxValue;
		// Find closest button
		foreach (Transform selectable in activeSelectables)
		{
			Vector3 screenPosition = CurrentCamera.WorldToScreenPoint(selectable.position);
			Vector2 iconPosition = new Vector2(screenPosition.x, screenPosition.y);
			float iconDistance = (entryPoint - iconPosition).sqrMagnitude;
			
			if (iconDistance < closestDistance)
			{
				closestButton = selectable;
				closestDistance = iconDistance;
			}
		}
		
		LastSelected = closestButton;
	}
	
	/// <summary>
	/// A selection that already exists is kept as it is, with no check that it is still in
	/// activeSelectables; in that case buttonIndex becomes -1.
	/// </summary>
	protected void GoToPrevious()
	{
		if (LastSelected == null)
		{
			GoToFirst();
		}
	}
	
	protected virtual void GoToCustom()
	{
		
	}
	
	protected bool IsOnScreen(Transform transform)
	{
		if (CurrentCamera == null)
		{
			return false;
		}
		
		Vector3 screenPosition = CurrentCamera.WorldToScreenPoint(transform.position);
		if (screenPosition.x < 0 || screenPosition.y < 0 || screenPosition.x >= Screen.width || screenPosition.y >= Screen.height)
		{
			return false;
		}
		return true;
	}
}
