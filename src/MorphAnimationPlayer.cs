/*
 * Plays one clip at a time from morphDatabase into morphAnimator's channel weights. Each Update
 * clears the weights, maps elapsed time into the clip's start-end range by its playing mode, and
 * adds the sampled channel values.
 */
using UnityEngine;

public class MorphAnimationPlayer : MonoBehaviour
{
	public MorphDatabase	morphDatabase;
	public MorphAnimator	morphAnimator;
	
	public Animation[]		Animations;
	
	private float			time;
	private int				currentAnimation = -1;
	
	public void Play(int index)
	{
		// Negative indices pass this check; Update then only clears the channels, which stops
		// playback.
		if(index >= Animations.Length)
			return;
		
		currentAnimation = index;
		time = 0;
	}
	
	public void ResetMorphAnimator()
	{
		for(int i = 0; i < morphAnimator.channels.Length; i++)
		{
			morphAnimator.channels[i] = 0.0f;
		}
	}
	
	private void ModifyMorphAnimator(MorphDatabase.MorphFile morphAnimation, float time, float weight)
	{
		// Channels beyond the shorter of the two lists are ignored, and curves without keys are
		// skipped, leaving those weights at zero.
		int count = Mathf.Min(morphAnimation.channelAnimations.Count, morphAnimator.channels.Length);
		for(int i = 0; i < count; i++)
		{
			if(morphAnimation.channelAnimations[i] == null)
				continue;
			
			if(morphAnimation.channelAnimations[i].Times == null)
				continue;
			
			if(morphAnimation.channelAnimations[i].Times.Length == 0)
				continue;
			
			morphAnimator.channels[i] += morphAnimation.channelAnimations[i].GetFloat(time) * weight;
		}
	}
	
	void Update()
	{
		if(morphAnimator == null)
			return;
		
		ResetMorphAnimator();
		
		if(currentAnimation < 0)
			return;
		
		Animation curAnimation = Animations[currentAnimation];
		
		float len = curAnimation.end - curAnimation.start;
		
		float t = 0.0f;
		// Example with start 2, end 5 and time 4: Loop gives 1, PingPong 2 and Clamp 3, so the
		// clip is sampled at 3, 4 or 5 once start is added.
		switch(curAnimation.playingMode)
		{
			case PlayingMode.Loop:		t = Mathf.Repeat(time, len);		break;
			case PlayingMode.PingPong:	t = Mathf.PingPong(time, len);		break;
			case PlayingMode.Clamp:		t = Mathf.Clamp(time, 0, len);		break;
		}
		
		t += curAnimation.start;
		
		ModifyMorphAnimator(morphDatabase.morphFiles[curAnimation.index], t, 1);
		
		// time advances after sampling, so the first frame after Play samples the clip's start.
		time += Time.deltaTime;
	}
	
	/// <summary>
	/// Unity serializes these members by int value, so reordering them changes saved playing modes.
	/// </summary>
	public enum PlayingMode
	{
		Loop,
		Clamp,
		PingPong,
	}
	
	[System.Serializable]
	public class Animation
	{
		public float	start;
		public float	end;
		
		public PlayingMode playingMode;
		
		public int index;
	}
}
