/*
 * Holds the sound and music on/off flags, serialized as "sound" and "music". Each setter raises
 * its change event with the whole object, even when the value is unchanged. MusicPlayer listens to
 * MusicEnabledChanged.
 */
using System;

public class SettingsValues
{
	private bool soundsEnabled;
	private bool musicEnabled;
	
	public event Action<SettingsValues> SoundsEnabledChanged;
	public event Action<SettingsValues> MusicEnabledChanged;
	
	/// <summary>
	/// Both flags are set through the setters, but no handler can be attached yet, so no event is
	/// raised here.
	/// </summary>
	public SettingsValues()
	{
		SoundsEnabled = true;
		MusicEnabled = true;
	}
	
	[JsonSerializable("sound")]
	public bool SoundsEnabled {
		get {
			return soundsEnabled;
		} set {
			soundsEnabled = value;
			if (SoundsEnabledChanged != null) 
				SoundsEnabledChanged(this);
		}
	}
	
	[JsonSerializable("music")]
	public bool MusicEnabled {
		get {
			return musicEnabled;
		} set {
			musicEnabled = value;
			if (MusicEnabledChanged != null) 
				MusicEnabledChanged(this);
		}
	}
}
