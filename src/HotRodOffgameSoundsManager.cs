/*
 * Plays the out-of-race sound effects and music on pools of AudioSource components it creates on
 * its own GameObject in Awake. One-shot effects take the first idle source from a pool of six and
 * are dropped when all six are busy; looping effects use a separate pool of three. Update drives
 * three timed behaviours each frame: random garage ambience, a linear music volume fade, and the
 * wait for the episode-change jingle to end. Music changes chain a fade-out, a callback that
 * starts the new clip, and a fade-in, all timed on TimeManager's master clock.
 */
using System;
using UnityEngine;

public class HotRodOffgameSoundsManager : MonoBehaviour {
	
	public enum OffgameSound{
		ChangeTab,
		SelectPart,
		ChangeMission,
		ChangeCar,
		Equip,
		Fix,
		RewardBar,
		RewardStar,
		RewardStarWin,
		EnergyBar,
		CrownWin,
		CarRepaired,
		MissionKO,
		MissonDone,
		PurchaseCompleted,
		MoneyHud,
		SwishOffgame,
		OpenPadlock
	}

	public enum OffgameLoopSound{
		BarLoop
	}

	public enum OffgameMusics{
		BarMusic,
		ShowroomMusic,
		GarageMusic,
		StartPage
	}
	public AudioClip bar_loop;
	public AudioClip bar_change_mission;
	public AudioClip garage_change_tab;
	public AudioClip garage_select_part;
	public AudioClip garage_fix;
	public AudioClip garage_equip;
	public AudioClip[] garage_sound;
	public AudioClip showroom_change_car;
	public AudioClip car_repaired;
	public AudioClip mission_ko;
	public AudioClip mission_done;
	public AudioClip purchase_completed;
	public AudioClip money_hud;
	public AudioClip swish_offgame;
	public AudioClip open_padlock;
	public AudioClip reward_bar_sound;
	public AudioClip reward_star_sound;
	public AudioClip reward_star_win;
	public AudioClip crown_win;
	public AudioClip energy_bar;
	public AudioClip change_episode;

	public AudioClip garageMusic;
	public AudioClip barMusic;
	public AudioClip showroomMusic;
	
	/// <summary>
	/// Master-clock time the random garage-sound interval is measured from; Update only plays
	/// garage sounds while this is above 0, so -1 switches them off.
	/// </summary>
	protected float garageSoundsTimer = -1;
	/// <summary>
	/// Seconds that must pass after garageSoundsTimer before the next garage sound, drawn again
	/// from 5 to 15 each time one plays.
	/// </summary>
	protected float nextGarageSoundTime = -1f;
	protected AudioSource[] offgameSources;
	protected AudioSource[] offgameLoopSources;
	protected AudioSource musicSource;
	protected AudioSource sourceToFade = null;
	protected AudioSource episodeChangeSource = null;
	protected bool episodeChanging = false;
	protected bool mainMusicPlaying = false;
	/// <summary>
	/// Fixed play order for garage sounds; each entry is an index into garage_sound, so that array
	/// needs an element for every value listed here, the largest being 3.
	/// </summary>
	private int[] garageSoundsIndex = new int[] {2,3,1,0,3,2,0,1,0,3,2,0,3,1,2,3,2,3,0,1,0,1};
	/// <summary>
	/// Position in garageSoundsIndex; it is used modulo the table length, so playback wraps to the
	/// first entry after the last.
	/// </summary>
	private int gsid = 0;

	
	/// <summary>
	/// Returns the first source in array order that is not playing, or null when all are busy, in
	/// which case callers skip the sound.
	/// </summary>
	private AudioSource FreeSource(AudioSource[] sources) {
		foreach (AudioSource source in sources) {
			if(!source.isPlaying){
				return source;
			}
		}

		return null;
	}
	
	private void UpdateEpisodeChanging(){
		// Once the jingle started by PlayChangeEpisode has finished, music fades back to full
		// volume; from volume 0 that takes 0.6 * |0 - 1| = 0.6 seconds.
		if(episodeChanging && episodeChangeSource.isPlaying == false) {
			episodeChanging = false;
			StartMusicFadeIn(0.6f, 1f, null);
		}
	}
	
	private void OnPause()
	{
		// EnergyBar is the one effect played with looping on, so it has to be stopped explicitly
		// here.
		StopGeneralSound(OffgameSound.EnergyBar);
	}
	
