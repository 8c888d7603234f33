using System.Collections;
using UnityEngine;

/// <summary>
/// A bar split into Steps equal steps, filled up to Progress.
/// </summary>
public class StepProgressBar : MonoBehaviour
{
	public UIFilledSprite fill;

	private int steps = 1;
	private int progress;

	public int Steps
	{
		get { return steps; }
		set
		{
			steps = Mathf.Max(1, value);
			SetFill(progress);
		}
	}

	public int Progress
	{
		get { return progress; }
		set
		{
			progress = Mathf.Clamp(value, 0, steps);
			SetFill(progress);
		}
	}

	/// <summary>
	/// Fills the bar from step start to step end over duration seconds along curve, then sets
	/// Progress to end.
	/// </summary>
	public IEnumerator AnimateBar(int start, int end, float duration, AnimationCurve curve)
	{
		float time = 0f;
		while (time < duration)
		{
			float t = curve != null ? curve.Evaluate(time / duration) : time / duration;
			SetFill(Mathf.Lerp(start, end, t));
			time += Time.deltaTime;
			yield return null;
		}
		Progress = end;
	}

	void SetFill(float step)
	{
		if (fill != null)
		{
			fill.fillAmount = Mathf.Clamp01(step / steps);
		}
	}
}
