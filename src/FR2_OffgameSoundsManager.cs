/*
 * Owns the audio used outside gameplay: a looping music source plus one-shot sources for clicks
 * and jingles, all created in Awake and handed to SoundsManager.Instance to play. Update runs the
 * music fades that FadeOutMusic and FadeInMusic set up, changing the volume by one unit per second
 * of master time. PlayMusic switches to the interface music only while the interface found in
 * Start shows the start page or either reward page.
 */
using UnityEngine;

public class FR2_OffgameSoundsManager : MonoBehaviour
{
   // EXPOSED
	public AudioClip click;
	public AudioClip music;
    public AudioClip interfaceMusic;
    public AudioClip endGame;
	
	// NO EXPOSED
    protected AudioSource   musicSource;
	protected AudioSource	clickSource;
	protected AudioSource	jingleSource;
	protected AudioSource	bgSource;
	
	protected FR2_Interface interfaces;
	
		// MUSIC
	protected bool				fadeOutMusic;
	protected bool				fadeInMusic;
	protected float 			initialMusicVolume;
	protected float				volumeToReach;
	
	
	protected void Awake()
	{
        //Music Source:
        musicSource             = gameObject.AddComponent<AudioSource>();
        musicSource.volume      = 0.7f;
        musicSource.playOnAwake = false;
        musicSource.loop        = true;

		//BG Source:
		bgSource				 = gameObject.AddComponent<AudioSource>();
        bgSource.volume			 = 0.7f;
        bgSource.playOnAwake	 = false;
        bgSource.loop			 = true;
		
		clickSource			 = gameObject.AddComponent<AudioSource>();
		clickSource.playOnAwake    = false;
		clickSource.volume		 = 1.0f;
		
		jingleSource			 = gameObject.AddComponent<AudioSource>();
		jingleSource.playOnAwake = false;
		jingleSource.volume	 	 = 0.7f;
		
		// MUSIC FADES
		fadeInMusic				= false;
		fadeOutMusic			= false;
		
		// This is the fallback target for FadeInMusic when it is given a value above 1.
		// FadeOutMusic later overwrites it with the volume at the moment that fade began.
		initialMusicVolume		= musicSource.volume;
		volumeToReach			= 0.0f;
	}
	
	void Start()
	{
		GameObject interfacesAux = GameObject.FindGameObjectWithTag("Interface");
		interfaces = interfacesAux.GetComponent<FR2_Interface>();
	}
	
	void Update()
	{
		//Music fades
		if (fadeOutMusic) {
			// At 1 unit per second, fading from 0.7 to 0 takes about 0.7 seconds, and the flag
			// clears once the volume reaches or passes the target.
			musicSource.volume -= TimeManager.Instance.MasterSource.DeltaTime;
			if (musicSource.volume <= volumeToReach) {
				fadeOutMusic = false;
			}
		}
		if (fadeInMusic) {
			musicSource.volume += TimeManager.Instance.MasterSource.DeltaTime;
			if (musicSource.volume >= volumeToReach) {
				fadeInMusic = false;
				// The fade-in snaps to the target on its last step, so the volume ends exactly
				// there.
				musicSource.volume = volumeToReach;
			}
		}
	}
   
    #region Panda Controls
	private void PlayMusic() {
            
            // Leaves the source alone while interface music is already playing, so repeated calls
            // do not restart the track.
            if(musicSource.clip != interfaceMusic || !musicSource.isPlaying) {
            
                if (interfaces.State == FR2_Interface.StartPage || interfaces.State == FR2_Interface.RewardPage || interfaces.State == FR2_Interface.NegRewardPage)
                {
                    musicSource.clip = interfaceMusic;
                    SoundsManager.Instance.musicClip = interfaceMusic;
                    musicSource.volume = 0.7f;
                }
                else return;
            }
            else return;
            
            SoundsManager.Instance.PlayMusicSource(musicSource);
    }

    private void PlayClick()
    {
        clickSource.clip = click;
        SoundsManager.Instance.PlaySource(clickSource);
    }

    private void PlayEndGame() {
        jingleSource.clip = endGame;
        SoundsManager.Instance.PlaySource(jingleSource);
    }

    private void StopJingleSource()
    {
        jingleSource.Stop();
    }
    
    private void StopMusic() {
        musicSource.Stop();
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
       // A value above 1 means restore: after FadeOutMusic(0) from 0.7, FadeInMusic(2) fades back
       // up to 0.7.
       volumeToReach = (_volumeToReach > 1.0f) ? initialMusicVolume : _volumeToReach;
		fadeInMusic				= true;
		fadeOutMusic			= false;
	}

    #endregion
}
