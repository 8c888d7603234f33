/*
 * Spins the wheel transforms of a skateboard about their local x axis as the board moves, with the
 * spin growing only while the game is playing.
 */
using UnityEngine;

public class Skateboard : MonoBehaviour 
{
	public Transform frontWheels;
	public Transform backWheels;
	
	float wheelRotation = 0.0f;
	Vector3 lastPosition;
	
	Vector3 axis;
	
	/// <summary>
	/// Static, so every board shares one Game lookup.
	/// </summary>
	private static Game game;
	
	private void Awake() 
	{
		if (game == null)
		{
			game = FindObjectOfType<Game>();
		}
		
		Search(transform);
		
		if (frontWheels != null)
			frontWheels.localScale *= 1.1f;
		
		if (backWheels != null)
			backWheels.localScale *= 1.1f;
		
		this.axis = new Vector3(1, 0, 0);
	}
	
	void Search(Transform t)
	{
		// Searches depth-first from the board itself; a name holding both words is taken as the
		// back wheels only.
		if (backWheels == null && t.name.Contains("back"))
		{
			backWheels = t;
		}
		else if (frontWheels == null && t.name.Contains("front"))
		{
			frontWheels = t;
		}
		
		foreach (Transform tr in t)
		{
			Search(tr);
		}
	}
	
	private void Update() 
	{
		if (frontWheels == null || backWheels == null)
			return;
		
		Vector3 position = this.transform.position;
		
		// Skipped when the board has not moved since the last update that ran.
		if (position == this.lastPosition)
			return;
		
		this.lastPosition = position;
		
		Quaternion quatWheel;
		
		// At 50 fps with an x velocity of 1, this adds 0.02 × 720 × 50 = 720 degrees per frame.
		if (game.CurrentState == Game.State.Playing)
		this.wheelRotation += (Time.deltaTime * 720) * game.Player.Velocity.x * 50;
		
		quatWheel = Quaternion.AngleAxis(this.wheelRotation, this.axis);
		
		frontWheels.localRotation = backWheels.localRotation = quatWheel;
	}
}
