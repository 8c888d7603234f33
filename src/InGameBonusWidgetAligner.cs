/*
 * Stacks bonus widgets vertically downward from startPosition in the order they started animating.
 * Awake points each widget's moveOffCurve at scoreCenterPivot, subscribes to OnShown and
 * initializes the widget. Each frame, Update adds widgets that have begun animating to the end of
 * the stack and drops widgets that have finished. It then lerps every stacked widget toward its
 * slot, so the widgets below a removed one slide up to close the gap.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameBonusWidgetAligner : MonoBehaviour
{
    public InGameBonusWidget[] widgets;
    public Transform startPosition;
    public Transform scoreCenterPivot;
    private List<InGameBonusWidget> activeWidgets;
	
    private void Awake()
    {
        this.activeWidgets = new List<InGameBonusWidget>();
		
        foreach (var widget in this.widgets)
        {
            widget.moveOffCurve = this.scoreCenterPivot;
            widget.OnShown += HandleItemOnShown;
            // Initialize runs before any Update, so the fiber that IsAnimating reads already
            // exists.
            widget.Initialize();
        }
    }

    private void HandleItemOnShown(InGameBonusWidget widget)
    {         
    }

    private void Update()
    {
        // find active widgets
        for (int i = 0; i < this.widgets.Length; i++)
        {           
            var item = this.widgets[i];
			
            if (item.IsAnimating == false)
            {
                if (this.activeWidgets.Contains(item))
                {
                    this.activeWidgets.Remove(item);
                }	
            }
            else
            {
                if (this.activeWidgets.Contains(item) == false)
                {					
                    // A newly active widget snaps straight to the slot below the current stack
                    // instead of gliding in.
                    item.transform.position = this.GetTargetPosition(this.activeWidgets.Count);
                    this.activeWidgets.Add(item);
                }
            }            
        }		
        
        // align active widgets
        for (int i = 0; i < this.activeWidgets.Count; i++)
        {
            var item = this.activeWidgets[i];
            item.transform.position = Vector3.Lerp(item.transform.position, this.GetTargetPosition(i), Time.deltaTime * 6f);
        }
    }

    private Vector3 GetTargetPosition(int index)
    {
        Vector3 pos = this.startPosition.position;
        // Sums the heights of the widgets above the slot. For example, index 2 with heights 40 and
        // 30 gives startPosition minus 70 in y. Min keeps an index past the list end from reading
        // out of range.
        for (int i = 0; i < Mathf.Min(index, this.activeWidgets.Count); i++)
        {
            pos += new Vector3(0, -this.activeWidgets[i].container.size.y, 0);
        }
        return pos;
    }	
}
