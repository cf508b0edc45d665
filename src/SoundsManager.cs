using UnityEngine;

/// <summary>
/// Switches for sound effects and music, kept in the player's preferences, and the gate that
/// every sound goes through: a source only plays while its kind is switched on.
/// </summary>
public class SoundsManager
{
	static SoundsManager instance;
	AudioSource musicSource;

	/// <summary>The clip the music source should be playing.</summary>
	public AudioClip musicClip;

	public static SoundsManager Instance
	{
		get
		{
			if (instance == null)
				instance = new SoundsManager();
			return instance;
		}
	}

	public bool SoundsActive
	{
		get { return PlayerPrefs.GetInt("SoundsActive", 1) != 0; }
		set { PlayerPrefs.SetInt("SoundsActive", value ? 1 : 0); }
	}

	/// <summary>
	/// Switching music off stops the current music; switching it on starts it again.
	/// </summary>
	public bool MusicActive
	{
		get { return PlayerPrefs.GetInt("MusicActive", 1) != 0; }
		set
		{
			PlayerPrefs.SetInt("MusicActive", value ? 1 : 0);
			UpdateDeviceMusicPlaying();
		}
	}

	public void PlaySource(AudioSource source)
	{
		if (source != null && SoundsActive)
			source.Play();
	}

	/// <summary>
	/// Makes source the music source and plays it if music is on.
	/// </summary>
	public void PlayMusicSource(AudioSource source)
	{
		musicSource = source;
		UpdateDeviceMusicPlaying();
	}

	/// <summary>
	/// Brings the music source in line with the music switch, e.g. after the application comes
	/// back from the background.
	/// </summary>
	public void UpdateDeviceMusicPlaying()
	{
		if (musicSource == null)
			return;
		if (!MusicActive)
			musicSource.Stop();
		else if (!musicSource.isPlaying)
		{
			if (musicClip != null)
				musicSource.clip = musicClip;
			musicSource.Play();
		}
	}
}
