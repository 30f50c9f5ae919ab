using UnityEngine;

/// <summary>
/// Root of the level's objects. Its BroadcastMessage reaches the level and also the persistent
/// Interface and GameManagers objects; no receiver is required anywhere, since many messages have
/// receivers in only one of those places.
/// </summary>
public class LevelRoot : MonoBehaviour {
	protected static LevelRoot instance;

	protected GameObject interfaceObject;
	protected GameObject gameManagersObject;

	public static LevelRoot Instance { get { return instance; } }

	private void Awake() {
		instance = this;
	}

	public void Initialize() {
		interfaceObject = GameObject.FindGameObjectWithTag("Interface");
		gameManagersObject = GameObject.FindGameObjectWithTag("GameManagers");
	}

	public new void BroadcastMessage(string methodName) {
		BroadcastMessage(methodName, SendMessageOptions.DontRequireReceiver);
	}

	public new void BroadcastMessage(string methodName, object value) {
		BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
	}

	public new void BroadcastMessage(string methodName, SendMessageOptions options) {
		foreach (GameObject target in Targets()) {
			if (target != null) {
				target.BroadcastMessage(methodName, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public new void BroadcastMessage(string methodName, object value, SendMessageOptions options) {
		foreach (GameObject target in Targets()) {
			if (target != null) {
				target.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected GameObject[] Targets() {
		if (interfaceObject == null || gameManagersObject == null) {
			Initialize();
		}
		return new GameObject[] { gameObject, interfaceObject, gameManagersObject };
	}
}
