/*
 * Plays looping background music with one AudioSource per PlayingTrack and fades tracks in and
 * out. PlayMusic marks a track as active. Each frame, Update moves the active track's Blend toward
 * 1 and every other track's Blend toward 0 over its crossFadeDuration, and destroys tracks that
 * have faded out. Initialize must run first: it creates the track list and subscribes to the music
 * setting and to game pause. IsEnabled creates or destroys the AudioSources, while game pause and
 * application pause only pause or disable them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    /// <summary>
    /// Never assigned in this class, so it stays false, and PlayMusic destroys every current track
    /// before adding a new one.
    /// </summary>
    private bool enableCrossfade;
    private Game game;
    private List<PlayingTrack> playingTracks;
    private MusicDatabase.MusicTrack activeTrack;
    private Fibers.Fiber postponeFiber;
    /// <summary>
    /// Never assigned in this class, so IsEnabled reduces to isEnabled.
    /// </summary>
    private bool isOtherAudioPlaying;


    public void Initialize(Game game)
    {
		this.game = game;
	    playingTracks = new List<PlayingTrack>();
	    IsEnabled = game.Director.UserSettings.Settings.MusicEnabled;
		game.Director.UserSettings.Settings.MusicEnabledChanged += HandleGameDirectorUserSettingsSettingsMusicEnabledChanged;
		game.PausedChanged += PauseChanged;
    }

	/// <summary>
	/// Any pending delayed activation is terminated first, so a quick pause and resume never leaves
	/// two activations running. On resume, the music setting is re-read and the sources are
	/// re-enabled 0.2 s later. On pause, the sources are disabled and keep their playback position.
	/// </summary>
	void OnApplicationPause( bool pauseStatus )
	{
		if (game == null) {
			return;
		}
		
		if (postponeFiber != null) {
			postponeFiber.Terminate();
		}
		
		if (!pauseStatus) {
			IsEnabled = game.Director.UserSettings.Settings.MusicEnabled;
			postponeFiber = new Fibers.Fiber(PostPoneActivation(), Fibers.FiberBucket.Update);
		} else {
			SetActive(false);
		}
	}
	
	private System.Collections.IEnumerator PostPoneActivation()
	{
		yield return FiberHelper.Wait(0.2f);
		SetActive(true);
		// Re-applies the game's own pause state once the sources are enabled again: a paused game
		// pauses them, otherwise Play is called on each.
		PauseChanged(game);
	}

	private void PauseChanged(Game game)
	{
		if (game.Paused) {
			Pause();
		} else {
			Resume();
		}
	}

	private void HandleGameDirectorUserSettingsSettingsMusicEnabledChanged(SettingsValues obj)
	{
		IsEnabled = obj.MusicEnabled;
	}

	/// <summary>
	/// Setting activeTrack before the early return means that calling this again with a track that
	/// is fading out makes it fade back in, instead of starting a second copy.
	/// </summary>
	public void PlayMusic(MusicDatabase.MusicTrack music)
    {
        activeTrack = music;
        //first check if the song is already playing, if so: abort now
        if (IsTrackAlreadyPlaying(music))
            return;

        //it's not already playing so remove all tracks
        if (!enableCrossfade)
        {
            for (int i = 0; i < playingTracks.Count; i++)
            {
                playingTracks[i].Destroy();
            }
            playingTracks.Clear();
        }

        //now add the track! (it's not already playing that's been checked before)
        PlayingTrack track = new PlayingTrack();
        // A new track starts silent and is faded in by Update.
        track.Blend = 0f;
        track.track = music;
        if (IsEnabled)
        {
            track.Create();
        }
        else
        {
            // While disabled, no AudioSource is created. The list is cleared so the new track is
            // kept alone, and setting IsEnabled to true later creates its source.
            playingTracks.Clear();
        }
        playingTracks.Add(track);
    }

    bool IsTrackAlreadyPlaying(MusicDatabase.MusicTrack track)
    {
        for (int i = 0; i < playingTracks.Count; i++)
            if (playingTracks[i].track == track)
                return true;
        return false;
    }

    void Update()
    {
        if (playingTracks == null) return;
        if (playingTracks.Count == 0)
        {
            return;
        }
        // Tracks have no AudioSource while disabled, and PlayingTrack.Update writes
        // audioSource.volume, so Update must not run then.
        if (!IsEnabled)
        {
            return;
        }
        for (int i = 0; i < playingTracks.Count; i++)
        {
            PlayingTrack t = playingTracks[i];
            // Stepping i back after RemoveAt keeps the loop from skipping the element that slides
            // into slot i.
            if (t.Update(t.track == activeTrack))
            {
                t.Destroy();
                playingTracks.RemoveAt(i--);
            }
        }
    }

	/// <summary>
	/// Called when the game is paused. Music is only paused, not muted.
	/// </summary>
    public void Pause()
    {
        for (int i = 0; i < playingTracks.Count; i++)
        {
            playingTracks[i].Pause();
        }
    }

    public void Resume()
    {
        for (int i = 0; i < playingTracks.Count; i++)
        {
            playingTracks[i].Resume();
        }
    }

    /// <summary>
    /// overrideCharacter, when given, replaces the current character's name. Several names share a
    /// track: "mia" plays MenuChristy, "kuro" plays MenuFeng, and any name not listed plays
    /// MenuMatt.
    /// </summary>
    public void StartMenu(MusicDatabase music, string overrideCharacter = null)
    {
        var standardCharacter = game.Director.UserSettings.Characters.Current.Definition.Name;
        if (overrideCharacter != null)
        {
            standardCharacter = overrideCharacter;
        }

        switch (standardCharacter)
        {
			case "christy":
			case "mia":
	            PlayMusic(music.MenuChristy);
	            break;

			case "ernie":
			case "pepe":
                PlayMusic(music.MenuErnie);
                break;

			case "feng":
			case "kuro":
			case "barry":
                PlayMusic(music.MenuFeng);
                break;

			default:
	            PlayMusic(music.MenuMatt);
	            break;
        }
    }


    /// <summary>
    /// Uses the same name-to-track grouping as StartMenu, with the in-game tracks and no override.
    /// </summary>
    public void StartGame(MusicDatabase music)
    {
        var standardCharacter = game.Director.UserSettings.Characters.Current.Definition.Name;
        switch (standardCharacter)
        {
			case "christy":
			case "mia":
                PlayMusic(music.InGameChristy);
                break;

			case "ernie":
			case "pepe":
                PlayMusic(music.InGameErnie);
                break;

			case "feng":
			case "kuro":
			case "barry":
                PlayMusic(music.InGameFeng);
                break;

            default:
                PlayMusic(music.InGameMatt);
                break;
        }
    }


    /// <summary>
    /// Pairs a MusicTrack with its fade level Blend (0 to 1) and, while created, one looping
    /// AudioSource on its own GameObject.
    /// </summary>
    class PlayingTrack
    {
        public float Blend;
        public MusicDatabase.MusicTrack track;

        AudioSource audioSource;
        
        public bool Update(bool active)
        {
            // The step is seconds passed over the fade duration. With crossFadeDuration 2 and a
            // 0.016 s frame, Blend moves by 0.008 per frame, so a full fade takes about 2 s.
            // Volume is Blend times track.volume.
            float a = Time.deltaTime / track.crossFadeDuration;
            Blend = Mathf.Clamp01(active ? Blend + a : Blend - a);
            audioSource.volume = Blend * track.volume;
            
            // Returns true only for an inactive track that has faded fully to 0, which tells the
            // player to destroy it.
            return Blend <= 0 && !active;

        }

        public void Create()
        {
            // Returning early here lets IsEnabled call Create on every track repeatedly without
            // making duplicate sources.
            if (audioSource != null) return;

            GameObject go = new GameObject();
            // The clip is looked up by name under a Resources folder and starts at the current
            // Blend volume.
            AudioClip audioClip = Resources.Load<AudioClip>(track.musicClipName);
            go.name = "Playing music : " + audioClip.name;
            audioSource = go.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            audioSource.volume = Blend * track.volume;
            audioSource.loop = true;
            audioSource.Play();
        }

        public void Destroy()
        {
            if (audioSource == null) return;

            audioSource.Stop();
            Object.Destroy(audioSource.gameObject);
            audioSource = null;
        }

        public void Pause()
        {
            if (audioSource == null) return;

            audioSource.Pause();
        }

        public void Resume()
        {
            if (audioSource == null) return;

            audioSource.Play();
        }

        /// <summary>
        /// Disabling the source saves its playback time, and enabling it restores that time.
        /// </summary>
        float timeWhenSetInActive;
        public void SetActive(bool active)
        {
            if (audioSource == null) return;

            if (!active)
            {
                timeWhenSetInActive = audioSource.time;
            }

            
            audioSource.enabled = active;
            if (active)
            {
                audioSource.time = timeWhenSetInActive;
            }
        }
    }

    public bool IsEnabled
    {
        // The setter creates sources for all tracks when turned on and destroys them when turned
        // off, so assigning the same value again is harmless.
        get { return isEnabled && !isOtherAudioPlaying; }
        set
        {
            isEnabled = value;
            if (isEnabled && !isOtherAudioPlaying)
            {
                for (int i = 0; i < playingTracks.Count; i++)
                {
                    playingTracks[i].Create();
                }
            }
            else
            {
                for (int i = 0; i < playingTracks.Count; i++)
                {
                    playingTracks[i].Destroy();
                }
            }
        }
    }

    bool isEnabled;


    /// <summary>
    /// Only the application pause handling calls this. It enables or disables the sources without
    /// destroying them.
    /// </summary>
    void SetActive(bool active)
    {
        for (int i = 0; i < playingTracks.Count; i++)
        {
            playingTracks[i].SetActive(active);
        }
    }
}
