/*
 * A Unity component that holds one MusicTrack per menu slot and per in-game slot, plus SuperSkate.
 * Each track names a clip that MusicPlayer loads with Resources.Load, and carries a volume
 * multiplier and a crossfade duration in seconds.
 */
using System;
using UnityEngine;

public class MusicDatabase : MonoBehaviour
{
    /// <summary>
    /// Serializable lets Unity store and edit these nested fields on the component.
    /// </summary>
    [Serializable]
	public class MusicTrack
	{
		public string musicClipName;
		public float volume = 1.0f;
		public float crossFadeDuration = 1.0f;
	}

	public MusicTrack MenuMatt;
	public MusicTrack MenuMia;
	public MusicTrack MenuBarry;
	public MusicTrack MenuChristy;
	public MusicTrack MenuPepe;
	public MusicTrack MenuKuro;
	public MusicTrack MenuTheo;
	public MusicTrack MenuErnie;
	public MusicTrack MenuRocky;
	public MusicTrack MenuFeng;
	
	public MusicTrack InGameMatt;
	public MusicTrack InGameMia;
	public MusicTrack InGameBarry;
	public MusicTrack InGameChristy;
	public MusicTrack InGamePepe;
	public MusicTrack InGameKuro;
	public MusicTrack InGameTheo;
	public MusicTrack InGameErnie;
	public MusicTrack InGameRocky;
	public MusicTrack InGameFeng;
	public MusicTrack SuperSkate;
}
