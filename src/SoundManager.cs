/*
 * Keeps one persistent SoundManager that plays background music on its own AudioSource and plays
 * effects through a separate _soundSource. Music and effect volumes are stored in PlayerPrefs,
 * defaulting to 1, and the effect volume is read back on every effect, so the switch and forbid
 * methods apply to the next sound. The toggle methods dispatch events so that listeners can
 * update.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class SoundManager : SceneComponent {
	
	public const float ENABLE_SOUND_TRESHHOLD = 0.3f;
	public const float MAX_MUSIC_VOLUME = 1.0f;
	public const string ON_CHANGE_SOUND_VOLUME = "on_change_sound";	
	public const string EVENT_ON_MUSIC_SWITCH = "on_music_switch";
	public const string EVENT_ON_SOUND_SWITCH = "on_sound_switch";
	
	public float musicVolume;
	public float soundsVolume;
	
	public AudioClip _kingVictoryHurey;
	public AudioClip _kingLoseOuu;
	public AudioClip _diraOops;
	public AudioClip[] magicCheaterSounds;
	public AudioClip _kxeKxe;
	
	public AudioClip paperPaper;
	public AudioClip scissorsScissors;
	public AudioClip stoneStone;
	
	public AudioClip paperStone;
	public AudioClip scissorsPaper;
	public AudioClip stoneScissors;
	public AudioClip teleport;
	
	protected static SoundManager instance;
	private float _savedSoundVolume;
	
	[SerializeField] private AudioSource _soundSource;
	
	/// <summary>
	/// A later copy loaded with a new scene hands its clip to the surviving instance, restarting
	/// playback only if the clip differs, and then destroys itself; each scene's SoundManager
	/// therefore picks the track without interrupting a track already playing.
	/// </summary>
	void Awake(){
		DontDestroyOnLoad(transform.gameObject);
		Screen.sleepTimeout = -1;
		
		if (instance != null && instance!=this){
			if(instance.GetComponent<AudioSource>().clip!=GetComponent<AudioSource>().clip){
				instance.GetComponent<AudioSource>().clip = GetComponent<AudioSource>().clip;
				instance.GetComponent<AudioSource>().Play();
			}
			Destroy (gameObject);
		} else {
			instance = this;
			musicVolume = GetMusicVolume();
			instance.GetComponent<AudioSource>().volume = musicVolume;
			instance.GetComponent<AudioSource>().Play();
			GetComponent<AudioSource>().volume = musicVolume;
			soundsVolume = GetSoundsVolume();
		}
	}
	
	public void SetAudioClip(AudioClip newClip){
		GetComponent<AudioSource>().clip = newClip;
	}
	
	public static SoundManager GetInstanse(){
		return instance;
	}
	
	public void SetMusicVolume(float volume){
		PlayerPrefs.SetFloat("musicVolume", volume);
		PlayerPrefs.Save();
		
		musicVolume = volume;
		GetComponent<AudioSource>().volume = musicVolume;
	}
	
	public void SetSoundsVolume(float volume){
		PlayerPrefs.SetFloat("soundVolume", volume);
		PlayerPrefs.Save();
		
		soundsVolume = volume;
	}
	
	public float GetSoundsVolume(){
		return PlayerPrefs.GetFloat("soundVolume", 1f);
	}
	
	public float GetMusicVolume(){
		float musicVolume = PlayerPrefs.GetFloat("musicVolume", 1f);
	
		return musicVolume;
	}
	/**
	 * Die togle musik.
	 */
	
	public void SwitchMusicPlaying(){
		// A volume at or below 0.09, or one between the limits, switches to full volume; only a
		// volume of 1 or more switches to silence. Example: 0.5 becomes 1 and dispatches
		// EnableMusic. The event is dispatched before the new volume is stored.
		if(GetMusicVolume() <=0.09f){
			Dispatch(EVENT_ON_MUSIC_SWITCH,  new GameEvent("EnableMusic"));
			SetMusicVolume(MAX_MUSIC_VOLUME);
		}
		else if(GetMusicVolume() >= MAX_MUSIC_VOLUME){
			Dispatch(EVENT_ON_MUSIC_SWITCH,  new GameEvent("DisableMusic"));

			SetMusicVolume(0f);
			
		}
		else{
			Dispatch(EVENT_ON_MUSIC_SWITCH,  new GameEvent("EnableMusic"));

			SetMusicVolume(MAX_MUSIC_VOLUME);	
			
		}
	}
	
	public void SwitchSoundsPlaying(){
		// The same rule applies with 0.91 as the upper threshold, so 0.95 goes to 0 and 0.5 goes
		// to 1. ON_CHANGE_SOUND_VOLUME carries the new volume as Target, 1 or 0, and is dispatched
		// after that volume is stored.
		if(GetSoundsVolume() <=0.09f){
			SetSoundsVolume(MAX_MUSIC_VOLUME);	
			
			GameEvent GameEvent = new GameEvent();
			GameEvent.Target = 1;
			Dispatch(ON_CHANGE_SOUND_VOLUME,  GameEvent);
			
			Dispatch(EVENT_ON_SOUND_SWITCH,  new GameEvent("EnableSound"));
			
		} else if(GetSoundsVolume() >=0.91f){
			SetSoundsVolume(0);
			
			GameEvent GameEvent = new GameEvent();
			GameEvent.Target = 0;
			Dispatch(ON_CHANGE_SOUND_VOLUME,  GameEvent);

			Dispatch(EVENT_ON_SOUND_SWITCH,  new GameEvent("DisableSound"));
			
		} else{
			SetSoundsVolume(MAX_MUSIC_VOLUME);
			
			GameEvent GameEvent = new GameEvent();
			GameEvent.Target = 1;
			Dispatch(ON_CHANGE_SOUND_VOLUME,  GameEvent);
			
			Dispatch(EVENT_ON_SOUND_SWITCH,  new GameEvent("EnableSound"));
		}
	}
	
	public void StopMusic(){
		GetComponent<AudioSource>().Stop();
	}
	
	public void PauseMusic(){
		GetComponent<AudioSource>().Pause();
	}
	
	 public void ProceedMusic(){	
		if(!GetComponent<AudioSource>().isPlaying){
			GetComponent<AudioSource>().Play();
		}
	}
	 
	/**
	 * Play one shot audio
	 * @param delay
	 */
	public void PlayOneShotAudio(AudioClip audioClip, float delay = 0){
		// Because every effect shares one source, a new call replaces the clip and cuts off any
		// effect still playing; delay is in seconds.
		if (_soundSource == null) return;
		
		_soundSource.volume = GetSoundsVolume();
		_soundSource.clip = audioClip;
		_soundSource.PlayDelayed(delay);
	}
	
	public void ForbidToPlaySounds(){
		// AllowPlaySounds restores this saved value, so a second call made before AllowPlaySounds
		// saves 0.
		_savedSoundVolume = GetSoundsVolume();
		SetSoundsVolume(0);
	}
	
	public void AllowPlaySounds(){
		SetSoundsVolume(_savedSoundVolume);
	}
}
