// Stand-in for UnityEngine.ParticleSystem (engine API): play/pause/stop state over game time; no particles are drawn.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public float startLifetime = 5f;
		public bool loop = true;
		public bool enableEmission = true;
		float timeAtStamp;
		float stamp;
		bool playing;
		bool paused;

		float Elapsed
		{
			get { return playing && !paused ? timeAtStamp + Time.time - stamp : timeAtStamp; }
		}

		public float time
		{
			get { return loop ? Elapsed % duration : Math.Min(Elapsed, duration); }
			set
			{
				timeAtStamp = value;
				stamp = Time.time;
			}
		}

		public bool isPlaying
		{
			// A non-looping run is taken to end after duration plus startLifetime; Unity reports
			// playing until its last particle dies.
			get { return playing && !paused && (loop || Elapsed < duration + startLifetime); }
		}

		public bool isPaused
		{
			get { return playing && paused; }
		}

		public void Play(bool withChildren = true)
		{
			if (!playing || !paused && !isPlaying)
			{
				timeAtStamp = 0f;
				stamp = Time.time;
			}
			else if (paused)
			{
				stamp = Time.time;
			}
			playing = true;
			paused = false;
			if (withChildren)
			{
				ForChildren(p => p.Play(false));
			}
		}

		public void Stop(bool withChildren = true)
		{
			timeAtStamp = Elapsed;
			playing = false;
			paused = false;
			if (withChildren)
			{
				ForChildren(p => p.Stop(false));
			}
		}

		public void Pause(bool withChildren = true)
		{
			timeAtStamp = Elapsed;
			paused = true;
			if (withChildren)
			{
				ForChildren(p => p.Pause(false));
			}
		}

		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			timeAtStamp = (restart ? 0f : Elapsed) + t;
			stamp = Time.time;
			playing = true;
			paused = true;
			if (withChildren)
			{
				ForChildren(p => p.Simulate(t, false, restart));
			}
		}

		void ForChildren(Action<ParticleSystem> action)
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				if (p != this)
				{
					action(p);
				}
			}
		}
	}
}
