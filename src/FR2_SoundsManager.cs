/*
 * Drives in-game audio. Awake creates five dedicated sources for music, ambience, super-run
 * animation, bonuses and jingles, plus a small pool of game-sound sources, and every play request
 * goes through SoundsManager.Instance. Message handlers pick the clip: OnBonusHit chooses by bonus
 * type, and OnFinished or OnTimeout fade the music while a positive or negative jingle plays.
 * Update runs the music fades and the super-run fade-out each frame on master time. Start looks up
 * the game manager and interface by tag, and OnBonusHit reads that interface's state.
 */
using UnityEngine;


public class FR2_SoundsManager : MonoBehaviour
{
    // EXPOSED
    public AudioClip bonusMoney;
    public AudioClip bonusTime;
    public AudioClip hurryUp;
    public AudioClip trick;

    public AudioClip posJingle;
    public AudioClip negJingle;

    public AudioClip ingameMusic;
    public AudioClip rain;
    public AudioClip superRun;
    public AudioClip packBonus;

    public enum AmbientSound
    {
        Rain
    }
	
	public enum GeneralGameSounds
	{
		hurry_up,
		ready,
		go
	}

    public enum BonusSounds
    {
        bonusMoney,
        bonusTime,
        trick
    }

    // NO EXPOSED
    protected AudioSource   musicSource;
    protected AudioSource   ambientSource;
    protected AudioSource   jingleSource;
    protected AudioSource   bonusSource;
    protected AudioSource   animationsSource;
    protected AudioSource[] gameSoundsSources;
    /// <summary>
    /// Size of the game-sound pool; Awake reads it to allocate one AudioSource per slot, so it must
    /// be set before Awake runs.
    /// </summary>
    protected int           gameSourcesNumber  = 3;

    protected float         fadeSource         = 0.0f;
    protected float         fadeTarget         = 0.0f;
    protected float         bgStartPitch;
    protected float         fadeStartTime      = -1.0f;

	protected float 		loudTimer;
	protected float			loudInterval;

    protected bool          ingameSoundsEnabled;
    protected bool          firstTime          = true;

	protected FR2_Interface		frInterface;
	protected FR2_GameManager	gameManager;
	
		// INTRO
	protected bool			fadeIntro;
	
		// MUSIC
	protected bool				fadeOutMusic;
	protected bool				fadeInMusic;
	protected float 			initialMusicVolume;
	protected float				volumeToReach;
	
	
		// SUPERRUN ANIMATION
	protected bool				fadeOutSuperRunAnimation;
	
	
	
	protected void Awake()
	{
        //Music Source:
        musicSource             = gameObject.AddComponent<AudioSource>();
        musicSource.volume      = 0.7f;
        musicSource.playOnAwake = false;
        musicSource.loop        = true;

        ambientSource              = gameObject.AddComponent<AudioSource>();
        ambientSource.playOnAwake  = false;
        ambientSource.loop         = true;
        ambientSource.volume       = 0.7f;

		//Animation Source:
		animationsSource			= gameObject.AddComponent<AudioSource>();
		animationsSource.volume		= 0.7f;
		animationsSource.playOnAwake	= false;
		animationsSource.loop		= false;
		
		bonusSource					= gameObject.AddComponent<AudioSource>();
		bonusSource.volume			= 0.7f;
		bonusSource.playOnAwake		= false;
		bonusSource.loop			= false;
		
		jingleSource				= gameObject.AddComponent<AudioSource>();
		jingleSource.volume			= 0.7f;
		jingleSource.playOnAwake	= false;
		jingleSource.loop			= false;
		
		
		loudTimer					= -1.0f;
		loudInterval				= 20.0f;		
		
		// GAME SOUNDS
		gameSoundsSources = new AudioSource[gameSourcesNumber];
		for (int i = 0; i < gameSoundsSources.Length; i++)
        {
			gameSoundsSources[i]			= gameObject.AddComponent<AudioSource>();
			gameSoundsSources[i].playOnAwake	= false;
			gameSoundsSources[i].volume		= 1.0f;
            gameSoundsSources[i].loop		= false;
		}
		
		// MUSIC FADES
		fadeInMusic				= false;
		fadeOutMusic			= false;
		
		initialMusicVolume		= musicSource.volume;
		volumeToReach			= 0.0f;
	}
	
	void EnableIngameSounds(bool state)
	{
		ingameSoundsEnabled = state;
	}
	
	#region INTRO FUNCTIONS
	void FadeIntro(  )
	{
		fadeIntro = true;
	}
	#endregion
	
	void Start()
	{
		
		GameObject gameManagerAux = GameObject.FindGameObjectWithTag("GameManagers");
		gameManager = gameManagerAux.GetComponent<FR2_GameManager>();
		
		GameObject interfacesAux = GameObject.FindGameObjectWithTag("Interface");
		frInterface = interfacesAux.GetComponent<FR2_Interface>();
	}
	
	void Update()
	{
        var deltaTime	= TimeManager.Instance.MasterSource.DeltaTime;

		//Music fades
		if (fadeOutMusic) {
			// Music fades move 1.5 volume units per second, so going from 0.7 to 0 takes about
			// 0.47 seconds.
			musicSource.volume -= deltaTime * 1.5f;
			if (musicSource.volume <= volumeToReach) {
				fadeOutMusic = false;
			}
		}
		if (fadeInMusic) {
			musicSource.volume += deltaTime * 1.5f;
			if (musicSource.volume >= volumeToReach) {
				fadeInMusic = false;
				// The fade-in snaps to its target on the frame it reaches it.
				musicSource.volume = volumeToReach;
			}
		}
		
		
		//SuperRun FadeOut
		if (fadeOutSuperRunAnimation) {
			// The super-run fade lowers volume by 1 per second without stopping the clip, so from
			// 0.7 it is silent after about 0.7 seconds.
			animationsSource.volume -= deltaTime;
			if (animationsSource.volume <= 0.0f)
				fadeOutSuperRunAnimation = false;
		}
	}

