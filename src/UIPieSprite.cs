using UnityEngine;

/// <summary>
/// A sprite drawn as a pie slice that opens clockwise by DeltaAngle degrees (0 to 360).
/// </summary>
public class UIPieSprite : UISprite
{
	private float deltaAngle;

	public float DeltaAngle
	{
		get { return deltaAngle; }
		set
		{
			float angle = Mathf.Clamp(value, 0f, 360f);
			if (angle != deltaAngle)
			{
				deltaAngle = angle;
				MarkAsChanged();
			}
		}
	}
}
