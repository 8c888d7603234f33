/*
 * Holds the duration and curve for a button click animation.
 */
using UnityEngine;

public class InterfaceSettings : MonoBehaviour
{
    public float ButtonClickDuration = 0.3f;
    public AnimationCurve ButtonClickCurve;
}