    private void CheatMusicVolumeOff() 
	{
        musicSource.volume = 0.0f;
    }

    private void OnReset() 
	{
        // These are the reset volumes; PlayIngameMusic raises the music back to 0.7 when it
        // starts.
        musicSource.volume      = 0.5f;
        ambientSource.volume    = 0.35f;
        bonusSource.volume      = 0.7f;
        jingleSource.volume     = 0.55f;
    }

    //AUDIO FADES FUNCTIONS: 
    private void FadeOutMusic(float _volumeToReach) 
	{
		initialMusicVolume		= musicSource.volume;
		volumeToReach	 		= _volumeToReach;
		fadeOutMusic			= true;
		fadeInMusic				= false;
	}

    private void FadeInMusic(float _volumeToReach) 
	{
        // A value above 1 returns to the volume FadeOutMusic last captured, or to 0.7 from Awake
        // if no fade-out has run.
        volumeToReach = (_volumeToReach > 1.0f) ? initialMusicVolume : _volumeToReach;
		fadeInMusic				= true;
		fadeOutMusic			= false;    
	}
	
	/// <summary>
	/// Handles the OnBonusHit message that Bonus broadcasts; a sound plays only while the interface
	/// is on the in-game page.
	/// </summary>
	private void OnBonusHit(Bonus.BonusTypes bonusType)
	{
		if (frInterface.State == FR2_Interface.IngamePage)
		{
			switch (bonusType)
			{
			case Bonus.BonusTypes.money:
				bonusSource.clip = bonusMoney;
				break;
			case Bonus.BonusTypes.time:
				bonusSource.clip = bonusTime;
				break;
			case Bonus.BonusTypes.trick:
				bonusSource.clip = trick;
				break;
            case Bonus.BonusTypes.pack:
                bonusSource.clip = packBonus;
                break;
			}
			
	        SoundsManager.Instance.PlaySource(bonusSource);  
		}
	}

    private void PlayAmbientSounds() 
	{
		GameObject rainAux = GameObject.Find("Rain");
		
		// Rain ambience plays only if a scene object named Rain exists and its particle system is
		// set to play on awake.
		if (rainAux != null && rainAux.GetComponent<ParticleSystem>().playOnAwake)
		{				
            ambientSource.volume = 1.0f;
            ambientSource.clip = rain;
            SoundsManager.Instance.PlaySource(ambientSource);
        }
	}

    private void OnFinished() {
        // The music fades on its own source while the jingle plays on jingleSource, so the two
        // overlap.
        FadeOutMusic(0.0f);
        PlayPosJingle();
    }

    private void OnTimeout() {
        FadeOutMusic(0.0f);
        PlayNegJingle();
    }	
	
    /// <summary>
    /// Returns the first source in array order that is not playing, or null when all are busy. For
    /// example, with sources 0 and 1 playing, source 2 is returned.
    /// </summary>
    public AudioSource FreeAudioSource(AudioSource[] sources) {
        for (int i = 0; i < sources.Length; i++) {
            if (!sources[i].isPlaying)
                return sources[i];
        }
        return null;
    }

    private void PlayPosJingle() {
        jingleSource.clip = posJingle;
        SoundsManager.Instance.PlaySource(jingleSource);
    }

    private void PlayNegJingle() {
        jingleSource.clip = negJingle;
        SoundsManager.Instance.PlaySource(jingleSource);
    }

    private void PlayGameSound(AudioClip gameClip) {
        AudioSource AuxSource = FreeAudioSource(gameSoundsSources);
        // When every pool source is busy, the sound is dropped rather than cutting off one already
        // playing.
        if (AuxSource != null) {
            AuxSource.clip = gameClip;
            SoundsManager.Instance.PlaySource(AuxSource);
        }
    }
	
	private void PlayGeneralGameSound(GeneralGameSounds soundType)
	{
        AudioSource AuxSource = FreeAudioSource(gameSoundsSources);
        if (AuxSource != null) {
			switch (soundType)
			{
			case GeneralGameSounds.hurry_up:
				AuxSource.clip = hurryUp;
				break;
			}
            SoundsManager.Instance.PlaySource(AuxSource);
        }
	}
    
    private void StopAllSources()
    {
        // Stops the four long-running sources; jingleSource and the game-sound pool are left
        // playing.
        musicSource.Stop();
        animationsSource.Stop();
        ambientSource.Stop();
        bonusSource.Stop();
    }

    private void StopAmbientSounds() {
        ambientSource.Stop();
    }

    private void PlayIngameMusic() {
		musicSource.volume = 0.7f;
        musicSource.clip = ingameMusic;
        SoundsManager.Instance.musicClip = ingameMusic;
        SoundsManager.Instance.PlayMusicSource(musicSource);
    }


    private void PlaySuperRunAnimationSound()
    {
		// Clearing the flag first stops a fade still running from an earlier call from lowering
		// the new playback's volume.
		fadeOutSuperRunAnimation	= false;
		
		animationsSource.volume		= 0.7f;
        animationsSource.clip		= superRun;
        SoundsManager.Instance.PlaySource(animationsSource);
    }
	
	private void FadeOutAnimationSounds()
	{
		fadeOutSuperRunAnimation = true;
	}
	
	private void ResetTimer()
	{
		loudTimer				= -1.0f;
	}
}
