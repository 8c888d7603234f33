// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (engine API): a clip "plays" for its length, nothing is heard.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		float startedAt;
		float pausedTime;
		bool playing;
		bool paused;

		static float Now
		{
			get { return Time.realtimeSinceStartup; }
		}

		float Length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float time
		{
			get
			{
				if (!playing)
				{
					return 0f;
				}
				float t = paused ? pausedTime : (Now - startedAt) * Math.Abs(pitch);
				return loop && Length > 0f ? t % Length : Math.Min(t, Length);
			}
			set
			{
				pausedTime = value;
				startedAt = Now - value / Math.Max(Math.Abs(pitch), 1e-6f);
			}
		}

		public bool isPlaying
		{
			get
			{
				return playing && !paused && (loop || (Now - startedAt) * Math.Abs(pitch) < Length);
			}
		}

		public void Play()
		{
			if (paused)
			{
				paused = false;
				startedAt = Now - pausedTime / Math.Max(Math.Abs(pitch), 1e-6f);
				return;
			}
			playing = true;
			startedAt = Now;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (playing && !paused)
			{
				pausedTime = (Now - startedAt) * Math.Abs(pitch);
				paused = true;
			}
		}
	}
}
