/*
 * Tags a UI object with a button kind and, in Awake, records the resting scale of the transform
 * that grows or shrinks on press.
 */
using UnityEngine;

public class GenericButton : MonoBehaviour
{
    public enum ButtonType
    {
        Generic,
        Free,
        Purchase,
        Tab,
        SelectionArrow,
        Play,
    }

    public ButtonType buttonType;
    public Transform scaleTransform;		// Which transform to scale upon pressing
    [System.NonSerialized]
    public Vector3 originalTransformSize;

    void Awake()
    {
        if (scaleTransform != null)
            originalTransformSize = scaleTransform.localScale;
    }
}
