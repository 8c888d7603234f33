/*
 * Forwards trigger enter and exit events to methods on target, named by string and called through
 * SendMessage with the other collider. An empty exitMethod turns off exit forwarding.
 */
using UnityEngine;

public class CollisionDispatcher : MonoBehaviour
{
	public GameObject	target;
	public string		method;
	public string		exitMethod;
	
	void OnTriggerEnter(Collider other)
	{
        target.SendMessage(method, other, SendMessageOptions.DontRequireReceiver);
	}
    
	void OnTriggerExit(Collider other)
	{
        if (string.IsNullOrEmpty(exitMethod))
    	    return;
	    
        target.SendMessage(exitMethod, other, SendMessageOptions.DontRequireReceiver);
	}
}
