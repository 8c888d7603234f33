/*
 * Turns the chosen left or right local offset into a world position through this object's
 * transform.
 */
using UnityEngine;

public class MainMenuCharacterLocation : MonoBehaviour
{
	public Vector3 LeftPosition;
	public Vector3 RightPosition;
	
	public Vector3 GetPosition(bool right)
	{
		return transform.TransformPoint
		(
			right ? RightPosition : LeftPosition
		);
	}
}
