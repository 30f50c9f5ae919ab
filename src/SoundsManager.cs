using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's audio sources while sounds are on, and its music source while music is on.
/// Turning either off mutes what it plays; the game's own Stop calls keep working meanwhile, so
/// turning it back on brings back only what still plays.
/// </summary>
public class SoundsManager : MonoBehaviour {
	protected static SoundsManager instance;

	public AudioClip musicClip;

	protected bool soundsActive = true;
	protected bool musicActive = true;
	protected List<AudioSource> playedSources = new List<AudioSource>();
	protected AudioSource musicSource;

	public static SoundsManager Instance { get { return instance; } }

	public bool SoundsActive {
		get { return soundsActive; }
		set {
			soundsActive = value;
			playedSources.RemoveAll(source => source == null);
			foreach (AudioSource source in playedSources) {
				source.mute = !soundsActive;
			}
		}
	}

	public bool MusicActive {
		get { return musicActive; }
		set {
			musicActive = value;
			if (musicSource != null) {
				musicSource.mute = !musicActive;
			}
		}
	}

	private void Awake() {
		instance = this;
	}

	public void PlaySource(AudioSource source) {
		if (!playedSources.Contains(source)) {
			playedSources.Add(source);
		}
		source.mute = !soundsActive;
		source.Play();
	}

	public void PlayMusicSource(AudioSource source) {
		musicSource = source;
		source.mute = !musicActive;
		source.Play();
	}

	private void StopMusicSource() {
		if (musicSource != null) {
			musicSource.Stop();
		}
	}
}
