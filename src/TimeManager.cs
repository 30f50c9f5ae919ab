using UnityEngine;

/// <summary>
/// Holds the master clock. Lives on the persistent root, which it keeps across level loads.
/// </summary>
public class TimeManager : MonoBehaviour {
	protected static TimeManager instance;
	protected TimeSource masterSource;

	public static TimeManager Instance { get { return instance; } }
	public TimeSource MasterSource { get { return masterSource; } }

	private void Awake() {
		instance = this;
		masterSource = new TimeSource(this);
	}

	/// <summary>
	/// Sent by the interface just before a level load replaces the scene.
	/// </summary>
	private void OnLoadNewLevel() {
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// A lost focus asks the interface to pause; its paused popup then pauses the clock.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		if (!masterSource.IsPaused) {
			SendToInterface(focus ? "OnResume" : "OnPause");
		}
	}

	internal void SendToInterface(string message) {
		GameObject interfaceObject = GameObject.FindGameObjectWithTag("Interface");
		if (interfaceObject != null) {
			interfaceObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
