using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed set of audio sources kept alive across scenes for one-shot sounds. When all are busy,
/// the one used longest ago is taken over.
/// </summary>
public static class AudioPool
{
	private static List<AudioSource> sources = new List<AudioSource>();
	private static int next;

	public static void InitializePool(int count)
	{
		GameObject root = new GameObject("AudioPool");
		Object.DontDestroyOnLoad(root);
		for (int i = 0; i < count; i++)
		{
			GameObject go = new GameObject("AudioPoolSource" + i, typeof(AudioSource));
			go.transform.parent = root.transform;
			sources.Add(go.GetComponent<AudioSource>());
		}
	}

	public static AudioSource GetSource()
	{
		sources.RemoveAll(delegate(AudioSource s) { return s == null; });
		if (sources.Count == 0)
		{
			InitializePool(1);
		}

		for (int i = 0; i < sources.Count; i++)
		{
			int index = (next + i) % sources.Count;
			if (!sources[index].isPlaying)
			{
				next = (index + 1) % sources.Count;
				return sources[index];
			}
		}

		AudioSource oldest = sources[next % sources.Count];
		next = (next + 1) % sources.Count;
		oldest.Stop();
		return oldest;
	}
}