	/// <summary>
	/// Fades the music out first and starts the jingle only in the fade-out callback;
	/// UpdateEpisodeChanging then waits for it to end before fading the music back in.
	/// </summary>
	private void PlayChangeEpisode() {
		episodeChangeSource.clip = change_episode;
		System.Action fadeOutCallback = delegate() {
			SoundsManager.Instance.PlaySource(episodeChangeSource);
			episodeChanging = true;
		};
		StartMusicFadeOut(0.1f, fadeOutCallback);
	}
	
	/// <summary>
	/// Picks an idle one-shot source and assigns the clip for the requested sound; with no idle
	/// source the request is ignored.
	/// </summary>
	private void PlayGeneralSound(OffgameSound sound) {
		AudioSource source = FreeSource(offgameSources);
		if (null != source) {
			switch(sound) {
			case OffgameSound.ChangeCar:
				source.clip = showroom_change_car;
				break;
			case OffgameSound.ChangeMission:
				source.clip = bar_change_mission;
				break;
			case OffgameSound.ChangeTab:
				source.clip = garage_change_tab;
				break;
			case OffgameSound.SelectPart:
				source.clip = garage_select_part;
				break;
			case OffgameSound.Fix:
				source.clip = garage_fix;
				break;
			case OffgameSound.Equip:
				source.clip = garage_equip;
				break;
			case OffgameSound.RewardBar:
				source.clip = reward_bar_sound;
				break;
			case OffgameSound.RewardStar:
				source.clip = reward_star_sound;
				break;
			case OffgameSound.RewardStarWin:
				source.clip = reward_star_win;
				break;
			case OffgameSound.EnergyBar:
                source.clip = energy_bar;
                // The loop flag stays on this pooled source until StopGeneralSound clears it, so
                // the energy bar keeps repeating until stopped.
                source.loop = true;
                break;
            case OffgameSound.CrownWin:
				source.clip = crown_win;
                break;
            case OffgameSound.CarRepaired:
				source.clip = car_repaired;
                break;
            case OffgameSound.MissionKO:
				source.clip = mission_ko;
                break;
            case OffgameSound.MissonDone:
				source.clip = mission_done;
                break;
            case OffgameSound.PurchaseCompleted:
				source.clip = purchase_completed;
                break;
            case OffgameSound.MoneyHud:
				source.clip = money_hud;
                break;
            case OffgameSound.SwishOffgame:
				source.clip = swish_offgame;
                break;
            case OffgameSound.OpenPadlock:
				source.clip = open_padlock;
                break;
			}

			SoundsManager.Instance.PlaySource(source);
		}
	}
	
	/// <summary>
	/// Maps the sound to its clip and stops every one-shot source currently holding that clip, so
	/// duplicates playing at once all stop.
	/// </summary>
	private void StopGeneralSound(OffgameSound sound) {
		AudioClip clipToStop;
		switch(sound) {
            // Any member without its own case here, ChangeCar and CarRepaired onward, resolves to
            // showroom_change_car.
            default:
                clipToStop = showroom_change_car;
                break;
            case (OffgameSound.ChangeMission):
                clipToStop = bar_change_mission;
                break;
            case (OffgameSound.ChangeTab):
                clipToStop = garage_change_tab;
                break;
            case (OffgameSound.SelectPart):
                clipToStop = garage_select_part;
                break;
            case (OffgameSound.Fix):
                clipToStop = garage_fix;
                break;
            case (OffgameSound.Equip):
                clipToStop = garage_equip;
                break;
            case (OffgameSound.RewardBar):
                clipToStop = reward_bar_sound;
                break;
            case (OffgameSound.RewardStar):
                clipToStop = reward_star_sound;
                break;
            case (OffgameSound.RewardStarWin):
                clipToStop = reward_star_win;
                break;
            case (OffgameSound.EnergyBar):
                clipToStop = energy_bar;
                break;
            case (OffgameSound.CrownWin):
                clipToStop = crown_win;
                break;			
		}
		
		
		
		foreach(AudioSource source in offgameSources) {
			if (source.clip == clipToStop){
				source.Stop();	
                // Clearing loop returns a source used for EnergyBar to one-shot behaviour before
                // FreeSource hands it out again.
                source.loop = false;
			}
		}
	}
	
