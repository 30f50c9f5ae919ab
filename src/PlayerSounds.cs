/*
 * Plays the player's one-shot sounds, voice lines and a looping slide sound through four
 * AudioSources that Start adds to the GameObject, each handed to SoundsManager to play, so Start
 * must run before any play call. Footstep clips depend on the ground reported by PlayerKinematics,
 * a fixed pattern array limits how often effort voices sound, and a flag keeps the fall voice to
 * once per respawn.
 */
using UnityEngine;

public class PlayerSounds : MonoBehaviour
{
	// sound lists
	public AudioClip[] footSteps;	
	public AudioClip[] metalFoosteps;
	public AudioClip grab;	
	public AudioClip jump;
	public AudioClip[] landings;			
	public AudioClip swish;

	// voice lists
	public AudioClip[] ouch;
	public AudioClip[] effort;	
	public AudioClip fall;

	// playerloop sounds lists
	public AudioClip slide;
	public AudioClip endSpecialMode;

	// assign sound from AudioListes by playerSoundType
	public enum PlayerSoundType
	{
		footstep,
		grab,
		jump,
		landing,
		swish
	}
	
	// assign voice from AudioListes by playerSoundType
	public enum PlayerVoicesType {
		ouch,
		effort,
		fall,
	}

	private void OnRespawn()
	{
		// Rearms the fall voice so the next fall after a respawn plays it again.
		fallPlayed = false;
	}
	
	private void OnEndSpecialMode(){
		endSpecialSource.clip = endSpecialMode;
		SoundsManager.Instance.PlaySource(endSpecialSource);
	}

	private void PlayPlayerSound(PlayerSoundType sound){
		switch(sound){
		case PlayerSoundType.footstep:
			// Metallic ground picks from the metal list; missing ground properties fall back to
			// normal steps.
			if(kinematics.CurrentGroundProperties != null && kinematics.CurrentGroundProperties.metallicGround){
				playerAudioSource.clip = metalFoosteps[Random.Range(0, metalFoosteps.Length)];
			}else{
				playerAudioSource.clip = footSteps[Random.Range(0, footSteps.Length)];
			}
			break;
		case PlayerSoundType.grab:
			playerAudioSource.clip = grab;
			break;
		case PlayerSoundType.jump:
			playerAudioSource.clip = jump;
			break;
		case PlayerSoundType.swish:
			playerAudioSource.clip = swish;
			break;
		case PlayerSoundType.landing:
			// Only the first two landing clips are ever used: a random value in 0..999 taken
			// modulo 2 gives index 0 or 1, so the array needs at least two entries.
			playerAudioSource.clip = landings[Random.Range(0, 1000)%2];
			break;

		}
		
		SoundsManager.Instance.PlaySource(playerAudioSource);
	}
	
	protected int[] effortToPlay = new int[] {2, 0, 3, 1, 0, 3, 1, 3, 2, 0, 1, 2, 3, 0, 1, 2, 1, 3, 3};
	protected int effortIndex;

	
	private void PlayPlayerVoice(PlayerVoicesType voiceType) {
		switch(voiceType) {
		case PlayerVoicesType.effort:
			// The index walks the pattern cyclically and only entries equal to 3 play a clip; with
			// six 3s among nineteen entries, about a third of effort requests are voiced.
			if(effortToPlay[effortIndex++ % effortToPlay.Length] == 3)
			{
				playerVoices.clip = effort[Random.Range(0,effort.Length)];
				SoundsManager.Instance.PlaySource(playerVoices);
			}
			break;
		case PlayerVoicesType.ouch:
			playerVoices.clip = ouch[Random.Range(0,ouch.Length)];
		SoundsManager.Instance.PlaySource(playerVoices);
			break;
		case PlayerVoicesType.fall:
			if(!fallPlayed){
				fallPlayed = true;
				playerVoices.clip = fall;
				SoundsManager.Instance.PlaySource(playerVoices);
			}
			break;
		}
	}
	
	private void PlayPlayerLoopSource(){
		// Starting only when idle keeps repeated calls from restarting the slide sound.
		if(!playerLoopAudioSource.isPlaying){
			playerLoopAudioSource.clip = slide;
			SoundsManager.Instance.PlaySource(playerLoopAudioSource);
		}
	}
	
	private void StopPlayerLoopSource(){
		playerLoopAudioSource.Stop();
	}
	
	protected AudioSource playerAudioSource;
	protected AudioSource playerVoices;
	protected AudioSource playerLoopAudioSource;
	protected AudioSource endSpecialSource;
	protected bool footstepPlayed = false;
	protected bool fallPlayed = false;

	protected PlayerKinematics kinematics;
	void Start() {
		footstepPlayed = false;

		playerAudioSource = gameObject.AddComponent<AudioSource>();
		playerAudioSource.playOnAwake = false;
		playerAudioSource.loop = false;
		playerAudioSource.volume = 1.0f;

		playerLoopAudioSource = gameObject.AddComponent<AudioSource>();
		playerLoopAudioSource.playOnAwake = false;
		playerLoopAudioSource.loop = true;
		playerLoopAudioSource.volume = 1.0f;

		playerVoices = gameObject.AddComponent<AudioSource>();
		playerVoices.playOnAwake = false;
		playerVoices.loop = false;
		playerVoices.volume = 1.0f;

		endSpecialSource = gameObject.AddComponent<AudioSource>();
		endSpecialSource.playOnAwake = false;
		endSpecialSource.loop = false;
		endSpecialSource.volume = 0.5f;

		kinematics = gameObject.GetComponent<PlayerKinematics>();
		
		// A random start offset varies which effort requests get voiced.
		effortIndex = Random.Range(0,effortToPlay.Length);
	}
}
