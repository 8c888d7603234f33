/*
 * Holds only anchoring and aspect settings, and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISpriteContainer : MonoBehaviour {
    public HorizontalAnchor HorizontalAnchor;
    public VerticalAnchor VerticalAnchor;
    public bool Square;
    public bool MaintainAspect;

}
