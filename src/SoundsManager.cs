using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's audio sources while sounds are on, and its music source while music is on.
/// Turning either off stops what is playing; turning it back on restarts the looping sounds and
/// the music that were stopped that way.
/// </summary>
public class SoundsManager : MonoBehaviour {
	protected static SoundsManager instance;

	public AudioClip musicClip;

	protected bool soundsActive = true;
	protected bool musicActive = true;
	protected List<AudioSource> playedSources = new List<AudioSource>();
	protected List<AudioSource> mutedLoopSources = new List<AudioSource>();
	protected AudioSource musicSource;
	protected bool musicMuted;

	public static SoundsManager Instance { get { return instance; } }

	public bool SoundsActive {
		get { return soundsActive; }
		set {
			if (soundsActive == value) {
				return;
			}
			soundsActive = value;
			if (soundsActive) {
				foreach (AudioSource source in mutedLoopSources) {
					source.Play();
				}
				mutedLoopSources.Clear();
			} else {
				foreach (AudioSource source in playedSources) {
					if (source.isPlaying) {
						source.Stop();
						if (source.loop) {
							mutedLoopSources.Add(source);
						}
					}
				}
			}
		}
	}

	public bool MusicActive {
		get { return musicActive; }
		set {
			if (musicActive == value) {
				return;
			}
			musicActive = value;
			if (musicSource == null) {
				return;
			}
			if (musicActive) {
				if (musicMuted) {
					musicSource.Play();
				}
				musicMuted = false;
			} else if (musicSource.isPlaying) {
				musicSource.Stop();
				musicMuted = true;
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
		if (soundsActive) {
			source.Play();
		} else if (source.loop && !mutedLoopSources.Contains(source)) {
			mutedLoopSources.Add(source);
		}
	}

	public void PlayMusicSource(AudioSource source) {
		musicSource = source;
		musicMuted = !musicActive;
		if (musicActive) {
			source.Play();
		}
	}

	private void StopMusicSource() {
		if (musicSource != null) {
			musicSource.Stop();
		}
		musicMuted = false;
	}

	/// <summary>
	/// The level's sources go with the old scene; the music source is kept.
	/// </summary>
	private void OnLoadNewLevel() {
		playedSources.Clear();
		mutedLoopSources.Clear();
	}
}