	/// <summary>
	/// Same pooling as PlayGeneralSound, but from the looping pool, whose sources repeat until
	/// StopLoopSounds.
	/// </summary>
	private void PlayGeneralLoopSound(OffgameLoopSound sound) {
		AudioSource source = FreeSource(offgameLoopSources);

		if (null != source) {
			switch(sound) {
			case OffgameLoopSound.BarLoop:
                source.clip = bar_loop;
                break;
			}
			SoundsManager.Instance.PlaySource(source);
		}
	}
	
	/// <summary>
	/// Bar and start-page music fade in to volume 0.5, garage and showroom music to 1; in every
	/// case the current music first fades out over 0.25 * current volume seconds.
	/// </summary>
	public void PlayMusicSource(OffgameMusics musicToPlay) {
		float fadeInDuration = 0.5f;
		float fadeEndVolume = 0.5f;
		switch(musicToPlay) {
		case OffgameMusics.GarageMusic:
			fadeInDuration = 0.5f;
			fadeEndVolume = 1f;
			musicSource.clip = garageMusic;
			break;
		case OffgameMusics.BarMusic:
			// Requesting bar music while it is already playing does nothing, so the track does not
			// restart.
			if(musicSource.isPlaying && musicSource.clip == barMusic)
				return;
			musicSource.clip = barMusic;
			break;
		case OffgameMusics.StartPage:
			if(musicSource.isPlaying && musicSource.clip == barMusic)
				return;
			musicSource.clip = barMusic;
			break;
		case OffgameMusics.ShowroomMusic:
			fadeInDuration = 0.5f;
			fadeEndVolume = 1f;
			musicSource.clip = showroomMusic;
			break;
		}
		// The callback runs when the fade-out completes: it starts the fade-in from the current
		// (zero) volume, then hands the clip and source to SoundsManager to play.
		StartMusicFadeOut(0.25f, delegate() {
			StartMusicFadeIn(fadeInDuration, fadeEndVolume, null);
			SoundsManager.Instance.musicClip = musicSource.clip;
			SoundsManager.Instance.PlayMusicSource(musicSource);
        });
		
	}
	
	/// <summary>
	/// Uses the next entry of garageSoundsIndex; if no source is free the sound is skipped and gsid
	/// does not advance.
	/// </summary>
	private void PlayGarageSound() {		
		AudioSource source = FreeSource(offgameSources);
		if (null == source)
			return;
		source.clip = garage_sound[garageSoundsIndex[gsid++%garageSoundsIndex.Length]];	
		
		SoundsManager.Instance.PlaySource(source);
	}

	
	public void StopMusicSource () {
		musicSource.Stop();
    }
	
