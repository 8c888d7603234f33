// Stand-in for NGUI's UITweener: moves a value from its start to its end over duration, then disables itself.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public bool ignoreTimeScale = true;

	float mFactor;
	float mLastRealTime;

	public float tweenFactor { get { return mFactor; } }

	protected void Restart()
	{
		mFactor = 0f;
		mLastRealTime = Time.realtimeSinceStartup;
		enabled = true;
		if (duration <= 0f)
		{
			Sample(1f, true);
		}
	}

	protected virtual void Update()
	{
		float now = Time.realtimeSinceStartup;
		float delta = ignoreTimeScale ? now - mLastRealTime : Time.deltaTime;
		mLastRealTime = now;
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + delta / duration) : 1f;
		// This always plays once. NGUI's UITweener can also loop, ping-pong, ease and call back
		// when finished.
		Sample(mFactor, mFactor >= 1f);
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
		if (isFinished)
		{
			mFactor = 1f;
			enabled = false;
		}
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
