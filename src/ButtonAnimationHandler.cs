/*
 * Empty component; adding it makes Unity also add a SoundProperty and a Collider.
 */
using UnityEngine;

[AddComponentMenu("Tactile SDK Scripts/Buttons/ButtonAnimationHandler"), RequireComponent(typeof(SoundProperty), typeof(Collider))]
public class ButtonAnimationHandler : MonoBehaviour
{
}