	public void StartRandomGarageSounds() {
		// Storing the current master time turns the timer on; the first sound comes
		// nextGarageSoundTime seconds later.
		garageSoundsTimer = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	public void StopGarageSounds() {
		garageSoundsTimer = -1;
	}
	
	public void StopLoopSounds() {
		foreach(AudioSource source in offgameLoopSources) {
			source.Stop();
		}
	}

	
	// Use this for initialization
	void Awake() {	
		
		// Six one-shot sources, three looping sources, one music source and one jingle source are
		// all added to this GameObject; pool sizes are the array lengths set here.
		offgameSources = new AudioSource[6];
		offgameLoopSources = new AudioSource[3];
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		musicSource.playOnAwake = false;
		musicSource.volume = 1f;
		musicSource.clip = barMusic;
		


		for (int i = 0; i < offgameSources.Length; i++) {
			offgameSources[i] = gameObject.AddComponent<AudioSource>();
			offgameSources[i].loop = false;
			offgameSources[i].playOnAwake =false;
			offgameSources[i].volume=1f;
		}
		
		for (int i = 0; i < offgameLoopSources.Length; i++) {
			offgameLoopSources[i] = gameObject.AddComponent<AudioSource>();
			offgameLoopSources[i].loop = true;
			offgameLoopSources[i].playOnAwake =false;
			offgameLoopSources[i].volume=1f;
		}
		
		episodeChangeSource = gameObject.AddComponent<AudioSource>();
		episodeChangeSource.loop = false;
		episodeChangeSource.playOnAwake =false;
		episodeChangeSource.volume=1f;
		
		// The first garage-sound delay is drawn here so it is ready before StartRandomGarageSounds
		// is called.
		nextGarageSoundTime = UnityEngine.Random.Range(5f,15f);
		
		// Marks the fade as idle (_fadeEndTime = -1) so UpdateMusicFade does nothing until a fade
		// starts.
		InitializeMusicFade();
	}
	
	void Update() {
		
		// Example: started at time 100 with a delay of 8, the sound plays on the first frame after
		// 108, and the timer restarts from that frame with a new 5–15 s delay.
		if(garageSoundsTimer > 0 && (TimeManager.Instance.MasterSource.TotalTime - garageSoundsTimer) > nextGarageSoundTime) {
			nextGarageSoundTime = UnityEngine.Random.Range(5f,15f);
			garageSoundsTimer = TimeManager.Instance.MasterSource.TotalTime;
			PlayGarageSound();
		}
		UpdateMusicFade();
		UpdateEpisodeChanging();
	}


	/// <summary>
	/// Interpolates musicSource.volume linearly from _fadeStartVolume to _fadeEndVolume across the
	/// fade window, then snaps to the end volume, marks the fade idle and runs the callback.
	/// </summary>
	public void UpdateMusicFade() {
		if(_fadeEndTime > 0) {
			if(_fadeEndTime > _fadeStartTime) {
				float curTime = TimeManager.Instance.MasterSource.TotalTime;
				// Example: from 0.5 to 1 over 100.0–100.25, at time 100.125 the ratio is 0.5 and
				// the volume 0.75.
				float ratio = Mathf.Clamp01((curTime - _fadeStartTime) / (_fadeEndTime - _fadeStartTime));
				float inv_ratio = (1f - ratio);
				musicSource.volume = ((_fadeStartVolume) * inv_ratio + _fadeEndVolume * ratio);
				if(curTime > _fadeEndTime) {
					musicSource.volume = _fadeEndVolume;
					_fadeEndTime = -1;
					ResetMusicFade();
				}
			}
			else {
				// A zero-length fade (start volume already equal to the end volume) completes on
				// the next update without interpolating.
				musicSource.volume = _fadeEndVolume;
				_fadeEndTime = -1;
				ResetMusicFade();
			}
		}
	}

	/// <summary>
	/// _fadeEndTime of -1 means no fade is running; a fade in progress has its end time on the
	/// master clock.
	/// </summary>
	protected float _fadeEndTime = 0;
	protected float _fadeStartTime = 0;
	protected float _fadeStartVolume = 0;
	protected float _fadeEndVolume = 0;
	protected Action _fadeCallback;
	public void InitializeMusicFade() {
		_fadeEndTime = -1;
	}
	
	/// <summary>
	/// Runs the pending callback once and then clears it; a callback that starts another fade must
	/// pass null, since the new callback would be cleared right after it returns.
	/// </summary>
	public void ResetMusicFade() {
		if(_fadeCallback != null) {
			_fadeCallback();
			_fadeCallback = null;
		}
	}
	
	public void ResetFadeCallback() {
		_fadeCallback = null;
	}
	
	/// <summary>
	/// Duration is scaled by the volume distance to 0: from volume 1 with duration 0.25 the fade
	/// lasts 0.25 s, from volume 0.5 it lasts 0.125 s.
	/// </summary>
	public void StartMusicFadeOut(float duration, Action callback) {
		if(null == musicSource) {
			InitializeMusicFade();
		}
		_fadeStartTime = TimeManager.Instance.MasterSource.TotalTime;
		_fadeStartVolume = musicSource.volume;
		_fadeEndVolume = 0;
		_fadeEndTime = _fadeStartTime + (duration * Mathf.Abs(_fadeEndVolume - _fadeStartVolume)) ;
		_fadeCallback = callback;
	}
	
	public void StartMusicFadeIn(float duration, float fadeEndVolume, Action callback) {
		if(null == musicSource) {
			InitializeMusicFade();
		}
		_fadeStartTime =  TimeManager.Instance.MasterSource.TotalTime;
		_fadeStartVolume = musicSource.volume;
		_fadeEndVolume = fadeEndVolume;
		// Same scaling as the fade-out: from 0 to 0.5 with duration 0.5 the fade lasts 0.25 s.
		_fadeEndTime =  _fadeStartTime + (duration * Mathf.Abs( _fadeStartVolume - _fadeEndVolume));
		_fadeCallback = callback;
	}
	
}
