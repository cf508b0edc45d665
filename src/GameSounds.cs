/*
 * Plays the game's one-shot sound effects and a looping music track from AudioSources added to
 * this GameObject at runtime. Awake registers the single static instance and creates a pool of
 * five effect sources. Each Play method takes the next source from GetLogSource in rotation, sets
 * its clip and hands it to SoundsManager to play. The music source is kept apart from the pool and
 * only starts or stops through PlayMusicSource and StopMusicSource.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class GameSounds : MonoBehaviour
{
	public AudioClip jinglePosClip;
	public AudioClip jingleNegClip;
	public AudioClip rallentyClip;
	public AudioClip countdownClip;
	public AudioClip goClip;
	public AudioClip clickClip;
	public AudioClip clickMission;
	public AudioClip clickGo;
	public AudioClip cashClip;
	public AudioClip hayBaleClip;
	public AudioClip rallenty;

	
	public AudioClip starPulse;
	public AudioClip starFalls;
	
	public AudioClip slalomOk;
	public AudioClip slalomKo;
	
	public List<AudioClip> musicClips;
	protected AudioSource[]  logSources;
	protected int	 logSourceIndex;
	
	protected AudioSource	musicSource;
		
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the asserts there expect only one GameSounds to exist
	/// at a time.
	/// </summary>
	protected static GameSounds instance 	= null;
	
	public static GameSounds Instance
	{
		get { return instance; }
	}
	
	// Use this for initialization
	void Awake ()
	{
		DALTETEC.Core.Asserts.Assert(null == instance);
		
		instance 		 = this;
		// This count is the size of the ring GetLogSource cycles through, and so the number of
		// effects that can sound at once.
		logSources		 = new AudioSource[5];
		
		for(int i = 0; i < logSources.Length; ++i)
		{
			logSources[i]			= gameObject.AddComponent<AudioSource>();
			logSources[i].playOnAwake 	= false;
			logSources[i].volume		= 1.0f;
		}
		
		musicSource				= gameObject.AddComponent<AudioSource>();		
		musicSource.loop		= true;
		musicSource.playOnAwake = false;	
		// musicClips must hold at least one clip when Awake runs; the first clip is the track
		// PlayMusicSource plays.
		musicSource.clip		= musicClips[0];
	}	
	
	void OnDestroy()
	{    
		DALTETEC.Core.Asserts.Assert(this == instance);		
		instance = null;
	}


	/// <summary>
	/// Returns the source at the current index, then advances the index modulo the pool size. With
	/// five sources the indices run 0, 1, 2, 3, 4, 0, so a sixth quick call takes over the first
	/// source even if it is still playing.
	/// </summary>
	protected AudioSource GetLogSource()
	{
		int idx 	= logSourceIndex;
		logSourceIndex = (logSourceIndex + 1) % logSources.Length;
		return logSources[idx];
	}

    public void StopAllSounds()
    {
        // Only pooled sources that have been given a clip are stopped; the music source is outside
        // this loop and keeps playing.
        for (int i = 0; i < logSources.Length; ++i )
        {
            if(null != logSources[i].clip)
                logSources[i].Stop();
        }
    }
	
	public void PlayClickSound() 
	{
		// Every Play method below follows this pattern: take the next pooled source, swap in its
		// clip, and let SoundsManager play it.
		AudioSource source = GetLogSource();
		source.clip 	= clickClip;
		SoundsManager.Instance.PlaySource(source);
	}	

	public void PlayClickMissionSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= clickMission;
		SoundsManager.Instance.PlaySource(source);
	}	


	public void PlayHayBaleSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= hayBaleClip;
		SoundsManager.Instance.PlaySource(source);
	}		

	public void PlayCashSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= cashClip;
		SoundsManager.Instance.PlaySource(source);
	}

	public void PlayGoClickSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= clickGo;
		SoundsManager.Instance.PlaySource(source);
	}		

	public void PlayJinglePosSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= jinglePosClip;
		SoundsManager.Instance.PlaySource(source);
	}	

	public void PlayJingleNegSound() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= jingleNegClip;
		SoundsManager.Instance.PlaySource(source);
	}	

	public void PlayRallentySound()
	{
		AudioSource source = GetLogSource();
		source.clip 	= rallenty;
		SoundsManager.Instance.PlaySource(source);
	}

	public void PlayCountdown() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= countdownClip;
		SoundsManager.Instance.PlaySource(source);
	}	

	public void PlayCountdownGo() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= goClip;
		SoundsManager.Instance.PlaySource(source);
	}

	public void PlayStarPulse() 
	{
		AudioSource source = GetLogSource();
		source.clip 	= starPulse;
		SoundsManager.Instance.PlaySource(source);
	}



	public void PlayStarFalls()
	{
		AudioSource source = GetLogSource();
		source.clip 	= starFalls;
		SoundsManager.Instance.PlaySource(source);
	}

	public void PlaySlalomOk()
	{
		AudioSource source = GetLogSource();
		source.clip 	= slalomOk;
		SoundsManager.Instance.PlaySource(source);
	}

	public void PlaySlalomKo()
	{
		AudioSource source = GetLogSource();
		source.clip 	= slalomKo;
		SoundsManager.Instance.PlaySource(source);
	}	

	public void PlayMusicSource()
	{
		musicSource.Play();
	}
	
	public void StopMusicSource()
	{
		musicSource.Stop();
	}
	
	public void ChangeMusic(int Idx, bool loop = true)
	{		
	}
	
	public void SetMusicVolume(float vol)
	{
	}
	
	public void ExplosiveObjectHitted(GameObject gameObject)
	{
        // The hay bale sound plays only while Gameplay reports the HAYBALE state; in any other
        // state nothing is played.
        if (Gameplay.Instance.State == (int)Gameplay.States.HAYBALE)
			this.PlayHayBaleSound();
	}
}
