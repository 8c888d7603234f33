// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip (engine API): clips "play" for their length in game time; no poses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1
	}

	/// <summary>
	/// Here length is a settable field, whereas in Unity it is a read-only property taken from the
	/// clip's own keys.
	/// </summary>
	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public class TrackedReference
	{
	}

	public class AnimationState : TrackedReference
	{
		public string name;
		public AnimationClip clip;
		public float weight;
		public WrapMode wrapMode;
		float timeAtStamp;
		float stamp;
		float stateSpeed = 1f;
		bool stateEnabled;

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float time
		{
			get { return stateEnabled ? timeAtStamp + (Time.time - stamp) * stateSpeed : timeAtStamp; }
			set
			{
				timeAtStamp = value;
				stamp = Time.time;
			}
		}

		public float speed
		{
			get { return stateSpeed; }
			set
			{
				Freeze();
				stateSpeed = value;
			}
		}

		public bool enabled
		{
			get { return stateEnabled; }
			set
			{
				Freeze();
				stateEnabled = value;
			}
		}

		void Freeze()
		{
			timeAtStamp = time;
			stamp = Time.time;
		}

		internal bool Running
		{
			get { return stateEnabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationCullingType cullingType;
		[SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
		[SerializeField] List<string> clipNames = new List<string>();
		readonly List<AnimationState> states = new List<AnimationState>();
		readonly Queue<string> queued = new Queue<string>();

		List<AnimationState> States
		{
			get
			{
				for (int i = states.Count; i < clips.Count; i++)
				{
					AnimationState state = new AnimationState();
					state.name = i < clipNames.Count && clipNames[i] != null ? clipNames[i] : clips[i] != null ? clips[i].name : "";
					state.clip = clips[i];
					state.wrapMode = clips[i] != null ? clips[i].wrapMode : WrapMode.Default;
					states.Add(state);
				}
				return states;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				Advance();
				return States.Find(s => s.name == name);
			}
		}

		public IEnumerator GetEnumerator()
		{
			Advance();
			return States.ToArray().GetEnumerator();
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return States.Exists(s => s.Running);
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			while (clipNames.Count < clips.Count)
			{
				clipNames.Add(null);
			}
			clips.Add(clip);
			clipNames.Add(newName);
		}

		public void RemoveClip(string clipName)
		{
			int i = States.FindIndex(s => s.name == clipName);
			if (i >= 0)
			{
				states.RemoveAt(i);
				clips.RemoveAt(i);
				if (i < clipNames.Count)
				{
					clipNames.RemoveAt(i);
				}
			}
		}

		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			if (this[clip.name] == null)
			{
				AddClip(clip, clip.name);
			}
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState state = States.Find(s => s.name == animation);
			if (state == null)
			{
				return false;
			}
			queued.Clear();
			Begin(state, 0f);
			return true;
		}

		/// <summary>
		/// Every other state is stopped, as if all clips shared one layer, whereas Unity's Play by
		/// default stops only the states in the same layer.
		/// </summary>
		void Begin(AnimationState state, float time)
		{
			foreach (AnimationState s in States)
			{
				if (s != state)
				{
					s.enabled = false;
					s.weight = 0f;
				}
			}
			state.enabled = true;
			state.weight = 1f;
			state.time = time;
		}

		public void PlayQueued(string animation)
		{
			if (!isPlaying)
			{
				Play(animation);
				return;
			}
			queued.Enqueue(animation);
		}

		void Advance()
		{
			while (queued.Count > 0)
			{
				AnimationState current = States.Find(s => s.enabled);
				if (current != null && current.Running)
				{
					return;
				}
				AnimationState next = States.Find(s => s.name == queued.Peek());
				queued.Dequeue();
				if (next != null)
				{
					Begin(next, current != null ? Math.Max(0f, current.time - current.length) : 0f);
				}
			}
		}

		public void Stop()
		{
			queued.Clear();
			foreach (AnimationState s in States)
			{
				s.enabled = false;
				s.weight = 0f;
				s.time = 0f;
			}
		}

		/// <summary>
		/// This stub has no poses, so Sample does nothing, whereas Unity's Sample applies the
		/// current state of every clip to the object at once.
		/// </summary>
		public void Sample()
		{
		}
	}
}
