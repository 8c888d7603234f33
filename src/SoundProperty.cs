using UnityEngine;

/// <summary>
/// Marks a button that makes a sound when pressed; ButtonAnimationHandler requires it.
/// </summary>
public class SoundProperty : MonoBehaviour
{
}
