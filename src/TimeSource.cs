using UnityEngine;

/// <summary>
/// Game time: the engine's scaled time. TimeMultiplier is the time scale while running. Pauses
/// nest: the first Pause stops time and the last Resume restores the multiplier; each change
/// between paused and running is reported to the owning TimeManager.
/// </summary>
public class TimeSource {
	protected TimeManager owner;
	protected float timeMultiplier = 1f;
	protected int pauseCount = 0;

	public TimeSource(TimeManager _owner) {
		owner = _owner;
	}

	public float TotalTime { get { return Time.time; } }
	public float DeltaTime { get { return Time.deltaTime; } }
	public bool IsPaused { get { return pauseCount > 0; } }

	public float TimeMultiplier {
		get { return timeMultiplier; }
		set {
			timeMultiplier = value;
			if (!IsPaused) {
				Time.timeScale = timeMultiplier;
			}
		}
	}

	public void Pause() {
		pauseCount++;
		if (pauseCount == 1) {
			Time.timeScale = 0f;
			owner.SendToInterface("OnPause");
		}
	}

	public void Resume() {
		if (pauseCount == 0) {
			return;
		}
		pauseCount--;
		if (pauseCount == 0) {
			Time.timeScale = timeMultiplier;
			owner.SendToInterface("OnResume");
		}
	}
}
