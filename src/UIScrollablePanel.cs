/*
 * Keeps a vertical list of UIContainer children under ScrollRoot and stacks them downward from its
 * origin, optionally stretching them to the panel width. The list's total height is passed to the
 * base class as its scroll range.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIScrollablePanel : UIScrollablePanelBase {

    private List<UIContainer> childs = new List<UIContainer>();

    public UIScrollablePanel() {

    }

    public bool AdjustItemWidthToPanelWidth = true;

    public void ClearAndDestroyAddedChildren() {
        foreach (var child in childs) {
            Object.DestroyObject(child.gameObject);
        }
        childs.Clear();
    }

    public void AddChild(UIContainer child) {
        childs.Add(child);
        child.transform.parent = ScrollRoot;
        LayoutStuff();
    }
    /// <summary>
    /// Children are stacked top to bottom. Heights of 50 and 30 put the centres at -25 and -65 and
    /// give a content height of 80.
    /// </summary>
    public void LayoutStuff() {
        var ypos = 0.0f;
        foreach (var child in childs) {
            if(AdjustItemWidthToPanelWidth)
                child.size.x = size.x;
            child.transform.localPosition = new Vector3(0, ypos - child.size.y * 0.5f, 0);
            ypos -= child.size.y;
        }
        SetTotalContentHeight(-ypos);
    }

    public List<UIContainer> Childs {
        get { return childs; }
    }
}
