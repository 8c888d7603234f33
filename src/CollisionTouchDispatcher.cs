/*
 * Forwards CharacterController hits to the named method on target, passing only the hit collider.
 */
using UnityEngine;

public class CollisionTouchDispatcher : MonoBehaviour
{
	public GameObject	target;
	public string		method;

	void OnControllerColliderHit(ControllerColliderHit other)
	{
        target.SendMessage(method, other.collider, SendMessageOptions.DontRequireReceiver);
	}
}
