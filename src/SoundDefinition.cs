using UnityEngine;

/// <summary>
/// A sound effect: one of its clips, picked at random, played with a little pitch variation. Looping
/// sounds get their own source, which the caller destroys to stop them; one-shots use the shared
/// AudioPool.
/// </summary>
public class SoundDefinition : MonoBehaviour
{
	public AudioClip[] clips;
	public float volume = 1f;
	public float pitchVariation;
	public bool loop;

	/// <summary>
	/// Returns the source that plays the sound, or null when there is no clip or sounds are off.
	/// </summary>
	public AudioSource Play()
	{
		return Play(1f, true);
	}

	/// <summary>
	/// Plays at the given pitch; the random variation is added only when varyPitch is set.
	/// </summary>
	public AudioSource Play(float pitch, bool varyPitch)
	{
		if (clips == null || clips.Length == 0 || AudioListener.volume <= 0f || !SoundDatabase.SoundsEnabled)
		{
			return null;
		}

		AudioClip clip = clips[Random.Range(0, clips.Length)];
		if (clip == null)
		{
			return null;
		}

		AudioSource source;
		if (loop)
		{
			source = new GameObject(name, typeof(AudioSource)).GetComponent<AudioSource>();
		}
		else
		{
			source = AudioPool.GetSource();
		}

		source.clip = clip;
		source.loop = loop;
		source.volume = volume;
		source.pitch = varyPitch ? pitch + Random.Range(-pitchVariation, pitchVariation) : pitch;
		source.Play();
		return source;
	}
}
